/*
 * A WPF dialog lists X.509 certificates so the user can pick one, and carries a web service
 * address along with the choice. The caller builds it with an owner window handle and fills it
 * through DataLoad. It can then install the settings callback or switch to one of the two reduced
 * modes, show the window modally, and read the chosen certificate and address back with DataSave.
 * _CurrentCert tracks the list entry for the selected certificate and is shared by DataLoad, the
 * selection handler, the details link and the Settings button. The checkbox handlers refill the
 * list from one of two CPW.Cryptography queries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Windows.Interop;
using CPW;

namespace meo.Forms
{
    /// <summary>
    /// Логика взаимодействия для FormAutentificate.xaml
    /// </summary>
    public partial class FormAutentification : System.Windows.Window
    {
        /// <summary>
        /// Both the address and the certificate are passed by ref so the callee can replace either
        /// one; the handle is this window's, for parenting any UI the callee shows.
        /// </summary>
        public delegate void OpenSettingsConnect(ref String webService, ref X509Certificate2 certificate, IntPtr handle);
        /// <summary>
        /// Stays null until SetDelegateSettingsConnect is called. btnSettings_Click invokes it
        /// without a check, so it must be set unless SetOnlySelectCertificate hides that button.
        /// </summary>
        internal OpenSettingsConnect delegateSettingsConnect = null;

        #region Fields
        /// <summary>
        /// Set by DataLoad when an entry matches the passed certificate and reassigned on every
        /// selection change. It is read by Hyperlink_Click and btnSettings_Click.
        /// </summary>
        private Certificate _CurrentCert = null;
        private Certificate CurrentCert
        {
            get { return _CurrentCert; }
            set { _CurrentCert = value; }
        }
        /// <summary>
        /// Created only in the Loaded handler, when the OK button is hidden.
        /// </summary>
        System.Windows.Forms.Timer timer;
        /// <summary>
        /// Kept unchanged from DataLoad unless the settings callback rewrites it; returned by
        /// DataSave.
        /// </summary>
        private String webService = String.Empty;
        #endregion

        #region Constuctor
        public FormAutentification(IntPtr owner)
        {
            InitializeComponent();
            // Giving a raw handle as Owner lets a non-WPF window own this WPF window, so it stays
            // above that window.
            System.Windows.Interop.WindowInteropHelper interopHelper = new System.Windows.Interop.WindowInteropHelper(this);
            interopHelper.Owner = owner;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Загрузка/выгрузка данных
        /// </summary>
        /// <param name="currentCert"></param>
        /// <param name="certs"></param>
        /// <param name="url"></param>
        public void DataLoad(X509Certificate2 currentCert, IEnumerable<X509Certificate2> certs, string url)
        {
            // The list is cleared first because the checkbox handlers call DataLoad again and
            // would otherwise add the entries twice.
            lvCertificates.Items.Clear();
            webService = url;

            foreach (X509Certificate2 cert in certs)
            {
                Certificate certificate = new Certificate()
                {
                    Client = CertificateInfo.CertificateClientToString(cert),
                    User = CertificateInfo.CertificateUserToString(cert),
                    NotAfter = cert.NotAfter.ToShortDateString(),
                    Cert = cert
                };
                // The cast picks the X509Certificate.Equals overload. That overload returns false
                // for a null argument, so a reload with currentCert null matches nothing.
                if(cert.Equals((X509Certificate)currentCert))
                {
                    // If several certificates are equal, the last matching entry wins.
                    _CurrentCert = certificate;
                }
                lvCertificates.Items.Add(certificate);
            }

            // With currentCert null, as on checkbox reloads, nothing is preselected and OK stays
            // disabled until the user picks an entry.
            if (currentCert != null
                && lvCertificates.Items.Count > 0)
            {
                lvCertificates.SelectedItem = _CurrentCert;
            }
            lvCertificates.Focus();
            ValidateControls();
        }

        /// <summary>
        /// Возврат выбранного сертификата и адреса сервиса
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="url"></param>
        public void DataSave(ref X509Certificate2 cert, ref String url)
        {
            // Expects a selection, because a null item would throw on the next line; OK and
            // double-click close with true only when an entry is selected.
            Certificate item = lvCertificates.SelectedItem as Certificate;
            cert = item.Cert;
            url = webService;
        }

        /// <summary>
        /// Добавление делегата открытия сертификата
        /// </summary>
        /// <param name="d"></param>
        public void SetDelegateSettingsConnect(OpenSettingsConnect d)
        {
            delegateSettingsConnect = d;
        }

        /// <summary>
        /// Только выбор сертификата (пропадает кнопка Settings)
        /// </summary>
        public void SetOnlySelectCertificate()
        {
            // пропадает настройки подключения
            btnSettings.Visibility = Visibility.Hidden;
            // A Hidden button still reserves its layout space, so the Show button simply moves
            // into the Settings button's position.
            btnShowCert.Margin = btnSettings.Margin;
            btnOK.Content = "OK";
            this.Title = "Выбор сертификата";
        }
        /// <summary>
        /// Только просмотр выбранного сертификата. Скрываются все кнопки
        /// и отметка "Инактивные сертификаты",
        /// </summary>
        public void SetOnlyShowSelectedCertificate()
        {
            // The chained assignment hides all five controls with one value.
            btnSettings.Visibility = btnShowCert.Visibility =
                btnOK.Visibility = btnCancel.Visibility = chbInactiveCert.Visibility = System.Windows.Visibility.Hidden;

            this.Title = "Авторизация по выбранному сертификату";

            this.lblText.Content = "Выбранный сертификат";
            this.lvCertificates.IsEnabled = false;
            // The window is cut to end just below the hidden checkbox's slot, for example Top 200
            // and Height 20 give a height of 240.
            this.Height = chbInactiveCert.Margin.Top + 2*chbInactiveCert.Height;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Обработка контролов
        /// </summary>
        private void ValidateControls()
        {
            // Both actions need a selected certificate, so both buttons follow the same condition.
            btnOK.IsEnabled = lvCertificates.SelectedItem != null;
            btnShowCert.IsEnabled = lvCertificates.SelectedItem != null;
        }
        /// <summary>
        /// Закрытие формы
        /// </summary>
        private void CloseForm()
        {
            // WPF allows DialogResult to be set only on a window opened with ShowDialog; the value
            // true tells the caller to read the choice with DataSave.
            this.DialogResult = true;
            this.Close();
        }
        #endregion

        #region Events
        /// <summary>
        /// Открыть сведения о сертификате
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the system certificate viewer for the tracked entry, parented to this window's
            // handle.
            System.Security.Cryptography.X509Certificates.X509Certificate2UI.DisplayCertificate(
                CurrentCert.Cert, new WindowInteropHelper(this).Handle);
        }

        /// <summary>
        /// "двойной щелчок" на ListViewItem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click accepts the selection the same way as OK, but only when an entry is
            // selected.
            if (lvCertificates.SelectedItem != null)
                CloseForm();
        }
        /// <summary>
        /// Ok 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            CloseForm();
        }
        /// <summary>
        /// Выбор сертификата в списке
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvCertificates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnOK.IsEnabled = lvCertificates.SelectedItem != null;
            btnShowCert.IsEnabled = lvCertificates.SelectedItem != null;
            // The tracked entry becomes null when the selection is cleared, for example by
            // Items.Clear in DataLoad.
            CurrentCert = lvCertificates.SelectedItem as Certificate;
            ValidateControls();
        }
        /// <summary>
        /// Закрытие формы кнопкой отмена
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A result of false tells the caller to ignore DataSave.
            DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// Настройки подключения для выбранного сертификата
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // When nothing is selected, null is passed, and the callback may return a certificate
            // anyway.
            X509Certificate2 cert = _CurrentCert != null ? _CurrentCert.Cert : null;
            delegateSettingsConnect(ref webService, ref cert, new WindowInteropHelper(this).Handle);
            if (cert != null)
            {
                // The entry whose certificate equals the returned one gets selected, which fires
                // SelectionChanged and updates the tracked entry. If no entry matches, the
                // selection stays as it was.
                foreach (Certificate item in this.lvCertificates.Items)
                {
                    if (item.Cert.Equals(cert))
                    {
                        this.lvCertificates.SelectedItem = item;
                    }
                }
            }
        }
        /// <summary>
        /// При Загрузке формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormAutentificate_Loaded(object sender, RoutedEventArgs e)
        {
            // In the shown code OK is hidden only by SetOnlyShowSelectedCertificate, so the window
            // then acts as a splash that closes itself.
            if (this.btnOK.Visibility == Visibility.Hidden)
            {
                // A Windows Forms timer raises Tick on the UI thread, so closing the window from
                // the handler needs no dispatching.
                timer = new System.Windows.Forms.Timer();
                timer.Tick += new EventHandler(CloseFormAutentificate);
                timer.Interval = 3000; // 3 сек
                timer.Start();
            }
        }
        /// <summary>
        /// Таймер заставки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseFormAutentificate(Object sender, EventArgs e)
        {
            // The timer is stopped first so that a later tick cannot close the window again.
            timer.Stop();
            this.Close();
        }
        /// <summary>
        /// Отобразить все сертификаты
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chbInactiveCert_Checked(object sender, RoutedEventArgs e)
        {
            // The list is reloaded with a null current certificate, so no entry is preselected
            // after the switch.
            var certs = CPW.Cryptography.Instance.GetPersonalCertificatesWithPrivateKey();
            DataLoad(null, certs, webService);
        }
        /// <summary>
        /// Отобразить только активные сертификаты
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chbInactiveCert_Unchecked(object sender, RoutedEventArgs e)
        {
            var certs = CPW.Cryptography.Instance.GetTrustedPersonalCertificatesWithPrivateKey();
            DataLoad(null, certs, webService);
        }
        #endregion
    }
    #region Struct
    /// <summary>
    /// Данные сертификата
    /// </summary>
    class Certificate
    {
        /// <summary>
        /// Each lvCertificates entry is one of these: three display strings computed in DataLoad,
        /// plus the certificate object that DataSave returns and btnSettings_Click compares.
        /// </summary>
        private String _Client = String.Empty;
        private String _User = String.Empty;
        private String _NotAfter = String.Empty;
        private X509Certificate2 _Cert = null;

        #region Поля для отображения в listview
        public String Client
        {
            get { return _Client; }
            set { _Client = value; }
        }
        public String User
        {
            get { return _User; }
            set { _User = value; }
        }
        public String NotAfter
        {
            get { return _NotAfter; }
            set { _NotAfter = value; }
        }
        #endregion

        /// <summary>
        /// Сертификат
        /// </summary>
        public X509Certificate2 Cert
        {
            get { return _Cert; }
            set { _Cert = value; }
        }
    }
    #endregion
}
