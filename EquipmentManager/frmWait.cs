/*
 * Copies the Equipment_Manage.db database between the PC and a connected Windows CE device over
 * RAPI while a small borderless wait form is on screen. When the form is shown, Func picks a
 * worker thread. One worker pushes the local file to the device. The other pulls the device copy,
 * reads the temporary borrow and return rows and hands them to DataBusiness.UploadMgr. The worker
 * sets tag to 0 when it ends or fails, and timer1, polling every 1000 ms, closes the form once it
 * sees that.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using OpenNETCF.Desktop.Communication;
using System.Threading;
using System.Runtime.InteropServices;

namespace Equipment_Manager
{
    public partial class frmWait : DevComponents.DotNetBar.Office2007Form
    {
        public string User { get; set; }

        public bool IsUpdate = false;   //是否更新数据表标记
        public string Number = null;    //单号
        RAPI rapi = new RAPI();         //同步类
        /// <summary>
        /// Shared between the worker thread and the timer: it stays 1 while the worker runs, and
        /// the worker sets it to 0 when it finishes so that timer1_Tick closes the form.
        /// </summary>
        private int tag = 1;
        /// <summary>
        /// Outcome of a PDATOPC run. It holds CopyFileToPC's code ("1" copied, "-1" remote file
        /// could not be opened, "0" no session or copy error), or "0" if the import afterwards
        /// threw.
        /// </summary>
        public string result = "";

        [DllImport("rapi.dll")]
        private static extern uint CeRapiUninit();

        [DllImport("rapi.dll")]
        private static extern uint CeRapiInitEx(ref RAPIINIT pRapiInit);

        /// <summary>
        /// Matches the RAPIINIT block that CeRapiInitEx fills in: cbsize must hold the struct size
        /// in bytes, heRapiInit receives an event handle that is signalled when the connection
        /// attempt ends, and hrRapiInit receives its result code.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct RAPIINIT
        {
            [FieldOffset(0)]
            public Int32 cbsize;
            [FieldOffset(4)]
            public IntPtr heRapiInit;
            [FieldOffset(8)]
            public IntPtr hrRapiInit;
        }

        /// <summary>
        /// CeFindFirstFile fills this in for a device file. The name is marshalled inline as 260
        /// UTF-16 characters, so the field order and sizes must stay as they are.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CE_FIND_DATA
        {
            public int dwFileAttributes;
            public System.Runtime.InteropServices.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.FILETIME ftLastWriteTime;
            public int nFileSizeHigh;
            public int nFileSizeLow;
            public int dwOID;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
        }

        public DataTable dt = null;

        #region 文件操作
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        internal static extern int CeDeleteFile(string FileName);

        const uint GENERIC_WRITE = 0x40000000;
        const short CREATE_NEW = 1;
        const short FILE_ATTRIBUTE_NORMAL = 0x80;
        /// <summary>
        /// Compared both with handles cast to int and with CeFindFirstFile's int result; -1 means a
        /// failed open or no matching file.
        /// </summary>
        const short INVALID_HANDLE_VALUE = -1;

        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        internal static extern int CeCloseHandle(IntPtr hObject);

        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        internal static extern int CeWriteFile(System.IntPtr hFile, byte[] lpBuffer, int nNumberOfbytesToWrite, ref int lpNumberOfbytesWritten, int lpOverlapped);

        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CeCreateFile(string lpFileName, uint dwDesiredAccess, int dwShareMode, int lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);
        #endregion

        [DllImport("rapi.dll")]
        internal static extern int CeRapiInit();

        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int CeFindFirstFile(string lpFileName, byte[] lpFindFileData);

        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        public static extern int CeFindFirstFile(string lpFileName, ref CE_FIND_DATA lpFindFileData);
        
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        internal static extern int CeReadFile(int hFile, byte[] lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, int lpOverlapped);

        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        internal static extern int CeGetFileSize(int hFile, int lpOverlapped);

        const uint GENERIC_READ = 0x80000000;
        const short OPEN_EXISTING = 3;

        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        internal static extern int CeRapiGetError();

        /// <summary>
        /// CopyFileToPDA's working state, kept in fields between calls: the device handle, a
        /// 4096-byte copy buffer, byte counters and the local stream, which the next call closes
        /// before it opens the file again.
        /// </summary>
        IntPtr remoteFile = IntPtr.Zero;
        byte[] buffer = new byte[4096];
        int bytesread = 0;
        int byteswritten = 0;
        int filepos = 0;
        FileStream localFile;
        
        public frmWait()
        {
            InitializeComponent();
        }

        private string _recNumber; //盘点单号字段

        public string recNumber
        {
            get { return _recNumber; }
            set { _recNumber = value; }
        }

        private string _func; //功能字段

        public string Func
        {
            get { return _func; }
            set { _func = value; }
        }

        private void frmWait_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs on the UI thread once a second after frmWait_Shown starts it, and does nothing
        /// until the worker clears tag.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (tag == 0)
            {
                this.Close();
            }
        }

        #region 同步方法
        /// <summary>
        /// Worker for the PC-to-device push. The first CeRapiInit only checks that a device
        /// answers. A nonzero result shows a prompt and ends the wait at once.
        /// </summary>
        private void PCTOPDA()
        {
            if (CeRapiInit() != 0)
            {
                System.Windows.Forms.MessageBox.Show("请确认设备是否连接。");
                tag = 0;
            }
            else
            {
                string LocalFile = System.Environment.CurrentDirectory + "\\Equipment_Manage.db";

                string RemoteFile = "\\FlashDisk\\Application Data\\devicedemo\\Equipment_Manage.db";

                // CopyFileToPDA opens its own RAPI session, so this one ends here.
                CeRapiUninit();
                // The message follows CopyFileToPDA's bool. In both cases tag is cleared
                // afterwards so the form closes.
                if (CopyFileToPDA(LocalFile, RemoteFile))
                    untCommon.InfoMsg("数据同步成功。");
                else
                    untCommon.InfoMsg("数据同步失败。");

                tag = 0;
            }
        }

        /// <summary>
        /// Worker for the device-to-PC pull. A failed copy ends the run early with result left at
        /// "-1" or "0". Any exception during the import sets result to "0", and every path clears
        /// tag.
        /// </summary>
        private void PDATOPC()
        {
            try
            {
                rapi.Dispose();
                //同步读取数据库信息
                string RemoteFile = "\\FlashDisk\\Application Data\\devicedemo\\Equipment_Manage.db";
                string LocalFile = System.Environment.CurrentDirectory + "\\Equipment_Manage.db";
                // FileMode.Create in CopyFileToPC overwrites any Equipment_Manage.db already in
                // the current directory with the device copy.
                result = CopyFileToPC(RemoteFile, LocalFile);
                // Without a fresh copy there is nothing to import, and the local file stays.
                if (result != "1")
                {
                    tag = 0;
                    return;
                }

                //获得PDA电脑中临时缓存的借用/归还信息
                DataTable dtBorrow = DataBusiness.UploadMgr.GetTempBorrow();
                DataTable dtReturn = DataBusiness.UploadMgr.GetTempReturn();
                //清除读取数据库文件
                System.IO.File.Delete(LocalFile);
                //更新PC端sqlite
                List<DataEntity.Borrow> bor = new List<DataEntity.Borrow>();
                // By this point the local copy has already been deleted, right after both tables
                // were read and before any row is converted.
                List<DataEntity.eqReturn> ret = new List<DataEntity.eqReturn>();

                //向bor和ret赋值
                if (dtBorrow != null)
                {
                    // Each temporary borrow row becomes one Borrow with Count fixed at 1. If
                    // borrowDate does not parse as a DateTime, the exception goes to the catch
                    // below and result becomes "0".
                    for (int i = 0; i < dtBorrow.Rows.Count; i++)
                    {
                        DataEntity.Borrow bb = new DataEntity.Borrow();
                        bb.EqNo = dtBorrow.Rows[i]["EqNo"].ToString();
                        bb.Count = 1;
                        bb.Booker = dtBorrow.Rows[i]["booker"].ToString();
                        bb.BorrowDate = DateTime.Parse(dtBorrow.Rows[i]["borrowDate"].ToString());

                        bb.Receive = dtBorrow.Rows[i]["receive"].ToString();
                        bb.ReturnDate = dtBorrow.Rows[i]["returnDate"].ToString();
                        bb.BorrowerAgency = dtBorrow.Rows[i]["AgencyCode"].ToString();
                        bb.BorrowerDepartment = dtBorrow.Rows[i]["DepartCode"].ToString();
                        bor.Add(bb);
                    }
                }

                if (dtReturn != null)
                {
                    for (int i = 0; i < dtReturn.Rows.Count; i++)
                    {
                        DataEntity.eqReturn rr = new DataEntity.eqReturn();
                        rr.eqNo = dtReturn.Rows[i]["EqNo"].ToString();
                        rr.booker = dtReturn.Rows[i]["booker"].ToString();

                        rr.count = 1;
                        rr.receive = dtReturn.Rows[i]["Receive"].ToString();
                        rr.date = dtReturn.Rows[i]["ReturnDate"].ToString();
                        // This overwrites the booker read from the row above, so every return is
                        // recorded under the form's User value.
                        rr.booker = User;
                        ret.Add(rr);
                    }
                }

                if (bor != null || ret != null)
                {
                    DataBusiness.UploadMgr.PDASQLiteToPCSQLite(bor, ret);
                }
                tag = 0;
            }
            catch (Exception )
            {
                // Any exception during the import ends up here. It marks the run as failed and
                // still releases the wait form.
                result = "0";
                tag = 0;
            }
        }

        /// <summary>
        /// Starts an asynchronous RAPI connection and waits up to nTimeout milliseconds for
        /// heRapiInit to be signalled. On timeout it ends the pending session and returns false,
        /// and an exception during the wait also gives false.
        /// </summary>
        private bool InitDevice(int nTimeout)
        {
            RAPIINIT rapiinit = new RAPIINIT();
            rapiinit.cbsize = Marshal.SizeOf(rapiinit);
            CeRapiInitEx(ref rapiinit);

            ManualResetEvent evt = new ManualResetEvent(false);
            evt.Handle = rapiinit.heRapiInit;

            try
            {
                if (!evt.WaitOne(nTimeout, true))
                {
                    CeRapiUninit();

                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Closing the wrapper also closes the event handle taken from rapiinit.
                evt.Close();
            }
        }
        
        /// <summary>
        /// Copies a device file to a local path inside its own RAPI session. It returns "1" on
        /// success, "-1" if the remote file cannot be opened and "0" if the session cannot start or
        /// the copy throws.
        /// </summary>
        public string CopyFileToPC(string RemoteFileName, string LocalFileName)
        {
            if (CeRapiInit() == 0)
            {
                IntPtr remoteFileHandle = IntPtr.Zero;
                
                remoteFileHandle = CeCreateFile(RemoteFileName, GENERIC_READ, 0, 0, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, 0);
                // The session is ended here because this return happens outside the try whose
                // finally would otherwise end it.
                if ((int)remoteFileHandle == INVALID_HANDLE_VALUE)
                {
                    CeRapiUninit();
                    return "-1";
                }
                else
                {
                    FileStream localFile = null;
                    try
                    {
                        localFile = new FileStream(LocalFileName, FileMode.Create);
                        int fileLength = CeGetFileSize((int)remoteFileHandle, 0);

                        // Reads in 400096-byte chunks until a read returns less than a full chunk.
                        // For example, a 900000-byte file gives reads of 400096, 400096 and 99808
                        // bytes. An exact multiple of the chunk size ends with a zero-byte read
                        // that writes nothing.
                        byte[] readbuffer = new byte[400096];
                        int fileLengthreaded = 400096;
                        while (fileLengthreaded == 400096)
                        {
                            CeReadFile((int)remoteFileHandle, readbuffer, 400096, out fileLengthreaded, 0);
                            localFile.Write(readbuffer, 0, fileLengthreaded);
                        }
                        CeCloseHandle(remoteFileHandle);
                        localFile.Close();
                        return "1";
                    }
                    catch (Exception)
                    {
                        CeCloseHandle(remoteFileHandle);
                        if (localFile != null)
                            localFile.Close();
                        return "0";
                    }
                    finally
                    {
                        // Runs on the success path too, so the session ends after "1" or "0" has
                        // been decided.
                        CeRapiUninit();
                    }
                }
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        /// Pushes a local file to the device inside its own RAPI session and returns true only when
        /// the copy loop finishes. An existing remote file is deleted first, because CREATE_NEW
        /// fails if the target already exists.
        /// </summary>
        public bool CopyFileToPDA(string LocalFileName, string RemoteFileName)
        {
            if (CeRapiInit() == 0)
            {
                try
                {
                    //判断RemoteFileName所对应的文件是否已存在,如有,则先删除该文件
                    CE_FIND_DATA d = new CE_FIND_DATA();
                    int i = CeFindFirstFile(RemoteFileName, ref d);
                    // INVALID_HANDLE_VALUE means no file was found. An existing file is deleted
                    // first because CREATE_NEW fails when the target already exists.
                    if (i != INVALID_HANDLE_VALUE)
                    {
                        CeDeleteFile(RemoteFileName);
                    }
                    remoteFile = CeCreateFile(RemoteFileName, GENERIC_WRITE, 0, 0, CREATE_NEW, FILE_ATTRIBUTE_NORMAL, 0);
                    // A failed create throws to the outer catch, which ends the session and
                    // returns false.
                    if ((int)remoteFile == INVALID_HANDLE_VALUE)
                    {
                        //提示没有创建成功（该Demo是根据只能传文件创建的，所以创建文件夹失败）
                        throw new Exception("创建文件失败！");
                    }
                    try
                    {
                        //根据读写文件的步骤分步
                        //首先关闭localFileName文件，以防打不开现象
                        try
                        {
                            // On the first call localFile is still null. The resulting exception
                            // is swallowed, so the stream is only closed when an earlier call left
                            // one.
                            localFile.Close();
                        }
                        catch { }

                        //打开文件，执行拷贝
                        localFile = new FileStream(LocalFileName, FileMode.Open);

                        //从localFileName本地文件读数据到buffer
                        bytesread = localFile.Read(buffer, filepos, buffer.Length);

                        // Each pass writes the bytes just read and then reads the next chunk of up
                        // to 4096 bytes into offset 0, until a read returns 0.
                        while (bytesread > 0)
                        {
                            // filepos totals the bytes sent. The finally block resets it to 0, so
                            // the next call's first read starts at offset 0 of the buffer again.
                            filepos += bytesread;
                            //将buffer数据写到remotefile，实现localFile到remoteFile的拷贝
                            if (!Convert.ToBoolean(CeWriteFile(remoteFile,
                                                               buffer,
                                                               bytesread,
                                                               ref byteswritten,
                                                               0)))
                            {
                                CeCloseHandle(remoteFile);
                                // This exception is caught by the empty handler below. The finally
                                // block cleans up, and the method then falls through to return
                                // false.
                                throw new Exception("写远程文件失败！");
                            }
                            try
                            {
                                //再次从localFileName本地文件读数据到buffer
                                bytesread = localFile.Read(buffer, 0, buffer.Length);
                            }
                            catch (Exception)
                            {
                                // A local read error is treated as end of file, so the method
                                // still returns true with whatever was already written.
                                bytesread = 0;
                            }
                        }
                        return true;
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Runs after both the return true and a failure, so the handle, the local
                        // stream and the session are released either way.
                        CeCloseHandle(remoteFile);
                        localFile.Close();
                        filepos = 0;
                        CeRapiUninit();
                    }
                }
                catch (Exception)
                {
                    CeRapiUninit();
                    return false;
                }
                // Reached only when the inner catch swallowed a write or open failure.
                return false;
            }
            else
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Starts the chosen worker on a new thread and starts the closing timer. If Func is
        /// neither value, no work starts and the timer stays off, so the form stays open.
        /// </summary>
        private void frmWait_Shown(object sender, EventArgs e)
        {
            //进行同步
            if (this.Func == "PCTOPDA")
            {
                //同步
                Thread t1 = new Thread(PCTOPDA);
                t1.Start();
                timer1.Start();
            }
            else if (this.Func == "PDATOPC")
            {
                //同步
                Thread t1 = new Thread(PDATOPC);
                t1.Start();
                timer1.Start();
            }
        }
    }
}
