/*
 * Shows one X509 certificate (client, user and expiry date) and lets the user view it or pick
 * another. DataLoad stores the certificate in the public field and fills the labels, then
 * UpdateTextButton syncs the links with it. Picking runs a dialog that writes the new certificate
 * back by reference and feeds it again into DataLoad.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using CPW.Cryptography;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;

namespace meo.Forms
{
    public partial class lookUpCertificate : System.Windows.Forms.UserControl
    {
        public lookUpCertificate()
        {
            InitializeComponent();

            lblClient.Location = new Point(5, 4);
            lblNotAfter.Location = new Point(lblNotAfter.Location.X, 4);
            // Places the user line just under the client name; with the client label 13 pixels
            // high this gives 4 + 13 + 7 - 9 = 15.
            lblUser.Location = new Point(6, lblClient.Location.Y + lblClient.Height + 7 - 9);

            UpdateTextButton();
        }

        public void DataLoad(X509Certificate2 cert)
        {
            certificate = cert;
            // With a null certificate the labels keep their earlier text; only the links change.
            if (cert != null)
            {
                lblNotAfter.Text = string.Format("(срок действия до {0})", certificate.NotAfter.ToShortDateString());
                lblClient.Text = CertificateInfo.CertificateClientToString(cert);
                lblUser.Text = CertificateInfo.CertificateUserToString(cert);
            }
            UpdateTextButton();
        }

        private void UpdateTextButton()
        {
            lnkSelectCert.Text = certificate == null ? "Выбрать…" : "Сменить…";
            lnkShowCert.Enabled = certificate != null;
        }

        /// <summary>
        /// Each call adds the handler again, and one DataLoad can raise it up to three times, once
        /// per label whose text changes.
        /// </summary>
        public void SetSomethingChanged(EventHandler SomethingChanged)
        {
            lblClient.TextChanged += SomethingChanged;
            lblUser.TextChanged += SomethingChanged;
            lblNotAfter.TextChanged += SomethingChanged;
        }

        #region #### Events

        private void lblClient_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the expiry text right after the auto-sized client name.
            lblNotAfter.Location = new Point(lblClient.Location.X + lblClient.Width, lblNotAfter.Location.Y);
        }

        private void lnkShowCert_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2UI.DisplayCertificate(certificate, this.Handle);
        }

        private void lnkSelectCert_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            IEnumerable<X509Certificate2> cers = Instance.GetPersonalCertificatesWithPrivateKey();
            FormAutentification frm = new FormAutentification(Handle);
            frm.DataLoad(certificate, cers, string.Empty);
            frm.SetOnlySelectCertificate();
            frm.ShowDialog();
            // The chosen certificate is copied back only when the result is true.
            if (frm.DialogResult.Value)
            {
                string temp_stat = "";
                frm.DataSave(ref certificate,ref temp_stat);
                DataLoad(certificate);
            }
        }

        #endregion
    }
}
