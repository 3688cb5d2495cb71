/*
 * Runs SqlHandler on data\Equipment_Manage.mdb in the test directory, a SQLite file reached
 * through the OleDb types that DataAccess compiles in. Each test starts from a new empty file with
 * Schema applied, then checks counts, positional ? binding, paging, error codes, the two
 * transactions and ExecuteRestore.
 */
extern alias DA;
using System;
using System.Data;
using System.IO;
using System.Linq;
using DA::System.Data.OleDb;
using DataAccess;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SqlHandler on data\Equipment_Manage.mdb through the stand-in of the Access provider.
    /// </summary>
    public class AccessTests : WorkingDirectory
    {
        readonly SqlHandler db = new SqlHandler();

        public AccessTests()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "data"));
            // An empty file is enough: the connection refuses a missing database, and SQLite opens
            // a zero-length file as a new one.
            File.Create(Path.Combine(Dir, "data", "Equipment_Manage.mdb")).Dispose();
            db.ExecuteNonQuery(Schema);
        }

        [Fact]
        public void QueriesAndChangesTheAccessDatabase()
        {
            Assert.Equal(3, db.ExecuteNonQuery("insert into Equipment(eqNo,eqName) values('E1','a'),('E2','b'),('E3','c')"));
            // The parameters fill the ? markers in order, whatever their names.
            Assert.Equal(1, db.ExecuteSQL("update Equipment set eqName=? where eqNo=?", new OleDbParameter("@eqNo", "钳子"), new OleDbParameter("@eqName", "E2")));
            Assert.Equal(3, db.ExecuteScalar("select count(*) from Equipment"));
            Assert.Equal("钳子", db.GetData("select eqName from Equipment where eqNo='E2'").Rows[0][0]);
            // With arguments 1 and 1 the page holds only the second of the three ordered rows, E2.
            DataTable page = db.GetDataTable_Page("select eqNo from Equipment order by eqNo", 1, 1);
            Assert.Equal("E2", page.Rows.Cast<DataRow>().Single()[0]);
        }

        [Fact]
        public void ErrorsComeBackAsCodes()
        {
            Assert.Equal(0, db.ExecuteNonQuery("insert into Nothing values(1)"));
            Assert.Equal(0, db.ExecuteSQL("insert into Nothing values(?)", new OleDbParameter("@a", 1)));
            // ExecuteScalar gives -1 on error but 0 when the query returns no row, while
            // ExecuteNonQuery and ExecuteSQL give 0 on error.
            Assert.Equal(-1, db.ExecuteScalar("select eqName from Nothing"));
            Assert.Equal(0, db.ExecuteScalar("select eqNo from Equipment"));
            Assert.Null(db.GetData("select * from Nothing"));
            Assert.Null(db.GetDataTable_Page("select * from Nothing", 0, 10));
            // The provider opens only a database that is there.
            File.Delete(Path.Combine(Dir, "data", "Equipment_Manage.mdb"));
            Assert.Null(db.GetData("select 1"));
        }

        [Fact]
        public void InitTransaction_EmptiesTheTablesOrNoneOfThem()
        {
            const string fill = "insert into Repare(eqNo) values('E1'); insert into Clear(eqNo) values('E1'); insert into Return(eqNo) values('E1'); insert into Equipment(eqNo) values('E1')";
            db.ExecuteNonQuery(fill);
            // -1 means every table was emptied; the second call below returns 0 on failure.
            Assert.Equal(-1, db.InitTransaction());
            foreach (string table in new[] { "Repare", "[Clear]", "[Return]", "Equipment" })
                Assert.Equal(0, db.ExecuteScalar("select count(*) from " + table));

            // Equipment is dropped, so one delete fails and Repare keeps its row: no table is
            // emptied.
            db.ExecuteNonQuery(fill + "; drop table Equipment");
            Assert.Equal(0, db.InitTransaction());
            Assert.Equal(1, db.ExecuteScalar("select count(*) from Repare"));
        }

        [Fact]
        public void Powertransaction_GrantsEachDefaultMenuOnce()
        {
            Assert.Equal(0, db.Powertransaction("clerk"));
            // menu_id comes back as a long, hence the double cast.
            int[] menus = db.GetData("select menu_id from Power where UserLoginName='clerk' order by menu_id").Rows.Cast<DataRow>().Select(r => (int)(long)r[0]).ToArray();
            Assert.Equal(new[] { 2, 5, 6, 8, 11, 12, 13, 14, 15, 16, 21, 26, 27, 29, 30 }, menus);
        }

        [Fact]
        public void ExecuteRestore_RunsOnMasterAndLeavesTheHandlerOnTheDatabase()
        {
            // The connection expands |DataDirectory| from this AppDomain value, so master.mdb is
            // made in the same data folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Dir, "data"));
            File.Create(Path.Combine(Dir, "data", "master.mdb")).Dispose();
            Assert.Equal(0, db.ExecuteRestore("create table restored(x)"));
            Assert.Equal(1, db.ExecuteRestore("insert into restored values(1)"));

            // The table exists only in master.mdb, so the query fails and returns null, while the
            // handler still reaches Equipment_Manage.mdb.
            Assert.Null(db.GetData("select * from restored"));
            Assert.Equal(0, db.ExecuteScalar("select count(*) from Equipment"));
        }
    }
}
