// Stand-in for the ACE OLE DB provider (Microsoft Access), which is not there off Windows: Mono's
// System.Data.OleDb throws NotImplementedException on Open. Compiled as source into DataAccess,
// where these types take the place of System.Data's (warning CS0436). Only the members that
// SqlHandler calls. It hands the work on to SQLite: a .mdb file is a SQLite database file here.
// As the provider does for SqlHandler's SQL, it takes the last Data Source of the connection
// string and expands |DataDirectory|, binds ? markers by position whatever the parameters'
// names, and runs Access's "delete * from X".
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SQLiteConnection Inner;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            string dataSource = (string)builder["Data Source"];
            if (dataSource.StartsWith("|DataDirectory|", StringComparison.OrdinalIgnoreCase))
            {
                string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                dataSource = Path.Combine(dataDirectory, dataSource.Substring("|DataDirectory|".Length));
            }
            // A Windows path, and the provider opens only a database that exists.
            dataSource = dataSource.Replace('\\', Path.DirectorySeparatorChar);
            Inner = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = dataSource, FailIfMissing = true }.ToString());
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(Inner.BeginTransaction());
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public sealed class OleDbTransaction
    {
        internal readonly SQLiteTransaction Inner;

        internal OleDbTransaction(SQLiteTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            Inner.Rollback();
        }
    }

    /// <summary>
    /// The name is not kept: parameters fill the ? markers by position.
    /// </summary>
    public sealed class OleDbParameter
    {
        public OleDbParameter(string name, object value)
        {
            Value = value;
        }

        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            OleDbParameter parameter = new OleDbParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        private readonly OleDbTransaction transaction;

        public OleDbCommand()
        {
            Parameters = new OleDbParameterCollection();
        }

        public OleDbCommand(string commandText, OleDbConnection connection) : this(commandText, connection, null)
        {
        }

        public OleDbCommand(string commandText, OleDbConnection connection, OleDbTransaction transaction) : this()
        {
            CommandText = commandText;
            Connection = connection;
            this.transaction = transaction;
        }

        public string CommandText { get; set; }

        public OleDbConnection Connection { get; set; }

        public OleDbParameterCollection Parameters { get; private set; }

        /// <summary>
        /// The same statement for SQLite, its parameters nameless so that they fill the ? markers
        /// in order.
        /// </summary>
        internal SQLiteCommand ToSQLite()
        {
            string sql = Regex.Replace(CommandText, @"^\s*delete\s+\*\s+from\b", "delete from", RegexOptions.IgnoreCase);
            SQLiteCommand cmd = new SQLiteCommand(sql, Connection.Inner, transaction == null ? null : transaction.Inner);
            foreach (OleDbParameter parameter in Parameters)
            {
                cmd.Parameters.Add(new SQLiteParameter { Value = parameter.Value });
            }
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            using (SQLiteCommand cmd = ToSQLite())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (SQLiteCommand cmd = ToSQLite())
            {
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class OleDbDataAdapter
    {
        public OleDbDataAdapter()
        {
        }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public OleDbCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet)
        {
            return new SQLiteDataAdapter(SelectCommand.ToSQLite()).Fill(dataSet);
        }

        public int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable)
        {
            return new SQLiteDataAdapter(SelectCommand.ToSQLite()).Fill(dataSet, startRecord, maxRecords, srcTable);
        }
    }
}
