/*
 * Hosts the application page in a UCBrowser that fills the window, and keeps the title in step
 * with the content's file name and unsaved-changes flag. The page loads when the window is first
 * shown, and a file name set beforehand is handed to the browser. Closing is cancelled when
 * SafeSave_CanContinue returns false.
 */
using System;
using System.IO;
using System.Windows.Forms;

using GALRIRIX.Forms;

using meo.Forms;

namespace meo
{
    /// <summary>
    /// Главное окно: страница АРМ в UCBrowser на всё окно.
    /// </summary>
    public class Main : Form
    {
        readonly UCBrowser ucBrowser;

        public Main()
        {
            ucBrowser = new UCBrowser();
            ucBrowser.Dock = DockStyle.Fill;
            Controls.Add(ucBrowser);

            ClientSize = new System.Drawing.Size(1000, 700);
            StartPosition = FormStartPosition.CenterScreen;
            FormHelper.FixFormIcon(this);

            // Заголовок следует за именем файла и признаком несохранённых изменений.
            ucBrowser.Content.CurrentFileNameChange += Content_Change;
            ucBrowser.Content.NeedSaveChange += Content_Change;
            UpdateTitle();
        }

        /// <summary>
        /// Файл, который откроется после загрузки страницы.
        /// </summary>
        public string FileToOpen_OnDocumentCompleted
        {
            set { ucBrowser.FileToOpen_OnDocumentCompleted = value; }
        }

        /// <summary>
        /// The Shown event fires only on the first display, so the page is loaded once, after the
        /// window is on screen.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            ucBrowser.LoadHtml();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Несохранённые изменения предлагается сохранить; отмена оставляет окно открытым.
            if (!ucBrowser.SafeSave_CanContinue())
                e.Cancel = true;
            base.OnFormClosing(e);
        }

        void Content_Change(object sender, EventArgs e)
        {
            UpdateTitle();
        }

        void UpdateTitle()
        {
            IModel content = ucBrowser.Content;
            // Example: "C:\docs\a.xml" with NeedSave true gives "a.xml* - " plus the product name.
            string file_name = string.IsNullOrEmpty(content.CurrentFileName) ? "Новый файл" : Path.GetFileName(content.CurrentFileName);
            Text = string.Format("{0}{1} - {2}", file_name, content.NeedSave ? "*" : "", Application.ProductName);
        }
    }
}
