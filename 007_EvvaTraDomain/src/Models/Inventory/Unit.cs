using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Inventory
{
    /// <summary>
    /// The table name is fixed here, not taken from the class name.
    /// </summary>
    [Table("TblUnits")]
    public class Unit
    {
        [Key]
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
