/*
 * Pairs an integer status code with a string value.
 */
namespace EvvaTra.Domain.Models.Common
{
    public class HttpResponseResult
    {
        public int statusCode { get; set; }
        public string value { get; set; }
    }
}
