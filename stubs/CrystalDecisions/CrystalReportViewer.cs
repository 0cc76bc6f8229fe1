// Stand-in for the Crystal Reports runtime: the viewer keeps its settings and report source; it
// shows and prints nothing.
using System.Windows.Forms;

namespace CrystalDecisions.Windows.Forms
{
    public enum ToolPanelViewType
    {
        None,
    }

    public class CrystalReportViewer : Control
    {
        public ToolPanelViewType ToolPanelView { get; set; }
        public bool ShowRefreshButton { get; set; }
        public bool ShowCloseButton { get; set; }
        public object ReportSource { get; set; }

        /// <summary>No engine: nothing is printed.</summary>
        public void PrintReport()
        {
        }
    }
}
