/*
 * Tracks a DOB for a branch with its opening and closing details. The times and terminal ids are
 * nullable, and IsClosed is a separate flag that no other field here is derived from.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblBusinessDates")]
    public class BusinessDate
    {
        public int Id { get; set; }
        public DateTime DOB { get; set; }
        public DateTime? CloseDateTime { get; set; }
        public DateTime? OpenDateTime { get; set; }
        public string OpenNote { get; set; }
        public string CloseNote { get; set; }
        public int? OpenedTerminalId { get; set; }
        public int? ClosedTerminalId { get; set; }
        public string OpenedUserName { get; set; }
        public string ClosedUserName { get; set; }
        public bool IsClosed { get; set; }
        /// <summary>
        /// No navigation property links BranchId to Branch.
        /// </summary>
        public int BranchId { get; set; }
        public int BrTrId { get; set; }
        public bool IsPulled { get; set; }
    }
}
