// Stand-in for the Crystal Reports runtime: the report document keeps the file path, the rows of
// each table and the parameter values it is handed; there is no engine, so Export writes nothing.
using System.Collections;
using System.Collections.Generic;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        internal string FilePath;
        internal readonly Dictionary<string, object> ParameterValues = new Dictionary<string, object>();

        public Database Database { get; } = new Database();

        public ExportOptions ExportOptions { get; } = new ExportOptions();

        public void Load(string filename)
        {
            FilePath = filename;
        }

        public void SetParameterValue(string name, object value)
        {
            ParameterValues[name] = value;
        }

        /// <summary>No engine: nothing is written.</summary>
        public void Export()
        {
        }

        /// <summary>No engine: there is no job to close.</summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class Database
    {
        public Tables Tables { get; } = new Tables();
    }

    /// <summary>A table exists from the first time its index is asked for.</summary>
    public class Tables
    {
        readonly Dictionary<int, Table> _tables = new Dictionary<int, Table>();

        public Table this[int index]
        {
            get
            {
                if (!_tables.TryGetValue(index, out var table))
                    _tables[index] = table = new Table();
                return table;
            }
        }
    }

    public class Table
    {
        internal IEnumerable Rows;

        public void SetDataSource(IEnumerable enumerable)
        {
            Rows = enumerable;
        }
    }
}
