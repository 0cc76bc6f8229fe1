/*
 * Holds one item and value pair from an OData error's values list.
 */
namespace EvvaTra.Domain.Models.Common
{
    public class ExtendedErrorValue
    {
        public string Item { get; set; }
        public string Value { get; set; }
    }
}
