/*
 * Shows a message in a modal information box with one OK button and returns once it is dismissed.
 */
using System.Windows.Forms;

namespace Equipment_Manager
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public class untCommon
    {
        /// <summary>
        /// 提示信息
        /// </summary>
        public static void InfoMsg(string msg)
        {
            MessageBox.Show(msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
