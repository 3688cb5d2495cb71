using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace Equipment_Manager
{
    static class Program
    {
        /// <summary>
        /// Shows the wait dialog that the arguments name: PCTOPDA, PDATOPC user, or Inventory
        /// recNumber. Once it closes, prints its result, and for Inventory the rows of dt. The PC
        /// database is created from Equipment_Manage.sql when it is missing.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            if (!File.Exists(Environment.CurrentDirectory + @"\Data\Equipment_Manage.db"))
            {
                Directory.CreateDirectory(Environment.CurrentDirectory + @"\Data");
                new DataAccess.SqliteHandler().ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Equipment_Manage.sql")));
            }
            if (args[0] == "Inventory")
            {
                frmWaitInventory frm = new frmWaitInventory();
                frm.recNumber = args[1];
                Application.Run(frm);
                Console.WriteLine("result=" + frm.result);
                if (frm.dt != null)
                {
                    foreach (DataRow row in frm.dt.Rows)
                    {
                        Console.WriteLine(string.Join("\t", row.ItemArray));
                    }
                }
            }
            else
            {
                frmWait frm = new frmWait();
                frm.Func = args[0];
                frm.User = args.Length > 1 ? args[1] : null;
                Application.Run(frm);
                Console.WriteLine("result=" + frm.result);
            }
        }
    }
}
