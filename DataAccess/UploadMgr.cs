using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using DataAccess;
using DataEntity;

namespace DataBusiness
{
    /// <summary>
    /// Takes the borrow and return records made on the handheld into the PC database.
    /// </summary>
    public static class UploadMgr
    {
        /// <summary>
        /// The pending borrow rows of the handheld's copy, Equipment_Manage.db in the working
        /// directory. Returns null on error.
        /// </summary>
        public static DataTable GetTempBorrow()
        {
            return new SqliteHandlerPDATOPC().ExecDataSet("select * from TempBorrow");
        }

        /// <summary>
        /// The pending return rows of the handheld's copy. Returns null on error.
        /// </summary>
        public static DataTable GetTempReturn()
        {
            return new SqliteHandlerPDATOPC().ExecDataSet("select * from TempReturn");
        }

        /// <summary>
        /// Writes each record as a row of Borrow or eqReturn in the PC database.
        /// </summary>
        public static void PDASQLiteToPCSQLite(List<Borrow> bor, List<eqReturn> ret)
        {
            SqliteHandler handler = new SqliteHandler();
            foreach (Borrow b in bor)
            {
                handler.ExecuteSQL("insert into Borrow(EqNo,Count,Booker,BorrowDate,Receive,ReturnDate,BorrowerAgency,BorrowerDepartment) values(@EqNo,@Count,@Booker,@BorrowDate,@Receive,@ReturnDate,@BorrowerAgency,@BorrowerDepartment)",
                    new SQLiteParameter("@EqNo", b.EqNo), new SQLiteParameter("@Count", b.Count), new SQLiteParameter("@Booker", b.Booker),
                    new SQLiteParameter("@BorrowDate", b.BorrowDate), new SQLiteParameter("@Receive", b.Receive), new SQLiteParameter("@ReturnDate", b.ReturnDate),
                    new SQLiteParameter("@BorrowerAgency", b.BorrowerAgency), new SQLiteParameter("@BorrowerDepartment", b.BorrowerDepartment));
            }
            foreach (eqReturn r in ret)
            {
                handler.ExecuteSQL("insert into eqReturn(eqNo,booker,count,receive,date) values(@eqNo,@booker,@count,@receive,@date)",
                    new SQLiteParameter("@eqNo", r.eqNo), new SQLiteParameter("@booker", r.booker), new SQLiteParameter("@count", r.count),
                    new SQLiteParameter("@receive", r.receive), new SQLiteParameter("@date", r.date));
            }
        }
    }
}
