/*
 * Maps a named terminal to TblTerminals. It holds auto-logout settings, optional printer and
 * template ids, an optional branch, its screen menu, and its entity layouts and print jobs, and
 * the last two start as empty sets.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.Domain.Models.Menu;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblTerminals")]
    public class Terminal
    {
        public Terminal()
        {
            TerminalDineInTableLayouts=new HashSet<TerminalEntityLayout>();
            PrintJobs = new HashSet<PrintJob>();
        }
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Not nullable, so every terminal row must name a screen menu; by name convention it links
        /// to the screenManu navigation.
        /// </summary>
        public int screenManuId { get; set; }

        public bool AutoLogout { get; set; }

        public int AutoLogoutIntreval { get; set; }

       
        /// <summary>
        /// These printer and template ids are plain nullable ints with no navigation properties.
        /// </summary>
        public int? ReportPrinterId { get; set; }

        public int? ReceiptPrinterId { get; set; }

        public int? ReceiptPrinterTemplateId { get; set; }

        public int? BranchId { get; set; }
        
        public virtual Branch Branch { get; set; }

        public virtual ScreenMenu screenManu { get; set; }

        public virtual ICollection<TerminalEntityLayout> TerminalDineInTableLayouts { get; set; }

        public virtual ICollection<PrintJob> PrintJobs { get; set; }
    }
}
