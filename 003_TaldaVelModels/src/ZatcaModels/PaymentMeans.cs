/*
 * A payment means code and note, with an empty payee account object ready to fill.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class PaymentMeans
    {
        public string PaymentMeansCode { get; set; }
        public string InstructionNote { get; set; }
        public PayeeFinancialAccount payeeFinancialAccount = new PayeeFinancialAccount();
    }
}
