using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Settings
{
    /// <summary>
    /// A receipt or kitchen printer: a Windows printer reached by its share name, or a printer on
    /// a serial port. Sizes and margins are in hundredths of an inch.
    /// </summary>
    [Table("TblPrinters")]
    public class Printer
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public string ShareName { get; set; }
        public enPrinterType PrinterType { get; set; }
        public string FontName { get; set; }
        public int PageWidth { get; set; }
        public int TopMargin { get; set; }
        public int LeftMargin { get; set; }
        public int RightMargin { get; set; }
        public string PortName { get; set; }
        public int PortBaudRate { get; set; }
        public int PortDataBits { get; set; }
        /// <summary>
        /// Names of System.IO.Ports.StopBits and Parity members, e.g. "One" and "None".
        /// </summary>
        public string PortStopBits { get; set; }
        public string PortParityBits { get; set; }
    }
}
