/*
 * Describes one product for an external menu feed: its price, category id, two-field name and
 * description, branch exclusions, sort index, calories, visibility, modifier list and
 * availability.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvvaTra.Domain.Models.Jahez
{
    public class JahezProduct
    {
        public string product_id { get; set; }
        public double product_price { get; set; }
        /// <summary>
        /// Points to a category by matching JahezProductCategory.category_id by value; no
        /// navigation property links the two.
        /// </summary>
        public string category_id { get; set; }
        public JahezArEn name { get; set; }
        public JahezArEn description { get; set; }
        public string[] exclude_branches { get; set; }
        public string image_path { get; set; }
        public int index { get; set; }
        public int calories { get; set; }
        public bool is_visible { get; set; }

        public List<JahezProductModifier> modifiers { get; set; }

        public JahezProductAvailability availability { get; set; }
    }
}
