/*
 * Stores one guest's name, age, gender, relation and identity number against a booking; the
 * non-nullable EntityBookingId means each detail needs a parent EntityBooking.
 */
using EvvaTra.MyEnums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblEntityBookingGuestDetails")]
    public class EntityBookingGuestDetail
    {
        [Key]
        public int Id { get; set; }// Auto Number
        /// <summary>
        /// Only an id; no Client navigation is declared.
        /// </summary>
        public int ClientId { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
        public enGender Gender { get; set; }
        public string Relation { get; set; }
        public string IdentityNumber { get; set; }
        public int EntityBookingId { get; set; }
        public virtual EntityBooking EntityBooking { get; set; }
    }
}
