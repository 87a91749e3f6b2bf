namespace meo.Forms
{
    partial class lookUpCertificate
    {
        /// <summary> 
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.lnkShowCert = new System.Windows.Forms.LinkLabel();
            this.panelCertificate = new System.Windows.Forms.Panel();
            this.lblNotAfter = new System.Windows.Forms.Label();
            this.lblUser = new System.Windows.Forms.Label();
            this.lblClient = new System.Windows.Forms.Label();
            this.lnkSelectCert = new System.Windows.Forms.LinkLabel();
            this.panelCertificate.SuspendLayout();
            this.SuspendLayout();
            // 
            // lnkShowCert
            // 
            this.lnkShowCert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkShowCert.AutoSize = true;
            this.lnkShowCert.Location = new System.Drawing.Point(324, 22);
            this.lnkShowCert.Name = "lnkShowCert";
            this.lnkShowCert.Size = new System.Drawing.Size(78, 13);
            this.lnkShowCert.TabIndex = 18;
            this.lnkShowCert.TabStop = true;
            this.lnkShowCert.Text = "Просмотреть \r";
            this.lnkShowCert.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkShowCert_LinkClicked);
            // 
            // panelCertificate
            // 
            this.panelCertificate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelCertificate.BackColor = System.Drawing.SystemColors.Window;
            this.panelCertificate.Controls.Add(this.lblNotAfter);
            this.panelCertificate.Controls.Add(this.lblUser);
            this.panelCertificate.Controls.Add(this.lblClient);
            this.panelCertificate.Location = new System.Drawing.Point(1, 4);
            this.panelCertificate.Name = "panelCertificate";
            this.panelCertificate.Size = new System.Drawing.Size(317, 34);
            this.panelCertificate.TabIndex = 17;
            // 
            // lblNotAfter
            // 
            this.lblNotAfter.AutoSize = true;
            this.lblNotAfter.Location = new System.Drawing.Point(151, 4);
            this.lblNotAfter.Name = "lblNotAfter";
            this.lblNotAfter.Size = new System.Drawing.Size(0, 13);
            this.lblNotAfter.TabIndex = 2;
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblUser.ForeColor = System.Drawing.Color.Gray;
            this.lblUser.Location = new System.Drawing.Point(6, 18);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(0, 11);
            this.lblUser.TabIndex = 1;
            // 
            // lblClient
            // 
            this.lblClient.AutoSize = true;
            this.lblClient.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblClient.Location = new System.Drawing.Point(5, 4);
            this.lblClient.Name = "lblClient";
            this.lblClient.Size = new System.Drawing.Size(0, 13);
            this.lblClient.TabIndex = 0;
            this.lblClient.SizeChanged += new System.EventHandler(this.lblClient_SizeChanged);
            // 
            // lnkSelectCert
            // 
            this.lnkSelectCert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkSelectCert.AutoSize = true;
            this.lnkSelectCert.Location = new System.Drawing.Point(324, 4);
            this.lnkSelectCert.Name = "lnkSelectCert";
            this.lnkSelectCert.Size = new System.Drawing.Size(57, 13);
            this.lnkSelectCert.TabIndex = 16;
            this.lnkSelectCert.TabStop = true;
            this.lnkSelectCert.Text = "Сменить…";
            this.lnkSelectCert.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkSelectCert_LinkClicked);
            // 
            // lookUpCertificate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lnkShowCert);
            this.Controls.Add(this.panelCertificate);
            this.Controls.Add(this.lnkSelectCert);
            this.Name = "lookUpCertificate";
            this.Size = new System.Drawing.Size(403, 42);
            this.panelCertificate.ResumeLayout(false);
            this.panelCertificate.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Security.Cryptography.X509Certificates.X509Certificate2 certificate;
        private System.Windows.Forms.LinkLabel lnkShowCert;
        private System.Windows.Forms.Panel panelCertificate;
        private System.Windows.Forms.Label lblNotAfter;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.Label lblClient;
        private System.Windows.Forms.LinkLabel lnkSelectCert;
    }
}
