/*
 * Maps a compliment in TblCompliments: a percentage, an amount and a maximum amount tied to one
 * eligible item group, with rules on item selection, manager approval and quantity per ticket,
 * plus its button look.
 */
using EvvaTra.Domain.Models.Menu;
using EvvaTra.MyEnums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.CompsPromo
{
    [Table("TblCompliments")]
    public class Compliment
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// StringLength caps Name at 500 characters for validation and column size; AltName has no
        /// cap.
        /// </summary>
        [StringLength(500)]
        public string Name { get; set; }
        public string AltName { get; set; }
        public decimal Percentage { get; set; }
        public decimal Amount { get; set; }
        public decimal MaximumAmount { get; set; }
        /// <summary>
        /// Not nullable, so every compliment needs an eligible item group.
        /// </summary>
        public int EligibleItemGroupId { get; set; }
        public bool IsActive { get; set; }
        public bool MustSelectItem { get; set; }
        public bool NeedManagerApproval { get; set; }
        public int MaximumQtyInTicket { get; set; }
        public enFlatStyle ButtonStyle { get; set; }
        public string ButtonBackColor { get; set; }
        public string ButtonForeColor { get; set; }
        public double FontSize { get; set; }

        public virtual EligibleItemGroup EligibleItemGroup { get; set; }
    }
}
