/*
 * Describes one product category with an id, a two-field name, a sort index and branch exclusions.
 */
using Newtonsoft.Json;

namespace EvvaTra.Domain.Models.Jahez
{
    public class JahezProductCategory
    {
        public string category_id { get; set; }
        public JahezArEn name { get; set; }
        public int index { get; set; }
        public string[] exclude_branches { get; set; }
    }
}
