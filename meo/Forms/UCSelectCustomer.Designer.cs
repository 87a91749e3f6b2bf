namespace meo.Forms
{
    partial class UCSelectCustomer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.rbCreateNewCustomer = new System.Windows.Forms.RadioButton();
            this.rbUseExistedCustomer = new System.Windows.Forms.RadioButton();
            this.lExistedList = new System.Windows.Forms.Label();
            this.lbCustomers = new System.Windows.Forms.ListBox();
            this.lConflictFields = new System.Windows.Forms.Label();
            this.txtConflictFields = new System.Windows.Forms.TextBox();
            this.groupBoxConflictedFields = new System.Windows.Forms.GroupBox();
            this.rbDoNotUpdateFields = new System.Windows.Forms.RadioButton();
            this.rbUpdateFields = new System.Windows.Forms.RadioButton();
            this.lMainTextPrefix = new System.Windows.Forms.Label();
            this.lCustomerNumber = new System.Windows.Forms.Label();
            this.lMainTextPostfix = new System.Windows.Forms.Label();
            this.lMainName = new System.Windows.Forms.Label();
            this.lMainOGRN = new System.Windows.Forms.Label();
            this.lInspection = new System.Windows.Forms.Label();
            this.lInspectionsCountPrefix = new System.Windows.Forms.Label();
            this.lInspectionsCount = new System.Windows.Forms.Label();
            this.lInspectionsCountPostfix = new System.Windows.Forms.Label();
            this.lConnectionInfo = new System.Windows.Forms.Label();
            this.cbCheckExistedRecords = new System.Windows.Forms.CheckBox();
            this.cbUpdateExistedRecords = new System.Windows.Forms.CheckBox();
            this.lCustomersHeader = new System.Windows.Forms.Label();
            this.lboxInspections = new System.Windows.Forms.ListBox();
            this.groupBoxConflictedFields.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbCreateNewCustomer
            // 
            this.rbCreateNewCustomer.AutoSize = true;
            this.rbCreateNewCustomer.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rbCreateNewCustomer.Location = new System.Drawing.Point(3, 50);
            this.rbCreateNewCustomer.Name = "rbCreateNewCustomer";
            this.rbCreateNewCustomer.Size = new System.Drawing.Size(419, 19);
            this.rbCreateNewCustomer.TabIndex = 0;
            this.rbCreateNewCustomer.TabStop = true;
            this.rbCreateNewCustomer.Text = "Создать новую организацию-заказчика (и осмотр для неё)";
            this.rbCreateNewCustomer.UseVisualStyleBackColor = true;
            // 
            // rbUseExistedCustomer
            // 
            this.rbUseExistedCustomer.AutoSize = true;
            this.rbUseExistedCustomer.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rbUseExistedCustomer.Location = new System.Drawing.Point(3, 127);
            this.rbUseExistedCustomer.Name = "rbUseExistedCustomer";
            this.rbUseExistedCustomer.Size = new System.Drawing.Size(387, 19);
            this.rbUseExistedCustomer.TabIndex = 1;
            this.rbUseExistedCustomer.TabStop = true;
            this.rbUseExistedCustomer.Text = "Использовать существующую организацию заказчика:";
            this.rbUseExistedCustomer.UseVisualStyleBackColor = true;
            this.rbUseExistedCustomer.CheckedChanged += new System.EventHandler(this.rbUseExistedCustomer_CheckedChanged);
            // 
            // lExistedList
            // 
            this.lExistedList.AutoSize = true;
            this.lExistedList.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.lExistedList.Location = new System.Drawing.Point(22, 147);
            this.lExistedList.Name = "lExistedList";
            this.lExistedList.Size = new System.Drawing.Size(368, 13);
            this.lExistedList.TabIndex = 2;
            this.lExistedList.Text = "Организации-заказчики из КриптоВеб с тем же Названием или ОГРН:";
            // 
            // lbCustomers
            // 
            this.lbCustomers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbCustomers.Enabled = false;
            this.lbCustomers.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbCustomers.FormattingEnabled = true;
            this.lbCustomers.ItemHeight = 14;
            this.lbCustomers.Location = new System.Drawing.Point(21, 177);
            this.lbCustomers.Name = "lbCustomers";
            this.lbCustomers.Size = new System.Drawing.Size(538, 32);
            this.lbCustomers.TabIndex = 3;
            this.lbCustomers.SelectedIndexChanged += new System.EventHandler(this.lbCustomers_SelectedIndexChanged);
            // 
            // lConflictFields
            // 
            this.lConflictFields.AutoSize = true;
            this.lConflictFields.Enabled = false;
            this.lConflictFields.Location = new System.Drawing.Point(42, 221);
            this.lConflictFields.Name = "lConflictFields";
            this.lConflictFields.Size = new System.Drawing.Size(373, 13);
            this.lConflictFields.TabIndex = 4;
            this.lConflictFields.Text = "Поля, значения которых в файле и в системе КриптоВеб не совпадают:";
            // 
            // txtConflictFields
            // 
            this.txtConflictFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtConflictFields.Enabled = false;
            this.txtConflictFields.Location = new System.Drawing.Point(41, 239);
            this.txtConflictFields.Multiline = true;
            this.txtConflictFields.Name = "txtConflictFields";
            this.txtConflictFields.ReadOnly = true;
            this.txtConflictFields.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtConflictFields.Size = new System.Drawing.Size(518, 47);
            this.txtConflictFields.TabIndex = 5;
            // 
            // groupBoxConflictedFields
            // 
            this.groupBoxConflictedFields.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxConflictedFields.BackColor = System.Drawing.SystemColors.Control;
            this.groupBoxConflictedFields.Controls.Add(this.rbDoNotUpdateFields);
            this.groupBoxConflictedFields.Controls.Add(this.rbUpdateFields);
            this.groupBoxConflictedFields.Enabled = false;
            this.groupBoxConflictedFields.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxConflictedFields.Location = new System.Drawing.Point(60, 297);
            this.groupBoxConflictedFields.Name = "groupBoxConflictedFields";
            this.groupBoxConflictedFields.Size = new System.Drawing.Size(499, 47);
            this.groupBoxConflictedFields.TabIndex = 6;
            this.groupBoxConflictedFields.TabStop = false;
            this.groupBoxConflictedFields.Text = "Что делать с несовпадающими значениями полями:";
            // 
            // rbDoNotUpdateFields
            // 
            this.rbDoNotUpdateFields.AutoSize = true;
            this.rbDoNotUpdateFields.Enabled = false;
            this.rbDoNotUpdateFields.Location = new System.Drawing.Point(202, 19);
            this.rbDoNotUpdateFields.Name = "rbDoNotUpdateFields";
            this.rbDoNotUpdateFields.Size = new System.Drawing.Size(249, 17);
            this.rbDoNotUpdateFields.TabIndex = 1;
            this.rbDoNotUpdateFields.TabStop = true;
            this.rbDoNotUpdateFields.Text = "Оставить значения полей \"как есть в базе\"";
            this.rbDoNotUpdateFields.UseVisualStyleBackColor = true;
            this.rbDoNotUpdateFields.CheckedChanged += new System.EventHandler(this.rbDoNotUpdateFields_CheckedChanged);
            // 
            // rbUpdateFields
            // 
            this.rbUpdateFields.AutoSize = true;
            this.rbUpdateFields.Enabled = false;
            this.rbUpdateFields.Location = new System.Drawing.Point(6, 19);
            this.rbUpdateFields.Name = "rbUpdateFields";
            this.rbUpdateFields.Size = new System.Drawing.Size(190, 17);
            this.rbUpdateFields.TabIndex = 0;
            this.rbUpdateFields.TabStop = true;
            this.rbUpdateFields.Text = "Заменить на значения из файла";
            this.rbUpdateFields.UseVisualStyleBackColor = true;
            this.rbUpdateFields.CheckedChanged += new System.EventHandler(this.rbUpdateFields_CheckedChanged);
            // 
            // lMainTextPrefix
            // 
            this.lMainTextPrefix.AutoSize = true;
            this.lMainTextPrefix.Location = new System.Drawing.Point(19, 79);
            this.lMainTextPrefix.Name = "lMainTextPrefix";
            this.lMainTextPrefix.Size = new System.Drawing.Size(133, 13);
            this.lMainTextPrefix.TabIndex = 7;
            this.lMainTextPrefix.Text = "в вашей базе КриптоВеб";
            // 
            // lCustomerNumber
            // 
            this.lCustomerNumber.AutoSize = true;
            this.lCustomerNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lCustomerNumber.Location = new System.Drawing.Point(159, 79);
            this.lCustomerNumber.Name = "lCustomerNumber";
            this.lCustomerNumber.Size = new System.Drawing.Size(14, 13);
            this.lCustomerNumber.TabIndex = 8;
            this.lCustomerNumber.Text = "0";
            this.lCustomerNumber.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lMainTextPostfix
            // 
            this.lMainTextPostfix.AutoSize = true;
            this.lMainTextPostfix.Location = new System.Drawing.Point(179, 79);
            this.lMainTextPostfix.Name = "lMainTextPostfix";
            this.lMainTextPostfix.Size = new System.Drawing.Size(128, 13);
            this.lMainTextPostfix.TabIndex = 9;
            this.lMainTextPostfix.Text = "вариантов организации";
            // 
            // lMainName
            // 
            this.lMainName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lMainName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lMainName.Location = new System.Drawing.Point(3, 92);
            this.lMainName.Name = "lMainName";
            this.lMainName.Size = new System.Drawing.Size(556, 19);
            this.lMainName.TabIndex = 10;
            this.lMainName.Text = "\"Рога и копыта\"";
            this.lMainName.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lMainOGRN
            // 
            this.lMainOGRN.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lMainOGRN.Location = new System.Drawing.Point(3, 112);
            this.lMainOGRN.Name = "lMainOGRN";
            this.lMainOGRN.Size = new System.Drawing.Size(556, 14);
            this.lMainOGRN.TabIndex = 11;
            this.lMainOGRN.Text = "с ОГРН 101010101010101";
            this.lMainOGRN.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lInspection
            // 
            this.lInspection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lInspection.AutoSize = true;
            this.lInspection.Location = new System.Drawing.Point(42, 356);
            this.lInspection.Name = "lInspection";
            this.lInspection.Size = new System.Drawing.Size(49, 13);
            this.lInspection.TabIndex = 12;
            this.lInspection.Text = "Осмотр:";
            // 
            // lInspectionsCountPrefix
            // 
            this.lInspectionsCountPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lInspectionsCountPrefix.AutoSize = true;
            this.lInspectionsCountPrefix.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lInspectionsCountPrefix.Location = new System.Drawing.Point(97, 356);
            this.lInspectionsCountPrefix.Name = "lInspectionsCountPrefix";
            this.lInspectionsCountPrefix.Size = new System.Drawing.Size(133, 13);
            this.lInspectionsCountPrefix.TabIndex = 14;
            this.lInspectionsCountPrefix.Text = "в вашей базе КриптоВеб";
            // 
            // lInspectionsCount
            // 
            this.lInspectionsCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lInspectionsCount.AutoSize = true;
            this.lInspectionsCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lInspectionsCount.Location = new System.Drawing.Point(237, 356);
            this.lInspectionsCount.Name = "lInspectionsCount";
            this.lInspectionsCount.Size = new System.Drawing.Size(14, 13);
            this.lInspectionsCount.TabIndex = 15;
            this.lInspectionsCount.Text = "0";
            // 
            // lInspectionsCountPostfix
            // 
            this.lInspectionsCountPostfix.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lInspectionsCountPostfix.AutoSize = true;
            this.lInspectionsCountPostfix.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lInspectionsCountPostfix.Location = new System.Drawing.Point(259, 356);
            this.lInspectionsCountPostfix.Name = "lInspectionsCountPostfix";
            this.lInspectionsCountPostfix.Size = new System.Drawing.Size(260, 13);
            this.lInspectionsCountPostfix.TabIndex = 16;
            this.lInspectionsCountPostfix.Text = "осмотров для выбранной организации-заказчика";
            // 
            // lConnectionInfo
            // 
            this.lConnectionInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lConnectionInfo.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.lConnectionInfo.Location = new System.Drawing.Point(3, 0);
            this.lConnectionInfo.Name = "lConnectionInfo";
            this.lConnectionInfo.Size = new System.Drawing.Size(556, 49);
            this.lConnectionInfo.TabIndex = 17;
            this.lConnectionInfo.Text = "Не удалось авторизоваться на сервере и получить информацию об уже существующих объектах";
            this.lConnectionInfo.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cbCheckExistedRecords
            // 
            this.cbCheckExistedRecords.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbCheckExistedRecords.AutoSize = true;
            this.cbCheckExistedRecords.Checked = true;
            this.cbCheckExistedRecords.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCheckExistedRecords.Location = new System.Drawing.Point(60, 416);
            this.cbCheckExistedRecords.Name = "cbCheckExistedRecords";
            this.cbCheckExistedRecords.Size = new System.Drawing.Size(402, 17);
            this.cbCheckExistedRecords.TabIndex = 18;
            this.cbCheckExistedRecords.Text = "Проверять для выбранного осмотра карты по полному совпадению ФИО";
            this.cbCheckExistedRecords.UseVisualStyleBackColor = true;
            this.cbCheckExistedRecords.CheckedChanged += new System.EventHandler(this.cbCheckExistedRecords_CheckedChanged);
            // 
            // cbUpdateExistedRecords
            // 
            this.cbUpdateExistedRecords.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbUpdateExistedRecords.AutoSize = true;
            this.cbUpdateExistedRecords.Location = new System.Drawing.Point(80, 439);
            this.cbUpdateExistedRecords.Name = "cbUpdateExistedRecords";
            this.cbUpdateExistedRecords.Size = new System.Drawing.Size(283, 17);
            this.cbUpdateExistedRecords.TabIndex = 19;
            this.cbUpdateExistedRecords.Text = "Обновлять поля найденных карт полями из файла";
            this.cbUpdateExistedRecords.UseVisualStyleBackColor = true;
            // 
            // lCustomersHeader
            // 
            this.lCustomersHeader.AutoSize = true;
            this.lCustomersHeader.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.lCustomersHeader.Location = new System.Drawing.Point(22, 161);
            this.lCustomersHeader.Name = "lCustomersHeader";
            this.lCustomersHeader.Size = new System.Drawing.Size(161, 13);
            this.lCustomersHeader.TabIndex = 20;
            this.lCustomersHeader.Text = "ОГРН,                        Название";
            // 
            // lboxInspections
            // 
            this.lboxInspections.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lboxInspections.FormattingEnabled = true;
            this.lboxInspections.Location = new System.Drawing.Point(60, 376);
            this.lboxInspections.Name = "lboxInspections";
            this.lboxInspections.Size = new System.Drawing.Size(499, 30);
            this.lboxInspections.TabIndex = 21;
            this.lboxInspections.SelectedIndexChanged += new System.EventHandler(this.lboxInspections_SelectedIndexChanged);
            // 
            // UCSelectCustomer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lboxInspections);
            this.Controls.Add(this.lCustomersHeader);
            this.Controls.Add(this.cbUpdateExistedRecords);
            this.Controls.Add(this.cbCheckExistedRecords);
            this.Controls.Add(this.lConnectionInfo);
            this.Controls.Add(this.lInspectionsCountPostfix);
            this.Controls.Add(this.lInspectionsCount);
            this.Controls.Add(this.lInspectionsCountPrefix);
            this.Controls.Add(this.lInspection);
            this.Controls.Add(this.lMainOGRN);
            this.Controls.Add(this.lMainName);
            this.Controls.Add(this.lMainTextPostfix);
            this.Controls.Add(this.lCustomerNumber);
            this.Controls.Add(this.lMainTextPrefix);
            this.Controls.Add(this.groupBoxConflictedFields);
            this.Controls.Add(this.txtConflictFields);
            this.Controls.Add(this.lConflictFields);
            this.Controls.Add(this.lbCustomers);
            this.Controls.Add(this.lExistedList);
            this.Controls.Add(this.rbUseExistedCustomer);
            this.Controls.Add(this.rbCreateNewCustomer);
            this.Name = "UCSelectCustomer";
            this.Size = new System.Drawing.Size(568, 463);
            this.groupBoxConflictedFields.ResumeLayout(false);
            this.groupBoxConflictedFields.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.RadioButton rbCreateNewCustomer;
        private System.Windows.Forms.RadioButton rbUseExistedCustomer;
        private System.Windows.Forms.Label lExistedList;
        private System.Windows.Forms.ListBox lbCustomers;
        private System.Windows.Forms.Label lConflictFields;
        private System.Windows.Forms.TextBox txtConflictFields;
        private System.Windows.Forms.GroupBox groupBoxConflictedFields;
        private System.Windows.Forms.RadioButton rbDoNotUpdateFields;
        private System.Windows.Forms.RadioButton rbUpdateFields;
        private System.Windows.Forms.Label lMainTextPrefix;
        private System.Windows.Forms.Label lCustomerNumber;
        private System.Windows.Forms.Label lMainTextPostfix;
        private System.Windows.Forms.Label lMainName;
        private System.Windows.Forms.Label lMainOGRN;
        private System.Windows.Forms.Label lInspection;
        private System.Windows.Forms.Label lInspectionsCountPrefix;
        private System.Windows.Forms.Label lInspectionsCount;
        private System.Windows.Forms.Label lInspectionsCountPostfix;
        private System.Windows.Forms.Label lConnectionInfo;
        private System.Windows.Forms.CheckBox cbCheckExistedRecords;
        private System.Windows.Forms.CheckBox cbUpdateExistedRecords;
        private System.Windows.Forms.Label lCustomersHeader;
        private System.Windows.Forms.ListBox lboxInspections;
    }
}
