/*
 * Records a compliment applied to a ticket with an applied quantity and amount; OrderLocalId and
 * ComplimentId are plain ints with no navigation property.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblTicketCompliments")]
    public class TicketCompliment
    {
        [Key]
        public int Id { get; set; }// Auto Number
        public int TicketId { get; set; }
        public virtual Ticket Ticket { get; set; }
        public int OrderLocalId { get; set; }
        public int ComplimentId { get; set; }
        public int AppliedQty { get; set; }
        public decimal AppliedAmount { get; set; }
    }
}
