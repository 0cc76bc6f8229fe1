/*
 * Defines the TblAppActions row for a configurable action: an enActionType, an active flag and,
 * optionally, a PrintJob with a copy count.
 */
using EvvaTra.MyEnums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblAppActions")]
    public class AppAction
    {
        [Key]
        public int Id { get; set; }// Auto Number
        public string Name { get; set; }
        public enActionType Type { get; set; }
        /// <summary>
        /// The attribute names the PrintJob navigation below, and the nullable type lets an action
        /// exist with no print job.
        /// </summary>
        [ForeignKey("PrintJob")]
        public int? PrintJobId { get; set; }
        public int? NoOfCopies { get; set; }
        public bool IsActive { get; set; }
        public virtual PrintJob PrintJob { get; set; }
    }
}
