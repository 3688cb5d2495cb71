/*
 * Works on Inventory.db in the working directory. It can rebuild that file with an empty Inventory
 * table and load a list of inventory items into it, and it can run statements, scalar reads and
 * table reads against it. ExecInsertSQLite calls CreateSQLite first, so each load starts from a
 * new file and earlier rows are gone. Each database call opens its own connection in a using
 * block. Errors during execution come back as -1 or null, while errors inside CreateSQLite are
 * rethrown.
 */
using System;
using System.Data;
using System.Collections.Generic;
using DataEntity;
using System.Data.Common;
using System.Data.SQLite;


namespace DataAccess
{
    public sealed class SqliteHandlerToPDA
    {
        /// <summary>
        /// The path is Inventory.db in the working directory. CreateSQLite builds its
        /// path the same way, so this connection and the file it creates point at the same place.
        /// </summary>
        public string connStr = @"Data Source=" + Environment.CurrentDirectory + @"\Inventory.db" + ";Initial Catalog=sqlite;Integrated Security=True;Max Pool Size=10";
        /// <summary>
        /// Returns the affected rows, or -1 on any error.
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
        /// Reads the first column of the first row as an int. Returns 0 for no row, a null result
        /// or an empty string, and -1 on any error or a value that is not an integer.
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
                    // Convert.ToString maps null and DBNull to an empty string. "12" becomes 12,
                    // while a text value such as "A1" makes int.Parse throw and gives -1.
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
        /// Returns the first result table, or null on any error, including SQL that produces no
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
        public int ExecInsertSQLite(string sql, List<InventoryInfo> inv)
        {
            // This call is outside the try, so a failure here is thrown to the caller as the
            // Exception that CreateSQLite throws.
            CreateSQLite();
            int n = 0;
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            {
                try
                {
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    conn.Open();
                    SQLiteTransaction sqlTransaction = conn.BeginTransaction();
                    using (cmd)
                    {
                        foreach (var k in inv)
                        {
                            cmd.Parameters.AddWithValue("@eqNo", k.eqNo);
                            cmd.Parameters.AddWithValue("@eqName", k.eqName);
                            cmd.Parameters.AddWithValue("@Depart", k.Department);
                            cmd.Parameters.AddWithValue("@status", k.status);
                            cmd.Parameters.AddWithValue("@Count", k.Count);
                            // n is overwritten on each pass. If this call throws, Commit is
                            // skipped, so no rows from this call are kept.
                            n = cmd.ExecuteNonQuery();
                        }
                        sqlTransaction.Commit();
                    }
                    return n;
                }
                catch (Exception)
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
        /// Recreates Inventory.db as an empty file, replacing an existing one, and creates the
        /// Inventory table in it. Any error is rethrown as an Exception whose message is the
        /// original one after ex=.
        /// </summary>
        public  void CreateSQLite()
        {
			try
			{
                string str_path = Environment.CurrentDirectory + @"\Inventory.db";
                SQLiteConnection.CreateFile(str_path);
				SQLiteConnection sqliteConn = new SQLiteConnection();
				SQLiteConnectionStringBuilder sqliteConnStr = new SQLiteConnectionStringBuilder();
				sqliteConnStr.DataSource = str_path;
				sqliteConn.ConnectionString = sqliteConnStr.ToString();
				sqliteConn.Open();

				SQLiteCommand sqliteCmd = new SQLiteCommand();
				sqliteCmd.Connection = sqliteConn;
				// CREATE TABLE without IF NOT EXISTS succeeds because CreateFile has just left the
				// file empty.
				string sqlstr = "CREATE TABLE Inventory(id integer primary key,eqNo text,eqName text,Depart text,status text,Count integer);";
				sqliteCmd.CommandText = sqlstr;
				sqliteCmd.ExecuteNonQuery();
				sqliteConn.Close();
			}
			catch (Exception ex)
			{
				throw new Exception("ex=" + ex.Message);
			}
        }
    }
}
