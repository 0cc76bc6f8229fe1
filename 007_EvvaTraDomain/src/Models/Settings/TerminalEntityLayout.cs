/*
 * Joins one terminal to one entity layout in TblTerminalEntityLayouts, and backs
 * Terminal.TerminalDineInTableLayouts.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblTerminalEntityLayouts")]
    public class TerminalEntityLayout
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// Both ids are non-nullable, so each row must name a terminal and a layout.
        /// </summary>
        public int TerminalId { get; set; }
        public int EntityLayoutId { get; set; }
        public virtual Terminal Terminal { get; set; }
        public virtual EntityLayout EntityLayout { get; set; }
    }
}
