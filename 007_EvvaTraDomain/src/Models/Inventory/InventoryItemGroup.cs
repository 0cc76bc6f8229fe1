using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Inventory
{
    /// <summary>
    /// The Table attribute fixes the table name, so renaming the class keeps it.
    /// </summary>
    [Table("TblInventoryItemGroups")]
    public class InventoryItemGroup
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public string AltName { get; set; }
    }
}
