/*
 * Runs Program.Main with each argument set and checks what it prints, which message boxes appear
 * and what ends up in the PC database and on the device. The constructor points RAPI_DEVICE at a
 * device folder under the test directory, and DeviceFile builds paths in its application folder.
 * Start runs Main on the test thread while a second thread reads and closes each message box, so
 * the modal dialogs never wait for a person.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DataAccess;
using DataEntity;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The wait dialogs from the program's start, with the rapi.dll stand-in on a device folder.
    /// </summary>
    public class DialogTests : WorkingDirectory
    {
        readonly string device;
        /// <summary>
        /// Message box texts in the order they were closed, added under a lock by the answering
        /// thread.
        /// </summary>
        readonly List<string> messages = new List<string>();

        public DialogTests()
        {
            device = Path.Combine(Dir, "device");
            // An empty name gives the application folder itself, so the whole path is created.
            Directory.CreateDirectory(DeviceFile(""));
            Environment.SetEnvironmentVariable("RAPI_DEVICE", device);
        }

        string DeviceFile(string name)
        {
            return Path.Combine(device, "FlashDisk", "Application Data", "devicedemo", name);
        }

        /// <summary>
        /// Runs the start with these arguments and returns what it prints. Each message box is
        /// read (Mono keeps its text in msgbox_text) and answered with OK.
        /// </summary>
        string Start(params string[] args)
        {
            // done is read and written through Volatile so the polling thread sees it set in the
            // finally block.
            bool done = false;
            Thread answer = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    Thread.Sleep(100);
                    try
                    {
                        foreach (Form box in Application.OpenForms)
                        {
                            // Only a visible message box is taken; the wait dialog and any other
                            // form stay open.
                            if (box.GetType().Name != "MessageBoxForm" || !box.Visible)
                                continue;
                            lock (messages)
                                messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                            // Close runs on the form's own thread through Invoke, and the loop
                            // breaks because closing changes OpenForms.
                            box.Invoke(new MethodInvoker(box.Close));
                            break;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // The list of open forms changed while it was read.
                    }
                }
            });
            answer.Start();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Equipment_Manager.Program.Main(args);
            }
            finally
            {
                // In finally so the console comes back and the poller is stopped and joined even
                // if Main throws.
                Console.SetOut(console);
                Volatile.Write(ref done, true);
                answer.Join();
            }
            return output.ToString();
        }

        [Fact]
        public void PCTOPDA_SendsTheDatabaseToTheHandheld()
        {
            // This run creates Data\Equipment_Manage.db from the SQL script and produces the
            // first, failing message.
            Start("PCTOPDA");
            File.Copy(Path.Combine(Dir, "Data", "Equipment_Manage.db"), Path.Combine(Dir, "Equipment_Manage.db"));
            // A non-empty older file on the device must be replaced by the whole copy, as the byte
            // comparison checks.
            File.WriteAllText(DeviceFile("Equipment_Manage.db"), "an older copy, longer than nothing at all");

            Start("PCTOPDA");

            Assert.Equal(File.ReadAllBytes(Path.Combine(Dir, "Equipment_Manage.db")), File.ReadAllBytes(DeviceFile("Equipment_Manage.db")));
            Assert.Equal(new[] { "数据同步失败。", "数据同步成功。" }, messages);
        }

        [Fact]
        public void PDATOPC_ImportsThePendingBorrowsAndReturns()
        {
            SqliteHandlerPDATOPC copy = new SqliteHandlerPDATOPC();
            copy.ExecuteSql(Schema);
            copy.ExecuteSql("insert into TempBorrow(EqNo,booker,borrowDate,receive,returnDate,AgencyCode,DepartCode) values('E1','张三','2026-12-01 08:30:00','李四','2026-12-20','A1','D1')");
            copy.ExecuteSql("insert into TempReturn(EqNo,booker,Receive,ReturnDate) values('E2','王五','赵六','2026-12-02')");
            // After the move only the device holds the handheld database.
            File.Move(Path.Combine(Dir, "Equipment_Manage.db"), DeviceFile("Equipment_Manage.db"));

            // Each run imports the one pending borrow and return, so both tables end with two
            // rows.
            Assert.Contains("result=1", Start("PDATOPC", "clerk"));
            Assert.Contains("result=1", Start("PDATOPC", "clerk"));

            SqliteHandler pc = new SqliteHandler();
            DataTable borrow = pc.GetData("select EqNo,Count,Booker,BorrowDate,Receive,ReturnDate,BorrowerAgency,BorrowerDepartment from Borrow");
            // The row has Count 1, and AgencyCode and DepartCode land in BorrowerAgency and
            // BorrowerDepartment; BorrowDate returns as a DateTime.
            Assert.Equal(new object[] { "E1", 1L, "张三", new DateTime(2026, 12, 1, 8, 30, 0), "李四", "2026-12-20", "A1", "D1" }, borrow.Rows[0].ItemArray);
            Assert.Equal(2, borrow.Rows.Count);
            DataTable ret = pc.GetData("select eqNo,booker,count,receive,date from eqReturn");
            // booker is the user argument, not the name on the device row.
            Assert.Equal(new object[] { "E2", "clerk", 1L, "赵六", "2026-12-02" }, ret.Rows[0].ItemArray);
            Assert.Equal(2, ret.Rows.Count);
            Assert.False(File.Exists(Path.Combine(Dir, "Equipment_Manage.db")));
        }

        [Fact]
        public void Inventory_WritesTheHandheldCountsIntoTheRecord()
        {
            // R2 shares item E1 with R1, so the check below shows only the named record changes.
            new SqliteHandler().ExecuteNonQuery("insert into InventoryDetail(recNumber,eqNo,Count) values('R1','E1',0),('R1','E2',0),('R2','E1',0)");
            new SqliteHandlerToPDA().ExecInsertSQLite("insert into Inventory(eqNo,Count) values(@eqNo,@Count)",
                new List<InventoryInfo> { new InventoryInfo { eqNo = "E1", Count = 4 }, new InventoryInfo { eqNo = "E2", Count = 7 } });
            File.Move(Path.Combine(Dir, "Inventory.db"), DeviceFile("Inventory.db"));

            string output = Start("Inventory", "R1");

            // result=1, then each R1 detail row tab-separated: a leading number, recNumber, eqNo
            // and the taken-in count.
            Assert.Equal(new[] { "result=1", "1\tR1\tE1\t4", "2\tR1\tE2\t7" }, output.Trim().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            Assert.Equal(0, new SqliteHandler().ExecuteScalar("select Count from InventoryDetail where recNumber='R2'"));
            // A second run prints the same, so taking in the same counts twice changes nothing.
            Assert.Equal(output, Start("Inventory", "R1"));

            // A device file without counts fails the take-in, and the dialog still closes.
            new SqliteHandlerPDATOPC().ExecuteSql("create table Inventory(eqNo text); insert into Inventory values('E1')");
            // That file's Inventory table has no Count column.
            File.Copy(Path.Combine(Dir, "Equipment_Manage.db"), DeviceFile("Inventory.db"), true);
            Assert.StartsWith("result=0", Start("Inventory", "R1"));
        }

        [Fact]
        public void NoDevice_EachDialogSaysSoAndCloses()
        {
            Environment.SetEnvironmentVariable("RAPI_DEVICE", null);
            // A local Inventory.db left from an earlier take-in is not taken in again.
            new SqliteHandler().ExecuteNonQuery("insert into InventoryDetail(recNumber,eqNo,Count) values('R1','E1',0)");
            new SqliteHandlerToPDA().ExecInsertSQLite("insert into Inventory(eqNo,Count) values(@eqNo,@Count)", new List<InventoryInfo> { new InventoryInfo { eqNo = "E1", Count = 4 } });

            Start("PCTOPDA");
            Assert.Equal(new[] { "请确认设备是否连接。" }, messages);
            Assert.Contains("result=0", Start("PDATOPC", "clerk"));
            Assert.Contains("result=0", Start("Inventory", "R1"));
            Assert.Equal(0, new SqliteHandler().ExecuteScalar("select count(*) from Borrow"));
            // The leftover Inventory.db did not set R1's count to 4, and no borrow was imported.
            Assert.Equal(0, new SqliteHandler().ExecuteScalar("select Count from InventoryDetail where recNumber='R1'"));
        }
    }
}
