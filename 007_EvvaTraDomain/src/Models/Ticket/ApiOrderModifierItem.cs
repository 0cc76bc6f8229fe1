/*
 * Records one modifier item under an ApiOrderModifier, with a quantity, a price and a mapped
 * portion name; ModifierItemId is stored as a string rather than an int key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblApiOrderModifierItems")]
    public class ApiOrderModifierItem
    {
        [Key]
        public int Id { get; set; }// Auto Number
        public string ModifierItemId { get; set; }
        public string MappedPortionName { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public int ApiOrderModifierId { get; set; }
        public virtual ApiOrderModifier ApiOrderModifier { get; set; }
    }
}
