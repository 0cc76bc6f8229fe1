/*
 * Describes one branch as an id, a two-field name, a free-text address and a numeric coordination
 * array.
 */
using Newtonsoft.Json;

namespace EvvaTra.Domain.Models.Jahez
{
    public class JahezBranch
    {
        public string branch_id { get; set; }


        public JahezArEn name { get; set; }

        public string address { get; set; }

        public double[] coordination { get; set; }
    }
}
