/*
 * Builds SQL Server connection strings and runs queries through ADO.NET, returning typed scalars,
 * success flags, batch results or result tables. The parameterless connection-string method reads
 * server, user, catalog and an encrypted password from DbSetup.ini and decrypts the password with
 * Class_StringCipher.DecryptShort. Every execute and select method calls it again, so the INI file
 * is reread on each query. The single-query and select methods store a fresh connection and
 * command in the shared cn and cmd fields and close cn in their finally blocks, while the two
 * batch methods use local connections. Most failures end in a message box, an ErrorMsg value and a
 * fallback return rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Public_Lib
{


    /// <summary>
    /// Private Class for connecting to SQL Server Database
    /// </summary>
    public class Class_SqlServer
    {
        /// <summary>
        /// Replaced on every single-query and select call and closed in that call's finally block,
        /// so it only ever holds the most recent call's connection.
        /// </summary>
        private SqlConnection cn;
        private SqlCommand cmd;

        #region Required Method for String Connection

        public string SqlServerConnectionString()
        {
            // The INI location is fixed to DbSetup.ini in the application base directory. The PASS
            // entry must hold text produced by EncryptShort, because it goes through DecryptShort
            // before use.
            Class_Ini _Ini = new Class_Ini(AppDomain.CurrentDomain.BaseDirectory + "\\DbSetup.ini");
            Class_StringCipher Sc = new Class_StringCipher();
            string DataSource = _Ini.Read("MSSQL", "SERVER");
            string UserName = _Ini.Read("MSSQL", "USER");
            string Password = Sc.DecryptShort(_Ini.Read("MSSQL", "PASS"));
            string InitialCatalog = _Ini.Read("MSSQL", "DATA");

            // Example: SERVER=srv, DATA=db, USER=u and a decrypted password p give "Data
            // Source=srv;Initial Catalog=db;User Id=u;Password=p;".
            return "Data Source=" + DataSource + ";Initial Catalog=" +
                InitialCatalog + ";User Id=" + UserName + ";Password=" + Password + ";";
        }

        /// <summary>
        /// Builds the same string from explicit values; here the password is used as given and is
        /// not decrypted.
        /// </summary>
        public string SqlServerConnectionString(string server,string user,string pass,string data )
        {
            return "Data Source=" + server + ";Initial Catalog=" +
                data + ";User Id=" + user + ";Password=" + pass + ";";
        }

        #endregion Required Method for String Connection

        #region Required methods for execute commands

        /// <summary>
        /// Returns the first column of the first row as text, or NullValue when that cell is
        /// DBNull. An empty result set makes ExecuteScalar return null rather than DBNull, so
        /// NullValue is skipped and Convert.ToString yields an empty string. Any failure, including
        /// INI or connection problems, sets ErrorMsg, shows the error with the query, and returns
        /// null.
        /// </summary>
        public string ExecuteStingScaler(string query, string NullValue, [Optional] ref string ErrorMsg)
        {
            // Used for Execute Scaler commands from T-SQL
            // Result type is a string
            try
            {
                cn = new SqlConnection(SqlServerConnectionString());
                // A newly created connection is always Closed, so Open runs every time, and an
                // unreachable server makes it throw into the catch block.
                if (cn.State == ConnectionState.Closed)
                    cn.Open();

                cmd = new SqlCommand(query, cn);
                object obj = cmd.ExecuteScalar();

                return ((obj == DBNull.Value) ? NullValue : Convert.ToString(obj));
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                MessageBox.Show("Error:" + ErrorMsg + ",Query:" + query);
                return null;
            }
            finally
            {
                // The null-conditional covers the case where building the connection string throws
                // before cn is ever assigned.
                cn?.Close();
            }
        }

        /// <summary>
        /// A failure returns false, the same value as a genuine false result, so callers must check
        /// ErrorMsg to tell the two apart.
        /// </summary>
        public bool ExecuteBoolScaler(string query, bool NullValue, [Optional] ref string ErrorMsg)
        {
            // Used for Execute Scaler commands from T-SQL
            // Result type is a bool
            try
            {
                cn = new SqlConnection(SqlServerConnectionString());
                if (cn.State == ConnectionState.Closed)
                    cn.Open();

                cmd = new SqlCommand(query, cn);
                object obj = cmd.ExecuteScalar();

                // Convert.ToBoolean treats any non-zero number as true and accepts the strings
                // "True" and "False". For example, a bit value of 1 gives true, while other text
                // throws and ends in the catch.
                return ((obj == DBNull.Value) ? NullValue : Convert.ToBoolean(obj));
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                MessageBox.Show("Error:" + ErrorMsg + ",Query:" + query);
                return false;
            }
            finally
            {
                cn?.Close();
            }
        }

        /// <summary>
        /// Long variant of the scalar pattern; failures return 0, so ErrorMsg separates a failure
        /// from a real zero.
        /// </summary>
        public long ExecuteLongScaler(string query, long NullValue, [Optional] ref string ErrorMsg)
        {
            // Used for Execute Scaler commands from T-SQL
            // Result type is a long
            try
            {
                cn = new SqlConnection(SqlServerConnectionString());
                if (cn.State == ConnectionState.Closed)
                    cn.Open();

                cmd = new SqlCommand(query, cn);
                object obj = cmd.ExecuteScalar();

                return ((obj == DBNull.Value) ? NullValue : Convert.ToInt64(obj));
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                MessageBox.Show("Error:" + ErrorMsg + ",Query:" + query);
                return 0;
            }
            finally
            {
                cn?.Close();
            }
        }

        /// <summary>
        /// Int variant. Convert.ToInt32 rounds decimals to the nearest even value, so 2.5 gives 2
        /// and 3.5 gives 4. Out-of-range values throw OverflowException and return 0 through the
        /// catch.
        /// </summary>
        public int ExecuteIntScaler(string query, int NullValue, [Optional] ref string ErrorMsg)
        {
            // Used for Execute Scaler commands from T-SQL
            // Result type is a int
            try
            {
                cn = new SqlConnection(SqlServerConnectionString());
                if (cn.State == ConnectionState.Closed)
                    cn.Open();

                cmd = new SqlCommand(query, cn);
                object obj = cmd.ExecuteScalar();
                return ((obj == DBNull.Value) ? NullValue : Convert.ToInt32(obj));
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                MessageBox.Show("Error:" + ErrorMsg + ",Query:" + query);
                return 0;
            }
            finally
            {
                cn?.Close();
            }
        }

        /// <summary>
        /// This is the only scalar method whose message box is off by default; ShowErrorMessage
        /// must be true to show it, and ErrorMsg is still set on every failure.
        /// </summary>
        public float ExecuteSingleScaler(string query, float NullValue, [Optional] ref String ErrorMsg, bool ShowErrorMessage = false)
        {
            // Used for Execute Scaler commands from T-SQL
            // Result type is a float
            try
            {
                cn = new SqlConnection(SqlServerConnectionString());
                if (cn.State == ConnectionState.Closed)
                    cn.Open();

                cmd = new SqlCommand(query, cn);
                object obj = cmd.ExecuteScalar();
                return ((obj == DBNull.Value) ? NullValue : Convert.ToSingle(obj));
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                if (ShowErrorMessage == true)
                {
                    MessageBox.Show("Error:" + ErrorMsg + "\nQuery:" + query);
                }
                return 0;
            }
            finally
            {
                cn?.Close();
            }
        }

        /// <summary>
        /// Double variant; failures return 0 and show a message box.
        /// </summary>
        public double ExecuteDoubleScaler(string query, double NullValue, [Optional] ref string ErrorMsg)
        {
            // Used for Execute Scaler commands from T-SQL
            // Result type is a Double
            try
            {
                cn = new SqlConnection(SqlServerConnectionString());
                if (cn.State == ConnectionState.Closed)
                    cn.Open();

                cmd = new SqlCommand(query, cn);
                object obj = cmd.ExecuteScalar();
                return ((obj == DBNull.Value) ? NullValue : Convert.ToDouble(obj));
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                MessageBox.Show("Error:" + ErrorMsg + "\nQuery:" + query);
                return 0;
            }
            finally
            {
                cn?.Close();
            }
        }

        /// <summary>
        /// DateTime variant. A failure returns NullValue, the same value as a DBNull result, so
        /// only ErrorMsg tells them apart.
        /// </summary>
        public DateTime ExecuteDateTimeScaler(string query, DateTime NullValue, [Optional] ref string ErrorMsg)
        {
            // Used for Execute Scaler commands from T-SQL
            // Result type is a date
            try
            {
                cn = new SqlConnection(SqlServerConnectionString());
                if (cn.State == ConnectionState.Closed)
                    cn.Open();

                cmd = new SqlCommand(query, cn);
                object obj = cmd.ExecuteScalar();

                return ((obj == DBNull.Value) ? NullValue : Convert.ToDateTime(obj));
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                MessageBox.Show("Error:" + ErrorMsg + "\nQuery:" + query);
                return NullValue;
            }
            finally
            {
                cn?.Close();
            }
        }

        /// <summary>
        /// Returns true whenever ExecuteNonQuery completes without throwing, whatever the number of
        /// rows affected.
        /// </summary>
        public bool ExecuteNonQuery(string query, [Optional] ref string ErrorMsg, bool ShowErrorMessage = true)
        {
            // Used for Execute NonQuery
            // Return true if its success
            try
            {
                cn = new SqlConnection(SqlServerConnectionString());
                if (cn.State == ConnectionState.Closed)
                {
                    cn.Open();
                }
                cmd = new SqlCommand(query, cn);
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                // An exception whose message contains this exact text leaves ErrorMsg unchanged
                // and shows no box, but the method still returns false.
                if (!ex.Message.Contains("A network - related or instance"))
                {
                    ErrorMsg = ex.Message;
                    if (ShowErrorMessage == true)
                    {
                        MessageBox.Show("Error:" + ErrorMsg + ",Query:" + query);
                    }
                }
                return false;
            }
            finally
            {
                cn?.Close();
            }
        }

        /// <summary>
        /// Joins the statements with ';' and runs them as one command inside a client-side
        /// transaction. For example, ["A","B"] becomes "A;B". On success the transaction commits;
        /// on any failure it rolls back, shows a box and returns false. An empty list gives empty
        /// command text, which throws inside the try block and takes the rollback path.
        /// </summary>
        public bool ExecuteNonQueryBatch(List<String> QueryList, [Optional] ref String ErrorMsg)
        {
            // Used for Batach mode
            // With Commit and Rollback
            string QueryString = "";
            int I = 0;
            foreach (string Query1 in QueryList)
            {
                if (I > 0)
                {
                    QueryString += ";";
                }
                QueryString += Query1;
                I += 1;
            }

            // Building the connection string and opening the connection happen outside the try
            // block, so INI, decryption or connection failures reach the caller as exceptions
            // instead of returning false.
            using (SqlConnection cn = new SqlConnection(SqlServerConnectionString()))
            {
                if (cn.State == ConnectionState.Closed)
                {
                    cn.Open();
                }
                SqlTransaction sT = cn.BeginTransaction();
                try
                {
                    using (SqlCommand cmd = new SqlCommand(QueryString, cn, sT))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    sT.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    sT.Rollback();
                    MessageBox.Show("Error while executing batch query" + ex.Message +
                        "\nBatch Command:" + QueryString);
                    return false;
                }
            }
        }

        /// <summary>
        /// Wraps the joined statements in a server-side TRY/CATCH with its own transaction. For
        /// example, ["A","B"] becomes "Begin Try Begin Transaction A;B Commit Transaction End Try
        /// Begin Catch Rollback Transaction; THROW; End Catch".
        /// </summary>
        public bool ExecuteNonQueryBatchExp(List<String> query, [Optional] ref String ErrorMsg)
        {
            string QueryString = "Begin Try";
            QueryString += " Begin Transaction ";
            int I = 0;
            foreach (string Query1 in query)
            {
                if (I > 0)
                {
                    QueryString += ";";
                }
                QueryString += Query1;
                I += 1;
            }

            QueryString += " Commit Transaction";
            QueryString += " End Try";

            QueryString += " Begin Catch";
            QueryString += " Rollback Transaction;";
            // THROW re-raises the original error after the rollback, so ExecuteNonQuery throws and
            // the method returns false. Without it, the server would swallow the error and the
            // method would report true.
            QueryString += " THROW;";
            QueryString += " End Catch";

            // Unlike ExecuteNonQueryBatch, this try also covers connection creation and opening,
            // so those failures also return false.
            try
            {
                using (SqlConnection cn = new SqlConnection(SqlServerConnectionString()))
                {
                    if (cn.State == ConnectionState.Closed)
                    {
                        cn.Open();
                    }

                    using (SqlCommand cmd = new SqlCommand(QueryString, cn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while executing batch query" + ex.Message +
                    "\nBatch Command:" + QueryString);
                return false;
            }

            return true;
        }

        #endregion Required methods for execute commands

        #region Required methods for Selecting commands

        /// <summary>
        /// Returns one DataTable per result set. SqlDataAdapter.Fill opens the closed connection
        /// itself and closes it again, so no explicit Open is needed. Any failure sets ErrorMsg,
        /// shows a box and returns null.
        /// </summary>
        public DataSet GetData(string query, [Optional] ref string ErrorMsg)
        {
            // Used for Select Operation
            DataSet dsData = new DataSet();
            try
            {
                cn = new SqlConnection(SqlServerConnectionString());

                if (dsData.Tables.Count > 0)
                {
                    dsData.Tables.Clear();
                }

                SqlDataAdapter daData = new SqlDataAdapter(query, cn);
                daData.Fill(dsData);
                return dsData;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                MessageBox.Show("Error:" + ErrorMsg + ",Query:" + query);
                return null;
            }
            finally
            {
                cn?.Close();
            }
        }

        public DataTable GetDataTable_Old(string query, [Optional] ref string ErrorMsg)
        {
            // Used for Select Operation
            DataSet dsData = GetData(query, ref ErrorMsg);
            // A query that produces no result set leaves the DataSet with no tables, so Tables[0]
            // throws to the caller in that case.
            return (dsData == null) ? null : dsData.Tables[0];
        }

        /// <summary>
        /// Fill(DataTable) loads only the first result set into a single table; later result sets
        /// are ignored. A failure returns null after showing a box.
        /// </summary>
        public DataTable GetDataTable(string query, [Optional] ref string ErrorMsg)
        {
            DataTable dt = new DataTable();
            try
            {
                cn = new SqlConnection(SqlServerConnectionString());
                dt.Rows.Clear();
                SqlDataAdapter adapter = new SqlDataAdapter(query, cn);
                adapter.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                MessageBox.Show("Error:" + ErrorMsg + ",Query:" + query);
                return null;
            }
            finally
            {
                cn?.Close();
            }
        }

        /// <summary>
        /// Returns the first row of the first table. The catch turns a failed query (null DataSet),
        /// a missing result set and an empty result into null, but GetData has already shown its
        /// own box for a failed query.
        /// </summary>
        public DataRow GetDataRow(string query, [Optional] ref string ErrorMsg)
        {
            // Used for Select Operation
            try
            {
                DataSet dsData = GetData(query, ref ErrorMsg);
                return dsData.Tables[0].Rows[0];
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion Required methods for Selecting commands
    }
}
