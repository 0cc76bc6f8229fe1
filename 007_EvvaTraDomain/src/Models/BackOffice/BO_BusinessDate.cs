/*
 * Maps one business date per branch in TblBO_BusinessDates, recording when, on which terminal and
 * by which user it was opened and closed.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.BackOffice
{
    [Table("TblBO_BusinessDates")]
    public class BO_BusinessDate
    {
        public int Id { get; set; }
        public DateTime DOB { get; set; }
        /// <summary>
        /// The open and close times and terminal ids are nullable, so they can stay empty until
        /// those events are recorded.
        /// </summary>
        public DateTime? CloseDateTime { get; set; }
        public DateTime? OpenDateTime { get; set; }
        public string OpenNote { get; set; }
        public string CloseNote { get; set; }
        public int? OpenedTerminalId { get; set; }
        public int? ClosedTerminalId { get; set; }
        public string OpenedUserName { get; set; }
        public string ClosedUserName { get; set; }
        public bool IsClosed { get; set; }
        public int BranchId { get; set; }
        public int BrTrId { get; set; }
        public bool IsPulled { get; set; }
    }
}
