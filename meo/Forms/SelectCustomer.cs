/*
 * Runs one upload: it gets an authenticated server connection from stored or newly edited
 * settings, shows this dialog so the user can pick a customer, confirms the choice when the dialog
 * closes, and then runs the upload in a progress window. Upload is the entry point. It calls
 * SafePrepareAuthenticatedConnection, then DataLoad on the dialog before ShowDialog, and then
 * DataSave after OK. Status text goes to the shared Progress window, which is hidden while
 * settings are edited and closed before the dialog appears.
 */
using System;
using System.Windows.Forms;
using GALRIRIX.Forms;
using CPW.API;
using System.Web.Services.Protocols;
using System.Text;
using GALRIRIX.Common;
using log4net;
using System.Security.Cryptography.X509Certificates;

namespace meo.Forms
{
    public partial class SelectCustomer : Form
    {
        protected static ILog log = LogManager.GetLogger(typeof(SelectCustomer));
        /// <summary>
        /// Record count used in the closing confirmation. It is set only by DataLoad, so DataLoad
        /// must run before the dialog is shown or the confirmation reports zero.
        /// </summary>
        private int count_records;
        public SelectCustomer()
        {
            InitializeComponent();
            FormHelper.FixFormIcon(this);
        }
        /// <summary>
        /// Stores the count and passes the customer and connection to the embedded control. The
        /// control's result is returned, and Upload shows the dialog only when it is true.
        /// </summary>
        public Boolean DataLoad(Customer customer,
            Connection connection,
            int count_records
            )
        {
            this.count_records = count_records;
            return ucSelectCustomer.DataLoad(customer, connection);
        }

        public void DataSave(UploadOptionsWithInspection options)
        {
            ucSelectCustomer.DataSave(options);
        }

        private void SelectCustomer_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the OK button path is checked here; the window's close box leaves the dialog
            // result Cancel and skips validation (Mono reports a button's close as UserClosing).
            if (DialogResult.OK == DialogResult)
            {
                // When the control rejects the current input, cancelling the close keeps the
                // dialog open so the user can correct it.
                if (!ucSelectCustomer.TryOk())
                {
                    e.Cancel = true;
                    return;
                }

                // Options are built fresh from the control so the confirmation text shows exactly
                // what will be uploaded, along with the record count and the control's connection.
                UploadOptionsWithInspection options = new UploadOptionsWithInspection();
                DataSave(options);
                DialogResult result = MessageBox.Show(options.ToConfirmationText(count_records, ucSelectCustomer.connection), "Внимание!", MessageBoxButtons.YesNo);
                // если выбрано НЕТ,не закрывать форму
                e.Cancel = (DialogResult.No == result);
            }
        }

        /// <summary>
        /// Starts with a line break so the details appear on their own indented lines below the
        /// authentication message. The last line has no trailing break.
        /// </summary>
        private static string CertificateTextForProgress(X509Certificate2 cert)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine();
            text.Append("\t              Субъект: ");
            text.AppendLine(cert.Subject);
            text.Append("\t              Серийный номер: ");
            text.AppendLine(cert.SerialNumber);
            text.Append("\t              Отпечаток: ");
            text.Append(cert.Thumbprint);
            return text.ToString();
        }

        private static bool CheckVersion(CPW.API.Connection connection)
        {
            return true;
        }

        /// <summary>
        /// Shows an error box owned by the caller and returns false when CheckVersion rejects the
        /// connection; otherwise it returns true.
        /// </summary>
        private static bool CheckVersionShowMessage(IWin32Window owner, CPW.API.Connection connection)
        {
            if (!CheckVersion(connection))
            {
                MessageBox.Show(
                    owner,
                    "Программа и сервер несовместимы друг с другом! \r\nВозможно, поможет установка более новой версии программы.",
                    "Ошибка в процессе соединения с сервером",
                    MessageBoxButtons.OK);

                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Returns an authenticated connection, or null when settings stay incomplete, the version
        /// check fails, authentication is refused, or authentication throws.
        /// </summary>
        private static CPW.API.Connection SafePrepareAuthenticatedConnection(IWin32Window owner)
        {
            Settings settings = new Settings();
            Progress.ShowMessage("Читаем настройки соединения с сервером..");
            if (!settings.LoadSettings() || null == settings.Certificate || string.IsNullOrEmpty(settings.UrlService))
            {
                Progress.ShowMessage("В связи с отсутствием необходимых настроек, запрашиваем их..");
                // The progress window is hidden so it does not cover the settings editor, and it
                // is shown again afterwards.
                Progress.HideP();

                settings = ConnectionSettings.EditSettings(settings);
                Progress.ShowP(owner);
            }

            // EditSettings may return null, so both the settings and the certificate are checked
            // again.
            if (null != settings && null != settings.Certificate)
            {
                CPW.API.Connection.OnProgress connectionProgress = new CPW.API.Connection.OnProgress(connection_Progress);
                Progress.ShowMessage("Готовим соединение в соответствии с настройками..");
                CPW.API.Connection connection = settings.PrepareConnectionToOpen(connectionProgress);
                if (CheckVersionShowMessage(owner, connection))
                {
                    bool bhasAutentification = false;
                    // The handler is attached only while authenticating and is removed in finally,
                    // even if Authenticate throws.
                    connection.Progress += connectionProgress;
                    try
                    {
                        Progress.ShowMessage("Запускаем аутентификацию сертификатом" + CertificateTextForProgress(settings.Certificate));
                        Progress.ShowMessage("       {");
                        bhasAutentification = connection.Authenticate(settings.Certificate);
                        Progress.ShowMessage("       }");
                        // A false result from Authenticate gives null here. After an exception the
                        // flag stays false, so the code after the try block also returns null.
                        return bhasAutentification?connection:null;
                    }
                    catch (Exception e)
                    {
                        // The error is reported to the user instead of being rethrown, so Upload
                        // sees only a null connection.
                        Progress.ShowError(owner, "При аутентификации на сервере возникла исключительная ситуация!", e);
                    }
                    finally
                    {
                        connection.Progress -= connectionProgress;
                    }

                    if (!bhasAutentification)
                        return null;

                    return connection;
                }
            }

            return null;
        }

        public static void Upload(IWin32Window owner, UploadPortion portion)
        {
            Progress.ShowMessage("Начинаем подготовку к загрузке данных");

            CPW.API.Connection connection = SafePrepareAuthenticatedConnection(owner);

            // Without a connection the dialog is never shown, and only a status message explains
            // the stop.
            if (null == connection)
            {
                Progress.ShowMessage("Не удаётся соединиться с сервером КриптоВеб!");
                return;
            }

            
            using (SelectCustomer dlg = new SelectCustomer())
            {
                Boolean bResult = dlg.DataLoad(portion.inspection.Customer, connection, portion.records.Count);
                // The progress window is closed after the dialog's data is loaded and before the
                // modal dialog opens.
                Progress.CloseP();
                if(bResult && DialogResult.OK == dlg.ShowDialog(owner))
                {
                    UploadOptionsWithInspection options = new UploadOptionsWithInspection();
                    // The options were already confirmed in FormClosing. They are read again here
                    // from the control, whose selection is unchanged since then.
                    dlg.DataSave(options);

                    portion.options = options;
                    // The inspection chosen in the dialog replaces the portion's inspection data
                    // before the upload starts.
                    portion.inspection.CopyFromSelected(options.inspection);

                    using (FormProgress progress = new FormProgress(new UploadProcess(connection.WhoAmICertificate(), connection, portion)))
                    {
                        progress.ShowInTaskbar = false;
                        progress.ShowInfoMessages = true;
                        progress.StartPosition = FormStartPosition.CenterParent;
                        FormHelper.FixFormIcon(progress);
                        progress.Text = "Загрузка данных о медосмотре в систему КриптоВЕБ";
                        progress.ShowDialog(owner);
                    }
                }
            }
        }


        private static void connection_Progress(string message)
        {
            // The fixed indent places connection messages under the braces written around
            // Authenticate.
            Progress.ShowMessage(@"               " + message);
        }
    }
}
