using System.Data;
using System.Data.SQLite;
using DataAccess;

namespace DataBusiness
{
    /// <summary>
    /// Takes a stock-take counted on the handheld into the inventory record on the PC.
    /// </summary>
    public static class InventoryMgr
    {
        /// <summary>
        /// The counted items of the handheld's Inventory.db copy in the working directory. Returns
        /// null on error.
        /// </summary>
        public static DataTable GetSqlite()
        {
            return new SqliteHandlerToPDA().ExecDataSet("select * from Inventory");
        }

        /// <summary>
        /// Sets the counted Count on the detail row of that inventory record and item. Returns the
        /// number of rows changed, 0 on error.
        /// </summary>
        public static int UpdateOneInventoryDetail(string recNumber, string eqNo, string count)
        {
            return new SqliteHandler().ExecuteSQL("update InventoryDetail set Count=@Count where recNumber=@recNumber and eqNo=@eqNo",
                new SQLiteParameter("@Count", count), new SQLiteParameter("@recNumber", recNumber), new SQLiteParameter("@eqNo", eqNo));
        }

        /// <summary>
        /// The detail rows of the inventory record. Returns null on error.
        /// </summary>
        public static DataTable GetDetailByRecNumber(string recNumber)
        {
            using (SQLiteConnection conn = new SQLiteConnection(new SqliteHandler().connStr))
            {
                try
                {
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter("select * from InventoryDetail where recNumber=@recNumber", conn);
                    adapter.SelectCommand.Parameters.AddWithValue("@recNumber", recNumber);
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }
    }
}
