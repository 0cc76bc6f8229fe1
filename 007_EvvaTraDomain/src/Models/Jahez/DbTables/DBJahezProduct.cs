/*
 * Each row ties one portion of a branch's menu item to a platform product and category Guid. It
 * keeps copies of names, codes, price, tax rate, preparation time and quantity.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Jahez.DbTables
{
    /// <summary>
    /// Maps a EvvaTra menu item portion to a platform product by stored values, with no foreign keys.
    /// </summary>
    [Table("TblDBJahezProducts")]
    public class DBJahezProduct
    {
        [Key]
        public int Id { get; set; }
        public int EvvaTraBranchId { get; set; }
        public int EvvaTraMenuItemId { get; set; }
        public int EvvaTraMenuItemPortionId { get; set; }
        public string EvvaTraMenuItemName { get; set; }
        public string EvvaTraMenuItemPortionName { get; set; }
        public string BarCodeValue { get; set; }
        public string SKU { get; set; }
        public Guid JahezProductId { get; set; }
        public Guid JahezCategoryId { get; set; }
        public string JahezProductName { get; set; }
        /// <summary>
        /// Stored as double, not as the decimal type used for menu portion prices.
        /// </summary>
        public double ProductPrice { get; set; }
        public double ProductTaxRate { get; set; }
        /// <summary>
        /// TimeSpan maps to the SQL time type, so a preparation time must be under 24 hours.
        /// </summary>
        public TimeSpan PreparationTime { get; set; }
        public int Quantity { get; set; }
}
}
