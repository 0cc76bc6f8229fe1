/*
 * Records a booking of an Entity by a Client over the span from FromDateTime to ToDateTime, with
 * rent, stored totals, payment progress and state. Payments and guest details are child
 * collections that match the EntityBookingId on Payment and on EntityBookingGuestDetail. The
 * totals are independent columns, and the class derives none of them from another.
 */
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblEntityBooking")]
    public class EntityBooking
    {
        #region Constructor
        /// <summary>
        /// Initialises both child collections empty, so guests and payments can be added to a new
        /// booking straight away.
        /// </summary>
        public EntityBooking()
        {
            Payments = new HashSet<Payment>();
            GuestDetails = new HashSet<EntityBookingGuestDetail>();
        }
        #endregion
        public int Id { get; set; }
        public int BookingId { get; set; }
        public string BookingRefNo { get; set; }
        public DateTime BookingDateTime { get; set; }
        public DateTime FromDateTime { get; set; }
        public DateTime ToDateTime { get; set; }
        public enEntityBookingState BookingState { get; set; }
        public string Note { get; set; }
        public string CreatedUserName { get; set; }
        public string LastModifiedUserName { get; set; }
        public int GuestCount { get; set; }
        public decimal DailyRent { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalDiscount { get; set; }
        public decimal TotalAfterDiscount { get; set; }
        public decimal TotalTax { get; set; }
        public decimal TotalWithoutTax { get; set; }
        public decimal TotalWithTax { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal RemainingAmount { get; set; }
        /// <summary>
        /// Non-nullable, so it holds DateTime.MinValue until a value is assigned.
        /// </summary>
        public DateTime LastPaymentDate { get; set; }
        public bool IsClosed { get; set; }
        public int EntityId { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// No navigation property is declared for this id.
        /// </summary>
        public int TaxTemplateId { get; set; }
        public virtual Entity Entity { get; set; }
        public virtual Client Client { get; set; }
        public virtual ICollection<Payment> Payments { get; set; }
        public virtual ICollection<EntityBookingGuestDetail> GuestDetails { get; set; }

    }
}
