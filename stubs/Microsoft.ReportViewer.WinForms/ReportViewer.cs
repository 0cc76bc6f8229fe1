// Stand-in for the Microsoft ReportViewer (WinForms) control: it keeps the report it is handed
// and lets the code run; there is no rendering engine, so nothing is shown or printed.
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public enum ZoomMode
    {
        FullPage,
        PageWidth,
    }

    public class ReportViewer : Control
    {
        public LocalReport LocalReport { get; private set; } = new LocalReport();

        public ZoomMode ZoomMode { get; set; }

        /// <summary>Drops the report path, data sources and parameters.</summary>
        public void Reset()
        {
            LocalReport = new LocalReport();
        }

        public void RefreshReport()
        {
            Invalidate();
        }

        /// <summary>No renderer: nothing is printed, and the dialog counts as cancelled.</summary>
        public DialogResult PrintDialog()
        {
            return DialogResult.Cancel;
        }
    }
}
