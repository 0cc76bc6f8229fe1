/*
 * Maps a named print job to TblPrintJobs with its mappings and its terminals, both of which start
 * as empty sets.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblPrintJobs")]
    public class PrintJob
    {
        public PrintJob()
        {
            PrintJobMapings = new HashSet<PrintJobMaping>();
            Terminals = new HashSet<Terminal>();
        }
        [Key]
        public int  Id { get; set; }
        public string Name { get; set; }

        public virtual ICollection<PrintJobMaping> PrintJobMapings { get; set; }

        /// <summary>
        /// Pairs with Terminal.PrintJobs, so the two sides form a many-to-many link.
        /// </summary>
        public virtual ICollection<Terminal> Terminals { get; set; }
    }
}
