using System.Drawing;

namespace EvvaTra.Printing
{
    /// <summary>
    /// One line of a parsed print template, kept until the whole template is read so the paper
    /// height can be worked out before printing. PrintString2 is the right-hand text of a
    /// LeftRightText line; BreakCount is the gap of a Break; SpaceAfterLine the space after a Line.
    /// </summary>
    public class ThermalPrintBuffer
    {
        public BufferType bufferType { get; set; }
        public string PrintString1 { get; set; }
        public string PrintString2 { get; set; }
        public Font PrintFont { get; set; }
        public int BreakCount { get; set; }
        public int SpaceAfterLine { get; set; }
        public Image Img { get; set; }
    }
}
