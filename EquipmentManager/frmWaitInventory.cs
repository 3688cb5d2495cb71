/*
 * Shows a small borderless wait image while a background thread copies an inventory database file
 * from a connected Windows CE device over RAPI and applies its counts to one inventory record.
 * When the form is shown, frmWait_Shown starts PadTOPc on a new thread and starts a one-second
 * timer. PadTOPc copies the file with CopyFileToPC, updates each counted item under recNumber,
 * then sets tag to 0. The timer, on the UI thread, polls tag and, once it is 0, reloads the
 * record's details into dt and closes the form. result holds the copy outcome ("1", "0" or "-1")
 * for callers to read.
 */
namespace Equipment_Manager
{
    #region using
    using OpenNETCF.Desktop.Communication;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    #endregion

 
     /// <summary>
    /// 提示等待窗体。
    /// </summary>
    public class frmWaitInventory : DevComponents.DotNetBar.Office2007Form
    {
        #region  这个类是CE的API函数
        #region rapi.dll

        // Create File access mode flags
        private const uint GENERIC_READ = (0x80000000);
        private const uint GENERIC_WRITE = (0x40000000);
        private const short CREATE_NEW = 1;        // create new; error if exists
        private const short OPEN_EXISTING = 3;     // open existing; error if not
        private const short FILE_ATTRIBUTE_NORMAL = 0x00000080;
        /// <summary>
        /// Compared with the handle cast to int, so a returned handle of -1 is recognised as a
        /// failed open.
        /// </summary>
        private const short INVALID_HANDLE_VALUE = -1;

        #region CeRapi SDK API
        [DllImport("rapi.dll", EntryPoint = "CeRapiUninit")]
        private static extern uint CeRapiUninit();

        [DllImport("rapi.dll")]
        private static extern uint CeRapiInitEx(ref RAPIINIT pRapiInit);

        [System.Runtime.InteropServices.DllImport("rapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int CeDeleteFile(string FileName);//删除路径

        [System.Runtime.InteropServices.DllImport("rapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int CeCloseHandle(IntPtr hObject);//关闭连接

        [System.Runtime.InteropServices.DllImport("rapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int CeWriteFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfbytesToWrite, ref int lpNumberOfbytesWritten, int lpOverlapped);

        /// <summary>
        /// SetLastError lets a failed open be inspected through Marshal.GetLastWin32Error; the
        /// IntPtr handle is cast to int for the read and size calls, whose signatures take int.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("rapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CeCreateFile(string lpFileName, uint dwDesiredAccess, int dwShareMode, int lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);//既是连接，又是创建并获取路径

        [System.Runtime.InteropServices.DllImport("rapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int CeRapiInit();//返回一个初始化好的连接

        [System.Runtime.InteropServices.DllImport("rapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        internal static extern int CeFindFirstFile(string lpFileName, byte[] lpFindFileData);//查找文件

        [System.Runtime.InteropServices.DllImport("rapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int CeFindFirstFile(string lpFileName, ref CE_FIND_DATA lpFindFileData);

        [System.Runtime.InteropServices.DllImport("rapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int CeReadFile(int hFile, byte[] lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, int lpOverlapped);//读文件

        [System.Runtime.InteropServices.DllImport("rapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int CeGetFileSize(int hFile, int lpOverlapped);//获取文件大小

        [System.Runtime.InteropServices.DllImport("rapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int CeRapiGetError();//获取连接错误的代码
        #endregion
        #endregion
        #endregion
        #region  定义变量
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.ComponentModel.IContainer components = null;
        public bool IsUpdate = false;
        public string Number = null;
        /// <summary>
        /// Created with the form and disposed at the start of PadTOPc; the copy uses the raw
        /// rapi.dll calls instead.
        /// </summary>
        RAPI rapi = new RAPI();
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Starts at 1; the worker thread sets it to 0 when it finishes, and the timer closes the
        /// form only on 0.
        /// </summary>
        private int tag = 1;
        /// <summary>
        /// Stays "" until the worker finishes, then is "1" (copied and applied), "0" (init, copy or
        /// update failure) or "-1" (remote file not found).
        /// </summary>
        public string result = "";
        System.IO.FileStream localFile;
        /// <summary>
        /// Filled on the UI thread just before the form closes, so it is null until then.
        /// </summary>
        public System.Data.DataTable dt = null;
        IntPtr remoteFile = IntPtr.Zero;
        byte[] buffer = new byte[4096];
        int bytesread = 0;
        int byteswritten = 0;
        int filepos = 0;
        string _recNumber = null;
        #endregion

        #region  声明一个结构体
        /// <summary>
        /// 声明一个结构体
        /// </summary>
        /// 
        [StructLayout(LayoutKind.Explicit)]
        private struct RAPIINIT
        {
            /// <summary>
            /// Explicit offsets place the size, event handle and result at consecutive 4-byte
            /// steps; cbsize is filled from Marshal.SizeOf before the call.
            /// </summary>
            [FieldOffset(0)]
            public Int32 cbsize;

            [FieldOffset(4)]
            public IntPtr heRapiInit;

            [FieldOffset(8)]
            public IntPtr hrRapiInit;
        }  

        public struct CE_FIND_DATA
        {
            public int dwFileAttributes;
            public System.Runtime.InteropServices.FILETIME ftCreationTime;
            public int ftCreationTime2;//64位文件时间的低字
            public System.Runtime.InteropServices.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.FILETIME ftLastWriteTime;
            public int nFileSizeHigh;//文件长度高阶字
            public int nFileSizeLow;//文件长度低位字
            public int dwOID;//CE对象存储类型
            /// <summary>
            /// Marshalled inline as a fixed 260-character buffer, so the struct has a fixed size.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;//一个以NULL结尾的字符串，包含找到的文件/子目录的名称。文件名不包含任何路径信息
        }
        #endregion

        public frmWaitInventory()
        {
            //
            // Required designer variable.
            //
            InitializeComponent();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWaitInventory));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(124, 124);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // frmWaitInventory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(124, 124);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmWaitInventory";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "frmWait";
            this.Load += new System.EventHandler(this.frmWait_Load);
            this.Shown += new System.EventHandler(this.frmWait_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
         
        /// <summary>
        /// Key used both to write the device counts and to read the details back into dt.
        /// </summary>
        public string recNumber
        {
            get
            {
             return _recNumber;
            }
            set
            {
                _recNumber = value;
            }
        }

        /// <summary>
        /// 加载窗体
        /// </summary>
        private void frmWait_Load(object sender, EventArgs e)
        {
             
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
             
            // Until the worker sets tag to 0, each tick does nothing, so the form closes up to
            // about a second after the work ends.
            if (tag == 0)
            {
                dt = DataBusiness.InventoryMgr.GetDetailByRecNumber(recNumber);
                this.Close();
            }
            else
            {
            }
        }

        private void PadTOPc()
        { 
            // After this, rapi is not used again in this class.
            rapi.Dispose();

            string RemoteFileName = null;
            string LocalFileName = null;

            // Relative to the process's current directory, so the local copy lands wherever the
            // program was started from.
            LocalFileName = System.Environment.CurrentDirectory + "\\Inventory.db";

            RemoteFileName = "\\FlashDisk\\Application Data\\devicedemo\\Inventory.db";

            // The copy finishes on this thread before any counts are read back, so the rows below
            // are read only after the device file has been written to the PC, and only when it was.
            result = CopyFileToPC(RemoteFileName, LocalFileName);



            try
            {
                System.Data.DataTable dtSqlite = result == "1" ? DataBusiness.InventoryMgr.GetSqlite() : null;

                if (dtSqlite != null)
                {
                    string eqno = "";
                    string count = "";
                
                    // Each row supplies one equipment number and its count, both passed as strings
                    // to update that item under recNumber.
                    for (int i = 0; i < dtSqlite.Rows.Count; i++)
                    {
                        eqno = dtSqlite.Rows[i]["eqNo"].ToString();
                        count = dtSqlite.Rows[i]["Count"].ToString();

                        DataBusiness.InventoryMgr.UpdateOneInventoryDetail(recNumber, eqno, count);

                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading or applying rows reports "0", even though the copy
                // itself succeeded.
                result = "0";
            }
            // Reached after both a successful and a failed copy, so the timer closes the form
            // either way.
            tag = 0;//等待发送完成了

        }

        /// <summary>
        /// Starts a RAPI connection asynchronously and waits up to nTimeout milliseconds for it;
        /// true means the device answered in time.
        /// </summary>
        private bool InitDevice(int nTimeout)
        {
            RAPIINIT rapiInit = new RAPIINIT();

            // The native side checks cbsize, so it must hold the marshalled struct size (12 bytes
            // here).
            rapiInit.cbsize = Marshal.SizeOf(rapiInit);

            //Execute InitEx and start initialization asynchronously
            CeRapiInitEx(ref rapiInit);

            System.Threading.ManualResetEvent mre = new System.Threading.ManualResetEvent(false);//第二个是后面的状态的初值。

            // Wraps the native event from CeRapiInitEx so WaitOne can block on it.
            mre.Handle = rapiInit.heRapiInit;

            try
            {
                // On timeout the pending initialisation is undone with CeRapiUninit before
                // reporting failure.
                if (!mre.WaitOne(nTimeout, true))
                {
                    CeRapiUninit();
                    //Return False if initialization is timed out.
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
                mre.Close();
            }
        }

        //复制文件
        public String CopyFileToPC(String RemoteFileName, String LocalFileName)
        {
            //send file to pc
            if (CeRapiInit() == 0)
            {
                IntPtr RemoteFileHandle = IntPtr.Zero;
                // OPEN_EXISTING with read access only; the remote file is never created or
                // changed.
                RemoteFileHandle = CeCreateFile(RemoteFileName, GENERIC_READ, 0, 0, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, 0);
                // With OPEN_EXISTING, a missing remote file fails here instead of
                // being created, and the method returns "-1" without touching the local file.
                if ((int)RemoteFileHandle == INVALID_HANDLE_VALUE)
                {
                    CeRapiUninit();
                    return "-1";
                }
                System.IO.FileStream Fs = null;
                try
                {
                    // FileMode.Create replaces any existing local file, so a failed copy can leave
                    // it truncated.
                    Fs = new System.IO.FileStream(LocalFileName, System.IO.FileMode.Create);
                    int FileSize = CeGetFileSize((int)RemoteFileHandle, 0);
                    byte[] FileBuffer = new byte[400096];
                    int ByteRead = 400096;
                    // A full 400096-byte read means more may follow; a shorter read ends the loop.
                    // For a 900000-byte file: 400096, 400096, then 99808 bytes. For an exact
                    // multiple, the last read returns 0, writes nothing and stops.
                    while (ByteRead == 400096)//就是说文件很大的时候，这样多次分次返回
                    {
                        CeReadFile((int)RemoteFileHandle, FileBuffer, 400096, out ByteRead, 0);
                        Fs.Write(FileBuffer, 0, ByteRead);
                    }
                    CeCloseHandle(RemoteFileHandle);
                    Fs.Close();
                    return "1";
                }
                catch
                {
                    CeCloseHandle(RemoteFileHandle);
                    if (Fs != null)
                        Fs.Close();
                    // Any exception while reading or writing yields "0", the same code as a failed
                    // CeRapiInit.
                    return "0";
                }
                finally
                {
                    // Runs after both the success and failure returns, ending the RAPI session
                    // opened by CeRapiInit.
                    CeRapiUninit();
                }
            }
            else
                return "0";
        }

        /// <summary>
        /// Runs after the form is first displayed, so the wait image is on screen before the copy
        /// starts and the UI thread stays free for the timer.
        /// </summary>
        private void frmWait_Shown(object sender, EventArgs e)
        {
            //建立线程,发送数据
            System.Threading.Thread th = new System.Threading.Thread(PadTOPc);
            //启动线程
            th.Start();
             
            timer1.Start();
        }
    }
}
