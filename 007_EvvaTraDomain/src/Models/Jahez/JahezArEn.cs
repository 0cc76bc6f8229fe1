/*
 * Pairs two strings, ar and en, used as a two-field name or description.
 */
using Newtonsoft.Json;

namespace EvvaTra.Domain.Models.Jahez
{
    public class JahezArEn
    {
        public string ar { get; set; }
        public string en { get; set; }
    }
}
