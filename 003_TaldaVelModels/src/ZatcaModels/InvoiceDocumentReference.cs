/*
 * Holds only the ID of one referenced invoice document.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class InvoiceDocumentReference
    {
        public string ID { get; set; }
    }
}
