/*
 * Runs SQL text against the Access database file through OleDb, opening a new connection from
 * sqlconn on each call and closing it before returning. Callers pass finished SQL strings, or a
 * string plus OleDbParameter objects for ExecuteSQL. Most failures are caught and turned into
 * return values (a null table, 0, -1 or -3) instead of being thrown, but Powertransaction and
 * InitTransaction call Open and BeginTransaction outside their try blocks. The _conn, _cmd and _da
 * fields are replaced on every call, so they hold only the objects of the latest call. Two methods
 * run fixed statements in one transaction: one inserts Power rows for a login, the other empties
 * four tables.
 */
using System;
using System.Data;
using System.Data.OleDb;
namespace DataAccess
{
    public class SqlHandler
    {
        private OleDbConnection _conn = null;
        private OleDbCommand _cmd = null;
        private OleDbDataAdapter _da = null;
        /// <summary>
        /// Each method reads this field when it creates its connection, so changing it on an
        /// instance redirects that instance's later calls.
        /// </summary>
        public string sqlconn = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=data\Equipment_Manage.mdb";
        public SqlHandler()
        {
        }

        /// <summary>
        /// Fills a DataSet with the query and returns its first table. Any error gives null,
        /// including a statement that returns no result set, because then Tables[0] throws. Callers
        /// must check for null before using the table.
        /// </summary>
        public DataTable GetData(string sql)
        {
            try
            {
                _conn = new OleDbConnection(sqlconn);
                _conn.Open();
                _da = new OleDbDataAdapter(sql, _conn);
                DataSet ds = new DataSet();
                _da.Fill(ds);
                return ds.Tables[0];
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                _conn.Close();
            }

        }
        /// <summary>
        /// Returns the affected row count, or 0 when opening or executing fails, so a caller cannot
        /// tell a failure from a statement that matched no rows.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
            try
            {
                _conn = new OleDbConnection(sqlconn);
                _conn.Open();
                _cmd = new OleDbCommand(sql, _conn);
                return _cmd.ExecuteNonQuery();
            }
            catch
            {
                return 0;
            }
            finally
            {

                _conn.Close();
            }

        }
        /// <summary>
        /// Runs one statement against master.mdb rather than sqlconn. Returns the affected row
        /// count, or 0 on any error, including a failed Open.
        /// </summary>
        public int ExecuteRestore(string sql)
        {
            // The master connection stays local, so later calls on this object still go to
            // Equipment_Manage.mdb.
            string masterconn = @"provider=Microsoft.ACE.OLEDB.12.0;Data Source=D;data source=|DataDirectory|master.mdb";
            OleDbConnection conn = new OleDbConnection(masterconn);
            try
            {
          
            
                    conn.Open();
                
                // _cmd is still overwritten, so after this call the field holds a command bound to
                // the master connection.
                _cmd = new OleDbCommand(sql, conn);
                return _cmd.ExecuteNonQuery();
            }
            catch
            {
                return 0; 
            }
            finally
            {
               
                conn.Close();
            }
        }
        /// <summary>
        /// OleDb binds parameters by position to the ? markers in sql, so the order of
        /// commandParameters must match the markers; their names are not matched. With no extra
        /// arguments the params array is empty and the loop adds nothing. Passing an explicit null
        /// array makes the loop throw before the try, so that exception reaches the caller.
        /// </summary>
        public int ExecuteSQL(string sql, params OleDbParameter[] commandParameters)
        {
            _conn = new OleDbConnection(sqlconn);
            _cmd = new OleDbCommand(sql, _conn);
            for (int i = 0; i < commandParameters.Length; i++)
            {
                _cmd.Parameters.Add(commandParameters[i]);
            }
            try
            {
                _conn.Open();
                // Returns the affected rows. Any exception from Open or from execution gives 0.
                return _cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                if (_cmd != null)
                    _cmd.Dispose();
                _conn.Close();
            }

        }

        /// <summary>
        /// Returns up to max rows, starting at the zero-based record index start, in a table named
        /// data. For example, start 20 and max 10 give the 21st to 30th rows of the result. Fill
        /// opens the closed connection and closes it again itself, which is why Open is never
        /// called. Skipped rows are still read from the database before the adapter starts keeping
        /// rows.
        /// </summary>
        public DataTable GetDataTable_Page(string cmdText, int start, int max)
        {
            // using disposes the connection stored in _conn, so after return the field refers to a
            // disposed object. Every other method assigns a new connection before using it.
            using (_conn = new OleDbConnection(sqlconn))
            {
                OleDbDataAdapter da = new OleDbDataAdapter();
                OleDbCommand cmd = new OleDbCommand();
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
        /// Parses the first cell with int.Parse. No row gives null and returns 0. A database NULL
        /// becomes an empty string through ToString, so int.Parse throws and the result is -1. A
        /// non-integer such as 3.5, or any query error, also gives -1. A cell holding 42 returns
        /// 42.
        /// </summary>
        public int ExecuteScalar(String sql)
        {

            _conn = new OleDbConnection(sqlconn);
            _cmd = new OleDbCommand(sql, _conn);
            try
            {
                _conn.Open();
                Object o = _cmd.ExecuteScalar();
                if (o == null)
                {
                    return 0;
                }
                else
                {
                    return int.Parse(o.ToString());
                }
            }
            catch
            {

                return -1;
            }
            finally
            {
                if (_cmd != null)
                    _cmd.Dispose();
                _conn.Close();
            }
        }
        /// <summary>
        /// Inserts 15 Power rows for loginName, one for each menu_id below, all in one transaction.
        /// Returns 0 after the commit, or -3 when any insert fails, with the rollback undoing the
        /// earlier inserts. Open and BeginTransaction are outside the try, so their exceptions
        /// reach the caller.
        /// </summary>
        public int Powertransaction(String loginName)
        {
            using (_conn = new OleDbConnection(sqlconn))
            {
                _conn.Open();
                OleDbTransaction oleTran = _conn.BeginTransaction();
                _cmd = new OleDbCommand(string.Empty, _conn, oleTran);
                try
                {
                    // A null login is stored as an empty string. The single parameter stays on the
                    // command while CommandText changes, and OleDb binds it by position to the one
                    // ? in each insert, so its name is not matched against the SQL.
                    _cmd.Parameters.AddWithValue("@UserLoginName", loginName ?? string.Empty);
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,2)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,5)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,6)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,8)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,11)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,12)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,13)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,14)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,15)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,16)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,21)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,26)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,27)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,29)";
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "insert into Power(UserLoginName,menu_id) values(?,30)";
                    _cmd.ExecuteNonQuery();            
                    
                    oleTran.Commit();
                    return 0;
                }
                catch
                {
                    // The rollback itself may throw; either way the caller gets -3.
                    try
                    {
                        oleTran.Rollback();
                        return -3;
                    }
                    catch
                    {
                        return -3;
                    }
                }
                finally
                {
                    _conn.Close();
                }
            }
        }
        /// <summary>
        /// Empties Repare, Clear, Return and Equipment in one transaction. The return values run
        /// the other way from Powertransaction: -1 means all four deletes were committed, and 0
        /// means a delete failed and a rollback was attempted.
        /// </summary>
        public int InitTransaction()
        {
            using (_conn = new OleDbConnection(sqlconn))
            {
                _conn.Open();
                OleDbTransaction oleTran = _conn.BeginTransaction();
                _cmd = new OleDbCommand(string.Empty, _conn, oleTran);
                try
                {
                    // delete * from is the Access SQL form of deleting every row of a table.
                    _cmd.CommandText = "delete * from Repare";       //维修表
                    _cmd.ExecuteNonQuery();
                    // Square brackets mark Clear and Return as identifiers in Access SQL.
                    _cmd.CommandText = "delete * from [Clear]";     //报废单
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "delete * from [Return]";    //归还单                  
                    _cmd.ExecuteNonQuery();
                    _cmd.CommandText = "delete * from Equipment";   //工具表
                    _cmd.ExecuteNonQuery();
                    oleTran.Commit();
                    return -1;
                }
                catch
                {
                    try
                    {
                        oleTran.Rollback();
                        return 0;
                    }
                    catch
                    {
                        return 0;
                    }
                }
                finally
                {
                    _conn.Close();
                }
            }
        }

    }
}
