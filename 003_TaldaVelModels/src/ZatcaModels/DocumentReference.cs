/*
 * Carries nothing but the ID of a referenced document.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class DocumentReference
    {
        public string ID { get; set; }
    }
}
