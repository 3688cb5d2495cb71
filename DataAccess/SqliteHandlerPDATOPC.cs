/*
 * Runs statements, reads integer scalars and reads tables from a SQLite database named
 * Equipment_Manage.db in the working directory itself, not in the Data subfolder that
 * SqliteHandler uses. Each call opens its own connection inside a using block and reports errors
 * as -1 or null instead of throwing.
 */
using System;
using System.Data;
using DataEntity;
using System.Data.Common;
using System.Data.SQLite;

namespace DataAccess
{
    public sealed class SqliteHandlerPDATOPC
    {
        /// <summary>
        /// The path is built from Environment.CurrentDirectory when an instance is created, so a
        /// later change of working directory does not move an existing instance.
        /// </summary>
        public string connStr = @"Data Source=" + Environment.CurrentDirectory + @"\Equipment_Manage.db" + ";Initial Catalog=sqlite;Integrated Security=True;Max Pool Size=10";
        /// <summary>
        /// Returns the affected rows, or -1 on any error, including a failed Open.
        /// </summary>
        public int ExecuteSql(string sqlStr)
        {
            using (DbConnection conn = new SQLiteConnection(connStr))
            {
                try
                {
                    conn.Open();
                    DbCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sqlStr;
                    cmd.CommandType = CommandType.Text;
                    return cmd.ExecuteNonQuery();
                }
                catch (System.Exception)
                {
                    return -1;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Returns the first cell as an int, and 0 for no row, a null result or an empty string. It
        /// returns -1 on error or on a value that is not an integer.
        /// </summary>
        public int ExecuteScalar(string sqlStr)
        {
            using (DbConnection conn = new SQLiteConnection(connStr))
            {
                try
                {
                    conn.Open();
                    DbCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sqlStr;
                    cmd.CommandType = CommandType.Text;
                    // A null or DBNull result becomes an empty string here, which is what routes
                    // those cases to 0 below.
                    string str = Convert.ToString(cmd.ExecuteScalar());
                    if (str != "" && str != null)
                    {
                        return int.Parse(str);
                    }
                    else
                    {
                        return 0;
                    }
                }
                catch (System.Exception)
                {

                    return -1;
                }
                finally
                {
                    conn.Close();
                }
            }

        }
        /// <summary>
        /// Returns the first table of the result, or null on error, including SQL that produces no
        /// table.
        /// </summary>
        public DataTable ExecDataSet(string sqlStr)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            {
                try
                {
                    conn.Open();
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sqlStr;
                    cmd.CommandType = CommandType.Text;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    return ds.Tables[0];
                }
                catch (System.Exception)
                {
                    return null;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }
}
