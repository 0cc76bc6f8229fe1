/*
 * Holds only the ID of a referenced contract document.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class ContractDocumentReference
    {
        public string ID { get; set; }
    }
}
