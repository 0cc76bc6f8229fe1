// Stand-in for the Crystal Reports runtime: the export settings a report document carries.
namespace CrystalDecisions.Shared
{
    public enum ExportFormatType
    {
        PortableDocFormat,
    }

    public enum ExportDestinationType
    {
        DiskFile,
    }

    public class ExportOptions
    {
        public ExportFormatType ExportFormatType { get; set; }
        public ExportDestinationType ExportDestinationType { get; set; }
        public object FormatOptions { get; set; }
        public object DestinationOptions { get; set; }
    }

    public class PdfRtfWordFormatOptions
    {
    }

    public class DiskFileDestinationOptions
    {
        public string DiskFileName { get; set; }
    }
}
