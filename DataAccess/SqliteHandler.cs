/*
 * Runs SQL against the SQLite database Data\Equipment_Manage.db under the working directory. It
 * offers the same kinds of calls as the OleDb handler: row-count statements, scalar reads, table
 * reads, paged reads, parameterised statements and two fixed transactions. Most methods open a new
 * connection per call and map errors to return values (-1, 0, null or -3) instead of throwing.
 * ExecInsertSQLite is the one path that writes elsewhere: it first calls CreateSQLite to build a
 * new Inventory.db with an Inventory table, then fills it through the connection string of
 * SqliteHandlerToPDA. ExecuteNonQuery and GetData keep their connection in the conn field, while
 * the other methods declare a local conn that hides it.
 */
using System;
using System.Data;
using System.Collections.Generic;
using DataEntity;
using System.Data.Common;
using System.Data.SQLite;

namespace DataAccess
{
    public class SqliteHandler
    {
        /// <summary>
        /// The PC database, Data\Equipment_Manage.db under the working directory.
        /// </summary>
        public string connStr = @"Data Source=" + Environment.CurrentDirectory + @"\Data\Equipment_Manage.db" + ";Initial Catalog=sqlite;Integrated Security=True;Max Pool Size=10;Pooling=True";
        /// <summary>
        /// Used only by ExecuteNonQuery and GetData, each of which replaces it with a new
        /// connection before opening it.
        /// </summary>
        private SQLiteConnection conn = null;

        /// <summary>
        /// Returns the affected row count, or -1 when opening or executing fails. This differs from
        /// SqlHandler.ExecuteNonQuery, which returns 0, so here a failure can be told apart from
        /// zero rows affected.
        /// </summary>
        public int ExecuteNonQuery(string sqlStr)
        {
            try
            {
                conn = new SQLiteConnection(connStr);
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

        /// <summary>
        /// No row, a null scalar or an empty string returns 0, and a non-integer returns -1.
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
                    // Convert.ToString turns both a null result (no row) and DBNull into an empty
                    // string, which sends those cases to 0. For example, a COUNT of 7 gives "7"
                    // and returns 7, while 2.5 makes int.Parse throw and returns -1.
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
        /// Returns the first result table, or null on any error. That includes SQL that yields no
        /// table, since Tables[0] then throws. The local connection is disposed by using.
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

        /// <summary>
        /// Gives the same result as ExecDataSet, but it checks for zero tables explicitly instead
        /// of relying on the exception, and it keeps its connection in the conn field.
        /// </summary>
        public DataTable GetData(string sqlStr)
        {
            try
            {
                conn = new SQLiteConnection(connStr);
                conn.Open();
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = sqlStr;
                cmd.CommandType = CommandType.Text;
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                if (ds == null || ds.Tables.Count <= 0)
                    return null;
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

        /// <summary>
        /// Empties six tables in one transaction, adding Borrow and eqReturn to the four the OleDb
        /// version clears. Returns -1 when all deletes are committed, and 0 when any delete fails,
        /// after trying to roll back. Exceptions from Open or BeginTransaction are not caught.
        /// </summary>
        public int InitTransaction()
        {
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            {
                conn.Open();
                SQLiteTransaction sqlTransaction = conn.BeginTransaction();
                DbCommand cmd = new SQLiteCommand(String.Empty, conn, sqlTransaction);
                try
                {
                    cmd.CommandText = "delete from Repare;";       //维修表
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "delete from Clear;";     //报废单
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "delete from Return;";    //归还单                  
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "delete from Equipment;";   //工具表
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "delete from Borrow;";       //借出单
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "delete from eqReturn;";    //归还单                  
                    cmd.ExecuteNonQuery();
                    sqlTransaction.Commit();
                    return -1;
                }
                catch
                {
                    try
                    {
                        sqlTransaction.Rollback();
                        return 0;
                    }
                    catch
                    {
                        return 0;
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Adds the given parameters to the command and runs it. Returns the affected rows, or 0 on
        /// an execution error. Named parameters are matched to the markers of the same name in sql.
        /// Open is outside the try, so a failure to open is thrown to the caller rather than
        /// returned as 0.
        /// </summary>
        public int ExecuteSQL(string sql, params SQLiteParameter[] commandParameters)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            {
                conn.Open();
                try
                {
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    cmd.CommandType = CommandType.Text;
                    for (int i = 0; i < commandParameters.Length; i++)
                    {
                        cmd.Parameters.Add(commandParameters[i]);
                    }
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    return 0;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns at most max rows from the zero-based index start, in a table named data, or null
        /// on error. For example, start 0 and max 15 give the first 15 rows. Fill opens and closes
        /// the connection itself, which is why Open is never called.
        /// </summary>
        public DataTable GetDataTable_Page(string cmdText, int start, int max)
        {
            SQLiteDataAdapter da = new SQLiteDataAdapter();
            using (SQLiteConnection _conn = new SQLiteConnection(connStr))
            {
                SQLiteCommand cmd = _conn.CreateCommand();
                cmd.CommandText = cmdText;
                cmd.Connection = _conn;
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                try
                {
                    da.Fill(ds, start, max, "data");
                }
                catch (Exception)
                {
                    return null;
                }
                return ds.Tables["data"];
            }
        }
        /// <summary>
        /// Recreates Inventory.db with CreateSQLite and inserts the items into it in one
        /// transaction. Returns the result of the last insert, or -1 on error.
        /// </summary>
        public int ExecInsertSQLite(string sql, List<InventoryInfo> inv)
        {
            // CreateSQLite runs outside the try, so an error creating the file or the table is
            // thrown to the caller rather than turned into -1.
            CreateSQLite();
            int n = 0;
            // The connection string comes from SqliteHandlerToPDA, which builds the same
            // Inventory.db path that CreateSQLite has just written.
            using (SQLiteConnection conn = new SQLiteConnection(new SqliteHandlerToPDA().connStr))
            {
                try
                {
                    // sql must use the markers @eqNo, @eqName, @Depart, @status and @Count, which
                    // are the names given to AddWithValue below.
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    conn.Open();
                    SQLiteTransaction sqlTransaction = conn.BeginTransaction();
                    using (cmd)
                    {
                        // Each item runs one insert inside the transaction. n keeps only the last
                        // item's row count, so an empty list inserts nothing and returns 0.
                        foreach (var k in inv)
                        {
                            cmd.Parameters.AddWithValue("@eqNo", k.eqNo);
                            cmd.Parameters.AddWithValue("@eqName", k.eqName);
                            cmd.Parameters.AddWithValue("@Depart", k.Department);
                            cmd.Parameters.AddWithValue("@status", k.status);
                            cmd.Parameters.AddWithValue("@Count", k.Count);
                            // If an insert throws, Commit is never reached, so none of the items
                            // are committed and the method returns -1.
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
        /// Creates Inventory.db in the working directory with SQLiteConnection.CreateFile, which
        /// replaces any existing file of that name with an empty one. It then adds the Inventory
        /// table with an integer primary key id and the five columns the insert uses. Any failure
        /// is rethrown as a plain Exception whose message is the original one prefixed with ex=.
        /// </summary>
        public void CreateSQLite()
        {
            SQLiteConnection sqliteConn = null;
            try
            {
                string str_path = Environment.CurrentDirectory + @"\Inventory.db";
                SQLiteConnection.CreateFile(str_path);
                sqliteConn = new SQLiteConnection();
                SQLiteConnectionStringBuilder sqliteConnStr = new SQLiteConnectionStringBuilder();
                sqliteConnStr.DataSource = str_path;
                sqliteConn.ConnectionString = sqliteConnStr.ToString();
                sqliteConn.Open();

                SQLiteCommand sqliteCmd = new SQLiteCommand();
                sqliteCmd.Connection = sqliteConn;
                // The file was just recreated empty, so the table never exists yet and a plain
                // CREATE TABLE does not fail on a second run.
                string sqlstr = "CREATE TABLE Inventory(id integer primary key,eqNo text,eqName text,Depart text,status text,Count integer);";
                sqliteCmd.CommandText = sqlstr;
                sqliteCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("ex=" + ex.Message);
            }
            finally
            {
                // sqliteConn stays null if CreateFile throws before the connection is built, hence
                // the check.
                if (sqliteConn != null)
                    sqliteConn.Close();
            }
        }
        /// <summary>
        /// Inserts the same 15 menu_id rows for one login as SqlHandler.Powertransaction, in one
        /// transaction. Returns 0 after the commit, or -3 on failure after the rollback attempt.
        /// Open and BeginTransaction are outside the try.
        /// </summary>
        public int Powertransaction(string loginName)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connStr))
            {
                conn.Open();
                SQLiteTransaction sqlTransaction = conn.BeginTransaction();
                SQLiteCommand cmd = new SQLiteCommand(String.Empty, conn, sqlTransaction);
                try
                {
                    // The parameter is added once and reused by every insert, where it is matched
                    // by its name @UserLoginName. A null login is stored as an empty string.
                    cmd.Parameters.AddWithValue("@UserLoginName", loginName ?? string.Empty);
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,2)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,5)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,6)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,8)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,11)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,12)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,13)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,14)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,15)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,16)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,21)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,26)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,27)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,29)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(@UserLoginName,30)";
                    cmd.ExecuteNonQuery();
                    sqlTransaction.Commit();
                    return 0;
                }
                catch
                {
                    try
                    {
                        sqlTransaction.Rollback();
                        return -3;
                    }
                    catch
                    {
                        return -3;
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }
}
