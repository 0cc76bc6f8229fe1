/*
 * Lists and renames SQL Server table columns through raw SQL, and each method opens and disposes
 * its own DataContext.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvvaTra.Domain.Lib
{
    public class Libs
    {
        public List<string> GetColumns(string TableName)
        {
            using (DataContext db = new DataContext())
            {
                // OBJECT_ID yields NULL for an unknown table name, so the query then returns an
                // empty list instead of failing.
                return db.Database.SqlQuery<string>("SELECT name FROM sys.columns WHERE object_id = OBJECT_ID(@p0);", TableName).ToList();
            }
        }

        public bool IsColumnExist(string TableName, string ColumnName)
        {
            // List.Contains compares exactly, so the column name's case must match.
            return GetColumns(TableName).Contains(ColumnName);
        }

        public void RenameColumn(string TableName, string ColumnName, string NewName)
        {
            using (DataContext db = new DataContext())
            {
                string command = "EXEC sp_rename @p0, @p1, 'COLUMN';";
                db.Database.ExecuteSqlCommand(command, TableName + "." + ColumnName, NewName);
            }
        }

        private void GetModelColumns()
        {
        }
    }
}
