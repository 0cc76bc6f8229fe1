/*
 * Entity Framework entities for stock: inventory items, the units each item can be counted in,
 * recipes for items made from other items, and ingredients used by menu item portions. An
 * InventoryItem owns its unit rows and its production ingredient rows. Both recipe tables point
 * back to InventoryItem as the ingredient, and each line carries a unit, a pack value, a quantity
 * and a cost. All these quantities and costs are floats.
 */
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Inventory
{
    [Table("TblInventoryItems")]
    public class InventoryItem
    {
        /// <summary>
        /// Both collections start empty so units and ingredients can be added to a new item before
        /// it is saved, with no null checks.
        /// </summary>
        public InventoryItem()
        {
            ProductionIngredients = new HashSet<ProductionItemIngredient>();
            InventoryItemUnits = new HashSet<InventoryItemUnit>();
        }
        [Key]
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string AltName { get; set; }
        public string Barcode { get; set; }
        public enCountLevel CountLevel { get; set; }
        public enInventoryItemType ItemType { get; set; }
        public float BaseUnitCost { get; set; }
        public float ReOrderLevel { get; set; }
        public int InventoryItemGroupId { get; set; }
        public virtual InventoryItemGroup InventoryItemGroup { get; set; }
        /// <summary>
        /// BaseUnitId is a plain int with no Unit navigation on this class. The item's unit rows
        /// also mark a base unit through IsBaseUnit.
        /// </summary>
        public int BaseUnitId { get; set; }
        public int TaxTemplateId { get; set; }
        public bool IsActive { get; set; }
        public virtual TaxTemplate TaxTemplate { get; set; }
        public virtual ICollection<InventoryItemUnit> InventoryItemUnits { get; set; }
        public virtual ICollection<ProductionItemIngredient> ProductionIngredients { get; set; }
    }

    [Table("TblProductionItemIngredients")]
    public class ProductionItemIngredient
    {
        [Key]
        public int Id { get; set; }
        public int ProductionItemId { get; set; }
        public virtual InventoryItem ProductionItem { get; set; }
        public int IngredientItemId { get; set; }
        public virtual InventoryItem IngredientItem { get; set; }
        public int UnitId { get; set; }
        public virtual Unit Unit { get; set; }
        public float Pack { get; set; }
        public float Qty { get; set; }
        public float Cost { get; set; }
    }

    [Table("TblInventoryItemUnits")]
    public class InventoryItemUnit
    {

        /// <summary>
        /// The key is composite: InventoryItemId first, then UnitId, in the order given by
        /// Column(Order). EF6 needs that order for composite keys, and the key lets an item list
        /// each unit at most once.
        /// </summary>
        [Key, Column(Order = 0)]
        public int InventoryItemId { get; set; }
        [Key, Column(Order = 1)]
        public int UnitId { get; set; }
        public virtual InventoryItem InventoryItem { get; set; }
        public virtual Unit Unit { get; set; }
        public float Pack { get; set; }
        public bool IsBaseUnit { get; set; }
        public bool IsDefaultTrUnit { get; set; }
    }


    [Table("TblMenuItemIngredients")]
    public class MenuItemIngredient
    {
        [Key]
        public int Id { get; set; }
        public int MenuItemPortionId { get; set; }
        public virtual MenuItemPortion MenuItemPortion { get; set; }
        /// <summary>
        /// ParentPortionId is a plain int with no navigation or foreign-key attribute, so nothing
        /// here ties it to a table.
        /// </summary>
        public int ParentPortionId { get; set; }

        /// <summary>
        /// The attribute names the navigation property below, which ties IngredientItemId to
        /// IngredientItem explicitly.
        /// </summary>
        [ForeignKey("IngredientItem")]
        public int IngredientItemId { get; set; }
        public virtual InventoryItem IngredientItem { get; set; }
        public int UnitId { get; set; }
        public virtual Unit Unit { get; set; }
        public float Pack { get; set; }
        public float Qty { get; set; }
        public float Cost { get; set; }

    }
}
