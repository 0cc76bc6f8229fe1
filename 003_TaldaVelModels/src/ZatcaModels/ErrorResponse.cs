/*
 * Maps the JSON "errors" array to a list of Error objects.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TaldaVel.Models.ZatcaModels
{
    public class ErrorResponse
    {
        [JsonPropertyName("errors")]
        public List<Error> Errors { get; set; }
    }
}
