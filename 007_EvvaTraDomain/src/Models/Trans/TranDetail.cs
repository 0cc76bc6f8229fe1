/*
 * One line of a stock transaction under its TranMas header: an InventoryItem with quantities in a
 * Unit, plus rate, cost, discount and tax amounts. TranMasId, InventoryItemId and UnitId pair with
 * navigations, so they are required foreign keys. TaxTemplateId is nullable, which makes the tax
 * template optional.
 */
using EvvaTra.Domain.Models.Inventory;
using EvvaTra.Domain.Models.Settings;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Trans
{
    [Table("TblTranDetail")]
    public class TranDetail
    {
        [Key]
        public int Id { get; set; }
        public int TranMasId { get; set; }
        public DateTime DOB { get; set; }
        public DateTime TransactionDate { get; set; }
        public int IncreaseInventory { get; set; }
        public int InventoryItemId { get; set; }
        /// <summary>
        /// Quantities and amounts are float, stored as SQL real with about seven significant
        /// digits; 1234567.89 is held as 1234567.875.
        /// </summary>
        public float ReqQty { get; set; }
        public float Qty { get; set; }
        public int UnitId { get; set; }
        public float Pack { get; set; }
        public float Rate { get; set; }
        public float DiscRate { get; set; }
        public float Cost { get; set; }
        public int? TaxTemplateId { get; set; }
        public float Amount { get; set; }
        public float Discount { get; set; }
        public float AmountAfterDiscount { get; set; }
        public float TaxAmount { get; set; }
        public float AmountWithoutTax { get; set; }
        public float AmountWithTax { get; set; }
        public string Note { get; set; }
        public int BranchId { get; set; }
        public int BrTrId { get; set; }
        public bool IsPulled { get; set; }
        public bool IsProductionItem { get; set; }
        public virtual TranMas TranMas { get; set; }
        public virtual InventoryItem InventoryItem { get; set; }
        public virtual Unit Unit { get; set; }
        public virtual TaxTemplate TaxTemplate { get; set; }
        /// <summary>
        /// Neither stored nor loaded, so it reads 0 after a query until code sets it.
        /// </summary>
        [NotMapped]
        public float QtyInHand { get; set; }
    }
}
