/*
 * Builds a small fixed-size dialog in code that shows the product name, the assembly version and
 * the company name, with one OK button. The constructor is private, so ShowModal is the only way
 * to open it, and ShowModal disposes the form once it closes.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace meo.Forms
{
    /// <summary>
    /// О программе: название, версия и компания из сборки.
    /// </summary>
    public class About : Form
    {
        About()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            Label lblText = new Label();
            lblText.Dock = DockStyle.Fill;
            lblText.TextAlign = ContentAlignment.MiddleCenter;
            lblText.Text = string.Format("{0}\r\n\r\nВерсия {1}\r\n\r\n{2}",
                Application.ProductName,
                assembly.GetName().Version,
                Application.CompanyName);

            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Dock = DockStyle.Bottom;

            // The fill label is added before the bottom-docked button. WinForms docks later-added
            // controls first, so the button takes its strip and the label fills the rest.
            Controls.Add(lblText);
            Controls.Add(btnOk);
            AcceptButton = btnOk;

            Text = "О программе";
            ClientSize = new Size(360, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        public static void ShowModal(IWin32Window owner)
        {
            using (About dlg = new About())
            {
                dlg.ShowDialog(owner);
            }
        }
    }
}
