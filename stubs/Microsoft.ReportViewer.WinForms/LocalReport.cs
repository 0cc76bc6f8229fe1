// Stand-in for the Microsoft ReportViewer (WinForms) control: the local report keeps its path,
// data sources and parameters as they are handed over.
using System.Collections.Generic;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        internal readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();

        public string ReportPath { get; set; }

        public IList<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();

        /// <summary>A parameter set again replaces the earlier value.</summary>
        public void SetParameters(ReportParameter parameter)
        {
            Parameters[parameter.Name] = parameter.Value;
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (var parameter in parameters)
                SetParameters(parameter);
        }
    }

    public class ReportDataSource
    {
        internal readonly string Name;
        internal readonly object Value;

        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    public class ReportParameter
    {
        internal readonly string Name;
        internal readonly string Value;

        public ReportParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
