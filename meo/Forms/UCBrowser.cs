/*
 * A WinForms user control hosts a WebBrowser that shows a local HTML page, hooks clicks on named
 * links in that page to native handlers, and runs file, export, print and help commands on a
 * Content model from a context menu. LoadHtml subscribes to DocumentCompleted and navigates. The
 * first completion attaches the link handlers, passes a configured service URL into the page and
 * injects a script file. A later click on the extension-loaded link opens any pending file and
 * starts the autosave and link-update timers. New, Open, recent files and the Mee/Mec imports call
 * SafeSave_CanContinue first, so unsaved changes are saved, discarded or the action is cancelled.
 */
using log4net;
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace meo.Forms
{
    public partial class UCBrowser : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UCBrowser));

        /// <summary>
        /// LoadHtml combines this path with the executable's directory, so the ".." segments climb
        /// from the folder holding the program. Because it is public and static, it must be changed
        /// before LoadHtml is called to have any effect.
        /// </summary>
        public static string relative_path_to_index_html = @"..\..\..\phtml\index.html";

        #region EVENT HANDLERS

        /// <summary>
        /// Each delegate is created once in the constructor and then reused. This way the same
        /// instance reaches BrowserHelper each time: for example, the large-link handler goes to
        /// UpdateLargeLink and also to every tick of timerUpdateLargeLink.
        /// </summary>
        readonly HtmlElementEventHandler on_MainExternalMenu_click_event;
        readonly HtmlElementEventHandler on_Save_click_event;
        readonly HtmlElementEventHandler on_Print_click_event;
        readonly HtmlElementEventHandler on_large_link_click_event;
        readonly HtmlElementEventHandler on_ExtensionLoaded_click_event;
        
        #endregion

        readonly Content m_Content;

        /// <summary>
        /// Holds a file to open only after the page signals that its script is loaded. It is passed
        /// by ref to BrowserHelper, so that call may reassign it.
        /// </summary>
        string m_FileToOpen_OnDocumentCompleted;

        public UCBrowser()
        {
            InitializeComponent();
            // Assigned before any navigation, so the page's script can reach ExternalHelper
            // through window.external as soon as it runs.
            webBrowser.ObjectForScripting = new ExternalHelper(webBrowser);

            on_MainExternalMenu_click_event = new HtmlElementEventHandler(UCBrowser_MainExternalMenuClicked);
            on_Save_click_event = new HtmlElementEventHandler(UCBrowser_Save);
            on_Print_click_event = new HtmlElementEventHandler(UCBrowser_Print);
            on_large_link_click_event = new HtmlElementEventHandler(UCBrowser_LargeLinkClicked);
            on_ExtensionLoaded_click_event = new HtmlElementEventHandler(UCBrowser_ExtensionLoadedClicked);

            // The model wraps the same browser instance, so its New, Open and Save act on the page
            // shown here.
            m_Content = new Content(webBrowser);
        }

        #region PROPERTIES

        public IModel Content
        {
            get { return m_Content; }
        }

        /// <summary>
        /// Write-only. To take effect, it must be set before the page's extension-loaded link is
        /// clicked, because that is the only place the value is read.
        /// </summary>
        public string FileToOpen_OnDocumentCompleted
        {
            set { m_FileToOpen_OnDocumentCompleted = value; }
        }

        HtmlElement Link_MainExternalMenu
        {
            // Looked up in the current document on every access, so it is only usable once a page
            // has loaded.
            get { return webBrowser.Document.Links["cpw-meo-arm-external-menu"]; }
        }

        #endregion

        #region PUBLIC METHODS

        public void LoadHtml()
        {
            Progress.Start(this, "Загрузка АРМ", "Получили команду на загрузку форм");

            // The handler is added on every call, but the m_DocumentCompleted flag still limits
            // the page setup to a single run.
            webBrowser.DocumentCompleted += webBrowser_DocumentCompleted;
            log.Debug("LoadHtml {");
            string path2load = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),
                relative_path_to_index_html);

            Progress.ShowMessage("{ Загрузка html..");
            webBrowser.Navigate(new Uri(path2load, UriKind.Absolute));

            log.Debug("LoadHtml }");

        }

        #endregion

        #region OTHERS

        /// <summary>
        /// DocumentCompleted can fire more than once for one navigation. This flag is never reset,
        /// so link wiring and script injection happen only once in the control's lifetime.
        /// </summary>
        bool m_DocumentCompleted = false;
        void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (!m_DocumentCompleted)
            {
                m_DocumentCompleted = true;
                DocumentCompletedAtFirst();
            }
        }

        void DocumentCompletedAtFirst()
        {
            Progress.ShowMessage("} html загружен.");

            log.Debug("DocumentCompletedAtFirst {");

            // All link handlers are attached before meo-arm.js is injected at the end of this
            // method. That way the links already respond when that script runs.
            BrowserHelper.SafeSetLinkHandler(Link_MainExternalMenu, on_MainExternalMenu_click_event);

            HtmlDocument doc = webBrowser.Document;
            BrowserHelper.SafeSetLinkHandler(
                doc.Links["cpw-meo-arm-save"], on_Save_click_event);

            BrowserHelper.SafeSetLinkHandler(
                doc.Links["cpw-meo-arm-print"], on_Print_click_event);

            BrowserHelper.SafeSetLinkHandler(
                doc.Links["cpw-meo-extension-loaded"], on_ExtensionLoaded_click_event);

            // Передадим в браузер адрес сервиса meomarket
            string base_meomarket_url = ConfigurationManager.AppSettings["meomarket.base_url"];        
            // The base URL is pushed into the page before meo-arm.js is injected.
            doc.InvokeScript("cpw_meo_arm_Set_base_meomarket_api_url", new []{ base_meomarket_url });

            Progress.ShowMessage("{ Загрузка \"meo-arm.js\"..");
            BrowserHelper.LoadJavascriptFromFile("js/meo-arm.js", doc);

            UpdateLargeLink();
            // Setting Checked raises CheckedChanged, which writes the same value back to
            // FileHelper.SaveAutomatically.
            fileMenuSaveAutomatically.Checked = FileHelper.SaveAutomatically;

            log.Debug("DocumentCompletedAtFirst }");
        }

        #region EVENT HANDLERS

        /// <summary>
        /// Settings.CanUpload picks the action: upload when it is true, otherwise export to a Mee
        /// file. These are the same calls made by the upload and export menu items.
        /// </summary>
        void UCBrowser_LargeLinkClicked(object sender, HtmlElementEventArgs e)
        {
            if (Settings.CanUpload)
            {
                Upload();
            }
            else
            {
                FileHelper.ExportToMee(this, Content);
            }
        }

        void UCBrowser_Save(object sender, HtmlElementEventArgs e)
        {
            FileSave();
        }

        void UCBrowser_Print(object sender, HtmlElementEventArgs e)
        {
            PrintHelper.OpenPrintReport(this, webBrowser.Document);
        }

        /// <summary>
        /// The timers are started only here, so autosave and large-link refresh never run until the
        /// page clicks this link.
        /// </summary>
        void UCBrowser_ExtensionLoadedClicked(object sender, HtmlElementEventArgs e)
        {
            Progress.ShowMessage("} \"meo-arm.js\" загружен.");

            // Сделаем сервисный вызов не связанный с задачами формы
            NewsHelper.CheckReadNews(this);

            BrowserHelper.LoadContentOnDocumentComplete(this, Content, ref m_FileToOpen_OnDocumentCompleted);
            timerAutoSave.Start();
            timerUpdateLargeLink.Start();
        }

        void UCBrowser_MainExternalMenuClicked(object sender, HtmlElementEventArgs e)
        {
            // The recent-files submenu is rebuilt each time the menu opens, with
            // RecentFileItem_Click attached to every entry.
            FileHelper.PrepareRecentFilesMenu(FileHelper.LoadRecent(), fileMenuRecentFiles, RecentFileItem_Click);
            fileMenu.Show(this, BrowserHelper.GetLinkPointForMenu(Link_MainExternalMenu));
        }

        void RecentFileItem_Click(object sender, EventArgs e)
        {
            var mi = sender as ToolStripMenuItem;
            if (mi != null)
            {
                // The menu item's text is used as the path to open.
                if (SafeSave_CanContinue())
                    Content.Open(mi.Text);
            }
        }

        #endregion

        #region TIMERS

        /// <summary>
        /// The timer is stopped during the tick and restarted in finally. This keeps a slow save or
        /// a message-pumping dialog from starting a nested tick, and ticking resumes even if Save
        /// throws. The revision is updated every second, but Save runs only for a named file that
        /// NeedSave and only while the menu check is on.
        /// </summary>
        void timerAutoSave_Tick(object sender, EventArgs e)
        {
            timerAutoSave.Stop();
            try
            {
                m_Content.UpdateRevision();
                if (!string.IsNullOrEmpty(m_Content.CurrentFileName))
                {
                    if (m_Content.NeedSave && CheckState.Checked == fileMenuSaveAutomatically.CheckState)
                    {
                        log.Debug("timerAutoSave_Tick : m_Content.Save();");
                        m_Content.Save();
                    }
                }
            }
            finally
            {
                timerAutoSave.Start();
            }
        }

        /// <summary>
        /// Uses the same stop/start guard as autosave, repeating every 300 ms and passing the
        /// large-link handler each time.
        /// </summary>
        void timerUpdateLargeLink_Tick(object sender, EventArgs e)
        {
            timerUpdateLargeLink.Stop();
            try
            {
                BrowserHelper.AsyncUpdateLinkParams(webBrowser.Document, on_large_link_click_event, null);
            }
            finally
            {
                timerUpdateLargeLink.Start();
            }
        }

        #endregion

        #region FILE MENU

        void fileMenuNew_Click(object sender, EventArgs e)
        {
            FileNew();
        }

        void fileMenuOpen_Click(object sender, EventArgs e)
        {
            FileOpen();
        }

        void fileMenuSave_Click(object sender, EventArgs e)
        {
            FileSave();
        }

        void fileMenuSaveAs_Click(object sender, EventArgs e)
        {
            FileSaveAs();
        }

        void fileMenuSaveAutomatically_CheckedChanged(object sender, EventArgs e)
        {
            // Persists the user's choice. This also runs once during setup, when
            // DocumentCompletedAtFirst copies the stored value into the check box.
            FileHelper.SaveAutomatically = fileMenuSaveAutomatically.Checked;
        }

        void fileMenuExportExcel_Click(object sender, EventArgs e)
        {
            FileHelper.ImportFromExcel(this, webBrowser.Document, Content);
        }

        void fileMenuUpload_Click(object sender, EventArgs e)
        {
            Upload();
        }

        void fileMenuExportInspection_Click(object sender, EventArgs e)
        {
            FileHelper.ExportToMee(this, Content);
        }

        void fileMenuImportInspection_Click(object sender, EventArgs e)
        {
            if (!SafeSave_CanContinue())
                return;
            FileHelper.ImportFromMee(this, Content);
        }

        void fileMenuExportForEstimation_Click(object sender, EventArgs e)
        {
            FileHelper.ExportToMec(this, Content);
        }

        void fileMenuImportForEstimation_Click(object sender, EventArgs e)
        {
            if (!SafeSave_CanContinue())
                return;
            FileHelper.ImportFromMec(this, Content);
        }

        void fileMenuConnectionSettings_Click(object sender, EventArgs e)
        {
            ConnectionSettings.EditSettings();
        }

        void fileMenuPrintRefferal_Click(object sender, EventArgs e)
        {
            PrintHelper.PrintReferral(webBrowser.Document);
        }

        void fileMenuPrintOrder_Click(object sender, EventArgs e)
        {
            PrintHelper.PrintOrder(webBrowser.Document);
        }

        void fileMenuPrintList_Click(object sender, EventArgs e)
        {
            PrintHelper.PrintList(webBrowser.Document);
        }

        void fileMenuPrintReferenceSheet_Click(object sender, EventArgs e)
        {
            PrintHelper.PrintReferenceSheet(webBrowser.Document);
        }

        void fileMenuPrintPlan_Click(object sender, EventArgs e)
        {
            PrintHelper.PrintPlan(webBrowser.Document);
        }

        void fileMenuSendPriceRequest_Click(object sender, EventArgs e)
        {
            BrowserHelper.SendPriceRequest(webBrowser.Document);
        }
        #endregion

        #region HELP MENU

        void toolStripMenuAbout_Click(object sender, EventArgs e)
        {
            About.ShowModal(this);
        }

        void toolStripMenuMailTo_Click(object sender, EventArgs e)
        {
            HelpHelper.MailTo();
        }

        void toolStripMenuForum_Click(object sender, EventArgs e)
        {
            HelpHelper.Forum();
        }

        void toolStripMenuServiceDesk_Click(object sender, EventArgs e)
        {
            HelpHelper.ServiceDesk();
        }

        void toolStripMenuNews_Click(object sender, EventArgs e)
        {
            HelpHelper.OpenNews();
        }


        #endregion

        #endregion

        #region HELPERS

        /// <summary>
        /// Returns whether the caller may go on. With nothing unsaved it returns true at once. Yes
        /// returns FileSave's result, which is false if the Save As dialog is cancelled. No returns
        /// true and the changes are dropped. Cancel returns false.
        /// </summary>
        public bool SafeSave_CanContinue()
        {
            if (!m_Content.NeedSave)
                return true;

            DialogResult needSave = FileHelper.ShowSaveProposal(this, m_Content.CurrentFileName);
            if (DialogResult.Yes == needSave)
                return FileSave();
            return DialogResult.Cancel != needSave;
        }

        void UpdateLargeLink()
        {
            log.Debug("UpdateLargeLink {");
            BrowserHelper.UpdateLargeLink(webBrowser.Document, on_large_link_click_event);
            log.Debug("UpdateLargeLink }");
        }

        void FileNew()
        {
            if (SafeSave_CanContinue())
            {
                Content.New();
            }
        }

        void FileOpen()
        {
            if (SafeSave_CanContinue())
            {
                Content.Open(FileHelper.ChooseMeoFileToOpen(this));
            }
        }

        /// <summary>
        /// Вернёт true, если надо продолжать.
        /// </summary>
        bool FileSave()
        {
            // Content with no file name yet is sent to Save As, so the user picks a path.
            if (string.IsNullOrEmpty(Content.CurrentFileName))
                return FileSaveAs();
            Content.Save();
            return true;
        }

        /// <summary>
        /// Вернёт true, если надо продолжать.
        /// </summary>
        bool FileSaveAs()
        {
            // The dialog is seeded with a name built from the content. An empty result means the
            // dialog was cancelled, and the false return makes SafeSave_CanContinue stop the
            // pending action.
            string fileName = FileHelper.ChooseMeoFileToSave(this, FileHelper.BuildFileName(Content));
            if (string.IsNullOrEmpty(fileName))
                return false;
            Content.SaveAs(fileName);
            return true;
        }

        void Upload()
        {
            FileHelper.Upload(this, Content);
        }

        #endregion

    }
}
