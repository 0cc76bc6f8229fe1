/*
 * Holds one string key paired with one string value.
 */
namespace EvvaTra.Domain.Models.Common
{
    public class StringString
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
