/*
 * Checks the three SQLite handlers on files in the test's working directory: SqliteHandlerToPDA
 * rebuilding Inventory.db for the handheld, SqliteHandler on the PC database and
 * SqliteHandlerPDATOPC on the handheld copy Equipment_Manage.db. Each test covers normal results
 * and the codes returned instead of exceptions, which vary by handler and method between -1, 0 and
 * null.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DataAccess;
using DataEntity;
using Xunit;

namespace Tests
{
    public class SqliteTests : WorkingDirectory
    {
        const string InsertInventory = "insert into Inventory(eqNo,eqName,Depart,status,Count) values(@eqNo,@eqName,@Depart,@status,@Count)";

        [Fact]
        public void ToPDA_RecreatesInventoryFileWithEveryItem()
        {
            SqliteHandlerToPDA pda = new SqliteHandlerToPDA();
            List<InventoryInfo> items = new List<InventoryInfo>
            {
                new InventoryInfo { eqNo = "E1", eqName = "扳手", Department = "D1", status = "在库", Count = 3 },
                new InventoryInfo { eqNo = "E2", eqName = "钳子", Department = "D2", status = "借出", Count = 5 },
            };
            // ExecInsertSQLite returns 1 on success, not the two rows inserted.
            Assert.Equal(1, pda.ExecInsertSQLite(InsertInventory, items));
            // A second export starts from an empty file, also under the other name.
            Assert.Equal(1, pda.ExecInsertSQLite(InsertInventory, items));
            // SqliteHandler's ExecInsertSQLite writes the same Inventory.db, and after three
            // exports it still holds just the two items.
            Assert.Equal(1, new SqliteHandler().ExecInsertSQLite(InsertInventory, items));

            Assert.True(File.Exists(Path.Combine(Dir, "Inventory.db")));
            DataTable dt = pda.ExecDataSet("select eqNo,eqName,Depart,status,Count from Inventory order by eqNo");
            Assert.Equal(2, dt.Rows.Count);
            // SQLite integers come back as long, hence 3L.
            Assert.Equal(new object[] { "E1", "扳手", "D1", "在库", 3L }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "E2", "钳子", "D2", "借出", 5L }, dt.Rows[1].ItemArray);
            // ExecuteSql returns rows changed, and ExecuteScalar then gives the remaining count.
            Assert.Equal(1, pda.ExecuteSql("delete from Inventory where eqNo='E1'"));
            Assert.Equal(1, pda.ExecuteScalar("select count(*) from Inventory"));
        }

        [Fact]
        public void ToPDA_FailedInsertKeepsNoRowAndErrorsComeBackAsCodes()
        {
            SqliteHandlerToPDA pda = new SqliteHandlerToPDA();
            List<InventoryInfo> items = new List<InventoryInfo> { new InventoryInfo { eqNo = "E1" }, new InventoryInfo { eqNo = "E2" } };
            // The second statement fails, so -1 comes back and neither item is kept: all inserts
            // stand or fall together.
            Assert.Equal(-1, pda.ExecInsertSQLite("insert into Inventory(eqNo) values(@eqNo); insert into Nothing values(1)", items));
            Assert.Equal(0, pda.ExecuteScalar("select count(*) from Inventory"));
            Assert.Equal(-1, pda.ExecuteSql("delete from Nothing"));
            Assert.Equal(-1, pda.ExecuteScalar("select eqNo from Nothing"));
            Assert.Null(pda.ExecDataSet("select * from Nothing"));
        }

        [Fact]
        public void Sqlite_QueriesAndChangesThePCDatabase()
        {
            SqliteHandler db = new SqliteHandler();
            Assert.Equal(3, db.ExecuteNonQuery("insert into Equipment(eqNo,eqName) values('E1','a'),('E2','b'),('E3','c')"));
            // Unlike SqlHandler's ? markers, these bind by name: the parameters are given in
            // reverse order and still match.
            Assert.Equal(1, db.ExecuteSQL("update Equipment set eqName=@name where eqNo=@no", new SQLiteParameter("@no", "E2"), new SQLiteParameter("@name", "钳子")));
            Assert.Equal(3, db.ExecuteScalar("select count(*) from Equipment"));
            Assert.Equal("钳子", db.ExecDataSet("select eqName from Equipment where eqNo='E2'").Rows[0][0]);
            Assert.Equal(3, db.GetData("select * from Equipment").Rows.Count);
            // Start record 1, one record: the second of the three ordered rows.
            DataTable page = db.GetDataTable_Page("select eqNo from Equipment order by eqNo", 1, 1);
            Assert.Equal("E2", page.Rows.Cast<DataRow>().Single()[0]);
        }

        [Fact]
        public void Sqlite_ErrorsComeBackAsCodes()
        {
            SqliteHandler db = new SqliteHandler();
            // Here ExecuteNonQuery gives -1 on error, where SqlHandler gives 0.
            Assert.Equal(-1, db.ExecuteNonQuery("insert into Nothing values(1)"));
            Assert.Equal(-1, db.ExecuteScalar("select eqNo from Nothing"));
            // An empty-string result gives 0, not the error code -1.
            Assert.Equal(0, db.ExecuteScalar("select ''"));
            Assert.Null(db.ExecDataSet("select * from Nothing"));
            // A statement that returns no result set makes GetData return null.
            Assert.Null(db.GetData("delete from Equipment"));
            Assert.Null(db.GetDataTable_Page("select * from Nothing", 0, 10));
            // ExecuteSQL, by contrast, gives 0 on error.
            Assert.Equal(0, db.ExecuteSQL("insert into Nothing values(@a)", new SQLiteParameter("@a", 1)));
        }

        [Fact]
        public void InitTransaction_EmptiesTheTablesOrNoneOfThem()
        {
            SqliteHandler db = new SqliteHandler();
            // One row in each of six tables; InitTransaction empties every one and returns -1.
            db.ExecuteNonQuery("insert into Repare(eqNo) values('E1'); insert into Clear(eqNo) values('E1'); insert into Return(eqNo) values('E1');"
                + "insert into Equipment(eqNo) values('E1'); insert into Borrow(EqNo) values('E1'); insert into eqReturn(eqNo) values('E1')");
            Assert.Equal(-1, db.InitTransaction());
            foreach (string table in new[] { "Repare", "Clear", "Return", "Equipment", "Borrow", "eqReturn" })
                Assert.Equal(0, db.ExecuteScalar("select count(*) from " + table));

            // With eqReturn dropped the transaction fails with 0, and Repare and Equipment keep
            // their rows.
            db.ExecuteNonQuery("insert into Repare(eqNo) values('E1'); insert into Equipment(eqNo) values('E1'); drop table eqReturn");
            Assert.Equal(0, db.InitTransaction());
            Assert.Equal(1, db.ExecuteScalar("select count(*) from Repare"));
            Assert.Equal(1, db.ExecuteScalar("select count(*) from Equipment"));
        }

        [Fact]
        public void Powertransaction_GrantsEachDefaultMenuOnceOrNone()
        {
            SqliteHandler db = new SqliteHandler();
            Assert.Equal(0, db.Powertransaction("clerk"));
            // menu_id is read as a long, hence the double cast; each of the fifteen menus appears
            // once.
            int[] menus = db.GetData("select menu_id from Power where UserLoginName='clerk' order by menu_id").Rows.Cast<DataRow>().Select(r => (int)(long)r[0]).ToArray();
            Assert.Equal(new[] { 2, 5, 6, 8, 11, 12, 13, 14, 15, 16, 21, 26, 27, 29, 30 }, menus);

            // The last grant fails, so the fourteen before it are rolled back.
            db.ExecuteNonQuery("drop table Power; create table Power(UserLoginName text,menu_id integer check(menu_id<30))");
            // A failed grant makes Powertransaction return -3, and Power is left empty.
            Assert.Equal(-3, db.Powertransaction("clerk"));
            Assert.Equal(0, db.ExecuteScalar("select count(*) from Power"));
        }

        [Fact]
        public void PDATOPC_ReadsTheHandheldCopyInTheWorkingDirectory()
        {
            SqliteHandlerPDATOPC copy = new SqliteHandlerPDATOPC();
            // Running the schema creates Equipment_Manage.db in the working directory; any
            // non-negative result counts as success.
            Assert.True(copy.ExecuteSql(Schema) >= 0);
            Assert.True(File.Exists(Path.Combine(Dir, "Equipment_Manage.db")));
            Assert.Equal(2, copy.ExecuteSql("insert into TempBorrow(EqNo,booker) values('E1','a'),('E2','b')"));
            Assert.Equal(2, copy.ExecuteScalar("select count(*) from TempBorrow"));
            Assert.Equal("b", copy.ExecDataSet("select booker from TempBorrow where EqNo='E2'").Rows[0][0]);
            // The PC database's TempBorrow stays empty, so the copy is a separate file.
            Assert.Equal(0, new SqliteHandler().ExecuteScalar("select count(*) from TempBorrow"));
            // Errors: ExecuteSql gives -1 and ExecDataSet null.
            Assert.Equal(-1, copy.ExecuteSql("delete from Nothing"));
            Assert.Null(copy.ExecDataSet("select * from Nothing"));
        }
    }
}
