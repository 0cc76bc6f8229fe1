/*
 * Describes an OData error body for Json.NET. The error object sits under the "odata.error" key
 * and carries a code, a message, extra values and inner error details.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvvaTra.Domain.Models.Common
{
    public class ODataError
    {
        [JsonProperty("odata.error")]
        public ODataErrorCodeMessage Error { get; set; }

        /// <summary>
        /// innererror is read both at the top level and inside the error object.
        /// </summary>
        [JsonProperty("innererror")]
        public ODataInnerError innererror { get; set; }
    }

    public class ODataErrorCodeMessage
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// ODataErrorMessage has no JsonProperty names, but Json.NET matches property names
        /// case-insensitively when reading, so lang and value still bind.
        /// </summary>
        [JsonProperty("message")]
        public ODataErrorMessage Message { get; set; }

        [JsonProperty("values")]
        public List<ExtendedErrorValue> Values { get; set; }

        [JsonProperty("innererror")]
        public ODataInnerError innererror { get; set; }
    }

    public class ODataErrorMessage
    {
        public string Lang { get; set; }
        public string Value { get; set; }
    }

    public class ODataInnerError
    {
        [JsonProperty("message")]
        public string message { get; set; }

        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("stacktrace")]
        public string stacktrace { get; set; }
    }
}
