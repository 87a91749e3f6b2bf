namespace meo.Forms
{
    partial class UCBrowser
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.fileMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.fileMenuPrintRefferal = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuPrintList = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuPrintReferenceSheet = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuPrintPlan = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuPrintOrder = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuSendPriceRequest = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.fileMenuExportImport = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuExportExcel = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuExportInspection = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuImportInspection = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuExportForEstimation = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuImportForEstimation = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuUpload = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.fileMenuConnectionSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuNew = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuSave = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuRecentFiles = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.fileMenuSaveAutomatically = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.fileMenuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuMailTo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuForum = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuServiceDesk = new System.Windows.Forms.ToolStripMenuItem();
            this.timerAutoSave = new System.Windows.Forms.Timer(this.components);
            this.timerUpdateLargeLink = new System.Windows.Forms.Timer(this.components);
            this.toolStripMenuNews = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(742, 525);
            this.webBrowser.TabIndex = 0;
            // 
            // fileMenu
            // 
            this.fileMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenuPrintRefferal,
            this.fileMenuPrintList,
            this.fileMenuPrintReferenceSheet,
            this.fileMenuPrintPlan,
            this.fileMenuPrintOrder,
            this.fileMenuSendPriceRequest,
            this.toolStripSeparator1,
            this.fileMenuExportImport,
            this.fileMenuFile,
            this.toolStripSeparator4,
            this.fileMenuHelp});
            this.fileMenu.Name = "fileMenu";
            this.fileMenu.Size = new System.Drawing.Size(301, 236);
            // 
            // fileMenuPrintRefferal
            // 
            this.fileMenuPrintRefferal.Name = "fileMenuPrintRefferal";
            this.fileMenuPrintRefferal.Size = new System.Drawing.Size(300, 22);
            this.fileMenuPrintRefferal.Text = "Подготовить направление на медосмотр";
            this.fileMenuPrintRefferal.Click += new System.EventHandler(this.fileMenuPrintRefferal_Click);
            // 
            // fileMenuPrintList
            // 
            this.fileMenuPrintList.Name = "fileMenuPrintList";
            this.fileMenuPrintList.Size = new System.Drawing.Size(300, 22);
            this.fileMenuPrintList.Text = "Подготовить список сотрудников";
            this.fileMenuPrintList.Click += new System.EventHandler(this.fileMenuPrintList_Click);
            // 
            // fileMenuPrintReferenceSheet
            // 
            this.fileMenuPrintReferenceSheet.Name = "fileMenuPrintReferenceSheet";
            this.fileMenuPrintReferenceSheet.Size = new System.Drawing.Size(300, 22);
            this.fileMenuPrintReferenceSheet.Text = "Подготовить лист ознакомления";
            this.fileMenuPrintReferenceSheet.Click += new System.EventHandler(this.fileMenuPrintReferenceSheet_Click);
            // 
            // fileMenuPrintPlan
            // 
            this.fileMenuPrintPlan.Name = "fileMenuPrintPlan";
            this.fileMenuPrintPlan.Size = new System.Drawing.Size(300, 22);
            this.fileMenuPrintPlan.Text = "Подготовить календарный план";
            this.fileMenuPrintPlan.Click += new System.EventHandler(this.fileMenuPrintPlan_Click);
            // 
            // fileMenuPrintOrder
            // 
            this.fileMenuPrintOrder.Name = "fileMenuPrintOrder";
            this.fileMenuPrintOrder.Size = new System.Drawing.Size(300, 22);
            this.fileMenuPrintOrder.Text = "Подготовить приказ о медосмотре";
            this.fileMenuPrintOrder.Click += new System.EventHandler(this.fileMenuPrintOrder_Click);
            // 
            // fileMenuSendPriceRequest
            // 
            this.fileMenuSendPriceRequest.Name = "fileMenuSendPriceRequest";
            this.fileMenuSendPriceRequest.Size = new System.Drawing.Size(300, 22);
            this.fileMenuSendPriceRequest.Text = "Подобрать ЛПУ..";
            this.fileMenuSendPriceRequest.Click += new System.EventHandler(this.fileMenuSendPriceRequest_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(297, 6);
            // 
            // fileMenuExportImport
            // 
            this.fileMenuExportImport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenuExportExcel,
            this.fileMenuExportInspection,
            this.fileMenuImportInspection,
            this.fileMenuExportForEstimation,
            this.fileMenuImportForEstimation,
            this.fileMenuUpload,
            this.toolStripSeparator3,
            this.fileMenuConnectionSettings});
            this.fileMenuExportImport.Name = "fileMenuExportImport";
            this.fileMenuExportImport.Size = new System.Drawing.Size(300, 22);
            this.fileMenuExportImport.Text = "Экспорт / импорт";
            // 
            // fileMenuExportExcel
            // 
            this.fileMenuExportExcel.Name = "fileMenuExportExcel";
            this.fileMenuExportExcel.Size = new System.Drawing.Size(286, 22);
            this.fileMenuExportExcel.Text = "Импортировать из файла MS Excel..";
            this.fileMenuExportExcel.Click += new System.EventHandler(this.fileMenuExportExcel_Click);
            // 
            // fileMenuExportInspection
            // 
            this.fileMenuExportInspection.Name = "fileMenuExportInspection";
            this.fileMenuExportInspection.Size = new System.Drawing.Size(286, 22);
            this.fileMenuExportInspection.Text = "Экспортировать в обменный файл..";
            this.fileMenuExportInspection.Click += new System.EventHandler(this.fileMenuExportInspection_Click);
            // 
            // fileMenuImportInspection
            // 
            this.fileMenuImportInspection.Name = "fileMenuImportInspection";
            this.fileMenuImportInspection.Size = new System.Drawing.Size(286, 22);
            this.fileMenuImportInspection.Text = "Импортировать из обменного файла..";
            this.fileMenuImportInspection.Click += new System.EventHandler(this.fileMenuImportInspection_Click);
            // 
            // fileMenuExportForEstimation
            // 
            this.fileMenuExportForEstimation.Name = "fileMenuExportForEstimation";
            this.fileMenuExportForEstimation.Size = new System.Drawing.Size(286, 22);
            this.fileMenuExportForEstimation.Text = "Экспортировать в файл на оценку..";
            this.fileMenuExportForEstimation.Click += new System.EventHandler(this.fileMenuExportForEstimation_Click);
            // 
            // fileMenuImportForEstimation
            // 
            this.fileMenuImportForEstimation.Name = "fileMenuImportForEstimation";
            this.fileMenuImportForEstimation.Size = new System.Drawing.Size(286, 22);
            this.fileMenuImportForEstimation.Text = "Импортировать из файла на оценку..";
            this.fileMenuImportForEstimation.Click += new System.EventHandler(this.fileMenuImportForEstimation_Click);
            // 
            // fileMenuUpload
            // 
            this.fileMenuUpload.Name = "fileMenuUpload";
            this.fileMenuUpload.Size = new System.Drawing.Size(286, 22);
            this.fileMenuUpload.Text = "Загрузить в систему КриптоВеб";
            this.fileMenuUpload.Click += new System.EventHandler(this.fileMenuUpload_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(283, 6);
            // 
            // fileMenuConnectionSettings
            // 
            this.fileMenuConnectionSettings.Name = "fileMenuConnectionSettings";
            this.fileMenuConnectionSettings.Size = new System.Drawing.Size(286, 22);
            this.fileMenuConnectionSettings.Text = "Настройки подключения к КриптоВеб";
            this.fileMenuConnectionSettings.Click += new System.EventHandler(this.fileMenuConnectionSettings_Click);
            // 
            // fileMenuFile
            // 
            this.fileMenuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenuNew,
            this.fileMenuOpen,
            this.fileMenuSave,
            this.fileMenuSaveAs,
            this.fileMenuRecentFiles,
            this.toolStripSeparator2,
            this.fileMenuSaveAutomatically});
            this.fileMenuFile.Name = "fileMenuFile";
            this.fileMenuFile.Size = new System.Drawing.Size(300, 22);
            this.fileMenuFile.Text = "Файл";
            // 
            // fileMenuNew
            // 
            this.fileMenuNew.Name = "fileMenuNew";
            this.fileMenuNew.Size = new System.Drawing.Size(280, 22);
            this.fileMenuNew.Text = "Создать новый..";
            this.fileMenuNew.ToolTipText = "Создать новый файл для хранения данных о медосмотрах";
            this.fileMenuNew.Click += new System.EventHandler(this.fileMenuNew_Click);
            // 
            // fileMenuOpen
            // 
            this.fileMenuOpen.Name = "fileMenuOpen";
            this.fileMenuOpen.Size = new System.Drawing.Size(280, 22);
            this.fileMenuOpen.Text = "Открыть...";
            this.fileMenuOpen.Click += new System.EventHandler(this.fileMenuOpen_Click);
            // 
            // fileMenuSave
            // 
            this.fileMenuSave.Name = "fileMenuSave";
            this.fileMenuSave.Size = new System.Drawing.Size(280, 22);
            this.fileMenuSave.Text = "Сохранить";
            this.fileMenuSave.Click += new System.EventHandler(this.fileMenuSave_Click);
            // 
            // fileMenuSaveAs
            // 
            this.fileMenuSaveAs.Name = "fileMenuSaveAs";
            this.fileMenuSaveAs.Size = new System.Drawing.Size(280, 22);
            this.fileMenuSaveAs.Text = "Сохранить как...";
            this.fileMenuSaveAs.Click += new System.EventHandler(this.fileMenuSaveAs_Click);
            // 
            // fileMenuRecentFiles
            // 
            this.fileMenuRecentFiles.Name = "fileMenuRecentFiles";
            this.fileMenuRecentFiles.Size = new System.Drawing.Size(280, 22);
            this.fileMenuRecentFiles.Text = "Последние использованные файлы";
            this.fileMenuRecentFiles.Visible = false;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(277, 6);
            // 
            // fileMenuSaveAutomatically
            // 
            this.fileMenuSaveAutomatically.Checked = true;
            this.fileMenuSaveAutomatically.CheckOnClick = true;
            this.fileMenuSaveAutomatically.CheckState = System.Windows.Forms.CheckState.Checked;
            this.fileMenuSaveAutomatically.Name = "fileMenuSaveAutomatically";
            this.fileMenuSaveAutomatically.Size = new System.Drawing.Size(280, 22);
            this.fileMenuSaveAutomatically.Text = "Сохранять изменения автоматически";
            this.fileMenuSaveAutomatically.CheckedChanged += new System.EventHandler(this.fileMenuSaveAutomatically_CheckedChanged);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(297, 6);
            // 
            // fileMenuHelp
            // 
            this.fileMenuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuAbout,
            this.toolStripMenuMailTo,
            this.toolStripMenuForum,
            this.toolStripMenuServiceDesk,
            this.toolStripMenuNews});
            this.fileMenuHelp.Name = "fileMenuHelp";
            this.fileMenuHelp.Size = new System.Drawing.Size(300, 22);
            this.fileMenuHelp.Text = "Справка";
            // 
            // toolStripMenuAbout
            // 
            this.toolStripMenuAbout.Name = "toolStripMenuAbout";
            this.toolStripMenuAbout.Size = new System.Drawing.Size(297, 22);
            this.toolStripMenuAbout.Text = "О программе";
            this.toolStripMenuAbout.Click += new System.EventHandler(this.toolStripMenuAbout_Click);
            // 
            // toolStripMenuMailTo
            // 
            this.toolStripMenuMailTo.Name = "toolStripMenuMailTo";
            this.toolStripMenuMailTo.Size = new System.Drawing.Size(297, 22);
            this.toolStripMenuMailTo.Text = "Письмо в Сервисный Центр";
            this.toolStripMenuMailTo.Click += new System.EventHandler(this.toolStripMenuMailTo_Click);
            // 
            // toolStripMenuForum
            // 
            this.toolStripMenuForum.Name = "toolStripMenuForum";
            this.toolStripMenuForum.Size = new System.Drawing.Size(297, 22);
            this.toolStripMenuForum.Text = "Форум «Организация медосмотра»";
            this.toolStripMenuForum.Click += new System.EventHandler(this.toolStripMenuForum_Click);
            // 
            // toolStripMenuServiceDesk
            // 
            this.toolStripMenuServiceDesk.Name = "toolStripMenuServiceDesk";
            this.toolStripMenuServiceDesk.Size = new System.Drawing.Size(297, 22);
            this.toolStripMenuServiceDesk.Text = "Служба поддержки";
            this.toolStripMenuServiceDesk.Click += new System.EventHandler(this.toolStripMenuServiceDesk_Click);
            // 
            // timerAutoSave
            // 
            this.timerAutoSave.Interval = 1000;
            this.timerAutoSave.Tick += new System.EventHandler(this.timerAutoSave_Tick);
            // 
            // timerUpdateLargeLink
            // 
            this.timerUpdateLargeLink.Interval = 300;
            this.timerUpdateLargeLink.Tick += new System.EventHandler(this.timerUpdateLargeLink_Tick);
            // 
            // toolStripMenuNews
            // 
            this.toolStripMenuNews.Name = "toolStripMenuNews";
            this.toolStripMenuNews.Size = new System.Drawing.Size(297, 22);
            this.toolStripMenuNews.Text = "Читать последние новости о программе";
            this.toolStripMenuNews.Click += new System.EventHandler(this.toolStripMenuNews_Click);
            // 
            // UCBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.webBrowser);
            this.Name = "UCBrowser";
            this.Size = new System.Drawing.Size(742, 525);
            this.fileMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.WebBrowser webBrowser;
        private System.Windows.Forms.ContextMenuStrip fileMenu;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Timer timerAutoSave;
        private System.Windows.Forms.ToolStripMenuItem fileMenuFile;
        private System.Windows.Forms.ToolStripMenuItem fileMenuNew;
        private System.Windows.Forms.ToolStripMenuItem fileMenuOpen;
        private System.Windows.Forms.ToolStripMenuItem fileMenuSave;
        private System.Windows.Forms.ToolStripMenuItem fileMenuSaveAs;
        private System.Windows.Forms.ToolStripMenuItem fileMenuRecentFiles;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem fileMenuSaveAutomatically;
        private System.Windows.Forms.ToolStripMenuItem fileMenuExportImport;
        private System.Windows.Forms.ToolStripMenuItem fileMenuExportExcel;
        private System.Windows.Forms.ToolStripMenuItem fileMenuExportInspection;
        private System.Windows.Forms.ToolStripMenuItem fileMenuImportInspection;
        private System.Windows.Forms.ToolStripMenuItem fileMenuUpload;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem fileMenuConnectionSettings;
        private System.Windows.Forms.ToolStripMenuItem fileMenuPrintRefferal;
        private System.Windows.Forms.ToolStripMenuItem fileMenuPrintOrder;
        private System.Windows.Forms.Timer timerUpdateLargeLink;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem fileMenuHelp;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuAbout;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuMailTo;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuForum;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuServiceDesk;
        private System.Windows.Forms.ToolStripMenuItem fileMenuPrintList;
        private System.Windows.Forms.ToolStripMenuItem fileMenuPrintReferenceSheet;
        private System.Windows.Forms.ToolStripMenuItem fileMenuPrintPlan;
        private System.Windows.Forms.ToolStripMenuItem fileMenuImportForEstimation;
        private System.Windows.Forms.ToolStripMenuItem fileMenuExportForEstimation;
        private System.Windows.Forms.ToolStripMenuItem fileMenuSendPriceRequest;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuNews;
    }
}
