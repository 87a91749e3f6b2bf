// Stand-in for the maker's common library GALRIRIX.Common: Alert, the error message boxes the
// program shows for unhandled exceptions.
using System;
using System.Windows.Forms;

namespace GALRIRIX.Common
{
    public static class Alert
    {
        /// <summary>
        /// Shows the exception (message and stack trace) in an error box.
        /// </summary>
        public static void ShowErrorBox(IWin32Window owner, Exception ex)
        {
            MessageBox.Show(owner, ex.ToString(), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows a readable message in an error box, with the exception below it.
        /// </summary>
        public static void Error(IWin32Window owner, string message, Exception ex)
        {
            string text = (ex == null) ? message : message + "\r\n\r\n" + ex.ToString();
            MessageBox.Show(owner, text, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
