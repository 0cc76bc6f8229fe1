/*
 * JSON shapes for a Jahez product's modifier groups and its weekly availability. A
 * JahezProductModifier lists its options, each with a price and calories, and min_option and
 * max_option bound how many can be picked. JahezProductAvailability gives each weekday a
 * visibility flag and a list of start and end times.
 */
using System.Collections.Generic;

namespace EvvaTra.Domain.Models.Jahez
{
    public class JahezProductModifier
    {
        public string id { get; set; }
        public bool is_multiple { get; set; }
        public bool is_radio { get; set; }
        /// <summary>
        /// max_option and min_option are plain ints with no check here, so nothing in this class
        /// keeps min below max.
        /// </summary>
        public int max_option { get; set; }
        public int min_option { get; set; }
        public JahezArEn name { get; set; }
        public List<JahezProductModifierOption> options { get; set; }
    }

    public class JahezProductModifierOption
    {
        public string id { get; set; }
        public int calories { get; set; }
        public string nameAr { get; set; }
        public string nameEn { get; set; }
        public double price { get; set; }
    }

    public class JahezProductAvailability
    {
        public JahezProductAvailabilityDay saturday { get; set; }
        public JahezProductAvailabilityDay monday { get; set; }
        public JahezProductAvailabilityDay tuesday { get; set; }
        public JahezProductAvailabilityDay wednesday { get; set; }
        public JahezProductAvailabilityDay thursday { get; set; }
        public JahezProductAvailabilityDay friday { get; set; }
        public JahezProductAvailabilityDay sunday { get; set; }
    }


    public class JahezProductAvailabilityDay
    {
        public bool is_visible { get; set; }
        public List<JahezProductAvailabilityTime> times { get; set; }
    }

    public class JahezProductAvailabilityTime
    {
        /// <summary>
        /// start and end are strings, unlike the DateTime fields of DBJahezProductAvailability, so
        /// moving between the two needs parsing and formatting.
        /// </summary>
        public string start { get; set; }
        public string end { get; set; }
    }
}
