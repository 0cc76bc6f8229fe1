/*
 * Holds one line of an inventory transaction detail report. It joins branch, transaction header,
 * item and unit with quantities, rates, discount, cost, tax and amounts.
 */
using System;

namespace EvvaTra.Domain.Models.NonDbModels.ReportModels
{
    public class TranDetailReport
    {

        public string BranchName { get; set; }

        public int TranMasId { get; set; }
        public DateTime DOB { get; set; }

        public int TransTypeId { get; set; }

        public int InventoryItemId { get; set; }
        public string InventoryItemCode { get; set; }
        public string InventoryItemName { get; set; }

        public string InventoryItemLocalName { get; set; }
        public string UnitName { get; set; }
        /// <summary>
        /// ReqQty and Qty are separate figures, and the row keeps both without relating them.
        /// </summary>
        public float ReqQty { get; set; }

        public float Qty { get; set; }

        public float Rate { get; set; }

        public float DiscRate { get; set; }

        public float Cost { get; set; }

        public string  TaxName { get; set; }

        /// <summary>
        /// The amount fields are stored as given and none is computed from another here, so whoever
        /// fills the row must keep them consistent.
        /// </summary>
        public float Amount { get; set; }

        public float Discount { get; set; }

        public float AmountAfterDiscount { get; set; }

        public float TaxAmount { get; set; }

        public float AmountWithoutTax { get; set; }

        public float AmountWithTax { get; set; }

        public string Note { get; set; }

       
    }
}
