/*
 * Maps a promotion in TblPromotions with a type, a start and end date, amount and quantity limits,
 * active and approval flags and button styling, linked to one PromotionBxGx row.
 */
using EvvaTra.MyEnums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.CompsPromo
{
    [Table("TblPromotions")]
    public class Promotion
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// ForeignKey ties this key to the PromotionBxGx navigation. Because the key is a
        /// non-nullable int, every promotion needs such a row.
        /// </summary>
        [ForeignKey("PromotionBxGx")]
        public int PromotionBxGxId { get; set; }
        [StringLength(500)]
        public string Name { get; set; }
        public string AltName { get; set; }
        public enPromotionType PromotionType { get; set; }
        /// <summary>
        /// Both dates are required DateTime values, not nullable ones.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal MaximumAmount { get; set; }
        public int MaximumQtyInTicket { get; set; }
        public bool IsActive { get; set; }
        public bool NeedManagerApproval { get; set; }
        public enFlatStyle ButtonStyle { get; set; }
        public string ButtonBackColor { get; set; }
        public string ButtonForeColor { get; set; }
        public double FontSize { get; set; }

        public virtual PromotionBxGx PromotionBxGx { get; set; }
    }
}
