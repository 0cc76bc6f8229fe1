/*
 * Entity Framework tables for a local copy of the Jahez menu: products, branches, categories and
 * weekly product availability. Two explicit join tables link categories and products to branches.
 * The string fields product_id, branch_id and category_id sit beside the integer Id, and the join
 * tables use that Id. Products, branches and categories each carry an IsUpdated flag and a
 * LastUpdatedTime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using EvvaTra.Domain.Models.Jahez;
using System.Data.Entity;

namespace EvvaTra.Domain.Models.Jahez.DbTables
{
    [Table("TblJehezProducts")]
    public class DBJahezProduct
    {
        /// <summary>
        /// Starting the set empty lets branch links be added to a new product before it is saved.
        /// </summary>
        public DBJahezProduct()
        {
            ProductBranchs = new HashSet<DBJahezProductBranch>();
        }
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// MenuItemPortionId is a plain int with no navigation, so it links to a menu portion by
        /// value only.
        /// </summary>
        public int MenuItemPortionId { get; set; }
        public string product_id { get; set; }
        /// <summary>
        /// The price is stored as a double, matching the double prices in the Jahez order and
        /// modifier models.
        /// </summary>
        public double product_price { get; set; }
        public int JahezCategoryId { get; set; }
        public string name_en { get; set; }
        public string name_ar { get; set; }
        public string description_en { get; set; }
        public string description_ar { get; set; }
        public string image_path { get; set; }
        public int index { get; set; }
        public int calories { get; set; }
        public bool is_visible { get; set; }
        public bool IsUpdated { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        /// <summary>
        /// The attribute names the navigation below. Because this is a non-nullable int, every
        /// product row needs an availability row.
        /// </summary>
        [ForeignKey("ProductAvailability")]
        public int ProductAvailabilityId { get; set; }
        public virtual DBJahezProductAvailability ProductAvailability { get; set; }
        public virtual ICollection<DBJahezProductBranch> ProductBranchs { get; set; }

    }

    [Table("TblJehezBranches")]
    public class DBJahezBranch
    {
        public DBJahezBranch()
        {
            Categories = new HashSet<DBJahezCategoryBranch>();
            Products = new HashSet<DBJahezProductBranch>();
        }
        [Key]
        public int Id { get; set; }
        public string branch_id { get; set; }
        public string name_eng { get; set; }
        public string name_ar { get; set; }
        public string address { get; set; }
        public double lng { get; set; }
        public double lat { get; set; }
        public bool IsVisible { get; set; }
        public bool IsUpdated { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public virtual ICollection<DBJahezCategoryBranch> Categories { get; set; }
        public virtual ICollection<DBJahezProductBranch> Products { get; set; }
    }

    /// <summary>
    /// This join entity is keyed by its own Id rather than by the category-branch pair, so the key
    /// does not stop the same category and branch being linked twice.
    /// </summary>
    [Table("TblJehezCategoryBranches")]
    public class DBJahezCategoryBranch
    {
        [Key]
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public virtual DBJahezCategory Category { get; set; }
        public int BranchId { get; set; }
        public virtual DBJahezBranch Branch { get; set; }
    }

    [Table("TblJehezCategories")]
    public class DBJahezCategory
    {
        public DBJahezCategory()
        {
            CategoryBranches = new HashSet<DBJahezCategoryBranch>();
        }
        [Key]
        public int Id { get; set; }
        public string category_id { get; set; }
        public string name_eng { get; set; }
        public string name_ar { get; set; }
        public int index { get; set; }
        public bool IsUpdated { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public virtual ICollection<DBJahezCategoryBranch> CategoryBranches { get; set; }
    }

    /// <summary>
    /// Each weekday has one visibility flag and a single Start/End pair, so a day can hold only one
    /// window here. JahezProductAvailabilityDay, by contrast, carries a list of times.
    /// </summary>
    [Table("TblJehezProductAvailability")]
    public class DBJahezProductAvailability
    {
        [Key]
        public int Id { get; set; }
        public bool SunVisible { get; set; }
        public DateTime SunStart { get; set; }
        public DateTime SunEnd { get; set; }
        public bool MonVisible { get; set; }
        public DateTime MonStart { get; set; }
        public DateTime MonEnd { get; set; }
        public bool TueVisible { get; set; }
        public DateTime TueStart { get; set; }
        public DateTime TueEnd { get; set; }
        public bool WedVisible { get; set; }
        public DateTime WedStart { get; set; }
        public DateTime WedEnd { get; set; }
        public bool ThuVisible { get; set; }
        public DateTime ThuStart { get; set; }
        public DateTime ThuEnd { get; set; }
        public bool FriVisible { get; set; }
        public DateTime FriStart { get; set; }
        public DateTime FriEnd { get; set; }
        public bool SatVisible { get; set; }
        public DateTime SatStart { get; set; }
        public DateTime SatEnd { get; set; }
    }

    /// <summary>
    /// This follows the category join: its own Id key, ProductId pointing to DBJahezProduct.Id and
    /// BranchId pointing to DBJahezBranch.Id.
    /// </summary>
    [Table("TblJehezProductBranches")]
    public class DBJahezProductBranch
    {
        [Key]
        public int Id { get; set; }
        public int ProductId { get; set; }
        public virtual DBJahezProduct Product { get; set; }
        public int BranchId { get; set; }
        public virtual DBJahezBranch Branch { get; set; }
    }
}
