/*
 * Describes an additional document by ID, a numeric UUID and embedded content held as a string.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class AdditionalDocumentReference
    {
        public string ID { get; set; }
        public long UUID { get; set; }
        public string EmbeddedDocumentBinaryObject { get; set; }
    }
}
