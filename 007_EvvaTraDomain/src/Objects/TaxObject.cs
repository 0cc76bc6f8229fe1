/*
 * Carries one tax's id, name, type and rate with before-tax, tax and after-tax decimal amounts.
 * Nothing here computes or checks them.
 */
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;


namespace EvvaTra.Domain.Objects
{
    public class TaxObject
    {       
        public int TaxId { get; set; }
        public string TaxName { get; set; }
        public enTaxType TaxType { get; set; }        
        public decimal TaxRate { get; set; }        
        public decimal AmountBeforeTax { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal AmountAfterTax { get; set; }
    }
}
