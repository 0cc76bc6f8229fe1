/*
 * Wraps OData JSON responses by binding the "value" array to a list and "odata.metadata" to a
 * string. There is one wrapper each for menu items and item groups, and a generic one for any
 * element type.
 */
using System.Collections.Generic;
using EvvaTra.Domain.Models.Menu;
using Newtonsoft.Json;

namespace EvvaTra.Domain.Models.ODataModels
{
    public class OdataMenuItem
    {
        [JsonProperty("value")] public List<MenuItem> MenuItems { get; set; }
        [JsonProperty("odata.metadata")] public string metaData { get; set; }
    }

    public class OdataMenuItemGroup
    {
        [JsonProperty("value")] public List<MenuItemGroup> MenuItemGroups { get; set; }
        [JsonProperty("odata.metadata")] public string metaData { get; set; }
    }

    /// <summary>
    /// Generic form of the two wrappers above, usable for any element type T.
    /// </summary>
    public class ODataListModel<T>
    {
        [JsonProperty("value")] public List<T> DataList { get; set; }
        [JsonProperty("odata.metadata")] public string metaData { get; set; }
    }
}
