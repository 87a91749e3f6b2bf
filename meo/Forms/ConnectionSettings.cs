/*
 * A modal dialog, laid out in code, for editing a Settings object: the service address, proxy
 * server and port, proxy credentials and a certificate picked with lookUpCertificate. EditSettings
 * creates the form and copies the settings into the controls with DataLoad. Only after OK does it
 * copy them back with DataSave and call SaveSettings; on cancel the object is left as it was and
 * null is returned. The two check boxes enable and disable the dependent proxy fields.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace meo.Forms
{
    /// <summary>
    /// Настройки соединения с сервером КриптоВеб: адрес сервиса, прокси и сертификат.
    /// Изменённые настройки сохраняются в файл настроек.
    /// </summary>
    public class ConnectionSettings : Form
    {
        readonly ComboBox cmbService = new ComboBox();
        readonly CheckBox chkUseProxy = new CheckBox();
        readonly TextBox txtProxyServer = new TextBox();
        readonly TextBox txtProxyPort = new TextBox();
        readonly CheckBox chkAuthorization = new CheckBox();
        readonly TextBox txtProxyUser = new TextBox();
        readonly TextBox txtProxyPassword = new TextBox();
        readonly lookUpCertificate lookUpCertificate = new lookUpCertificate();

        ConnectionSettings()
        {
            Text = "Настройки соединения с КриптоВеб";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(440, 330);

            // Rows are placed top to bottom by advancing y. Each label shares its row's y and is
            // moved down slightly in AddLabel.
            int y = 10;
            AddLabel("Адрес сервиса:", y);
            cmbService.DropDownStyle = ComboBoxStyle.DropDown;
            AddControl(cmbService, 110, y, 320);

            y += 34;
            chkUseProxy.Text = "Использовать прокси-сервер";
            AddControl(chkUseProxy, 10, y, 300);
            y += 28;
            AddLabel("Сервер:", y);
            AddControl(txtProxyServer, 110, y, 200);
            AddLabel("Порт:", y, 320);
            AddControl(txtProxyPort, 360, y, 70);

            y += 30;
            chkAuthorization.Text = "Прокси-сервер требует авторизации";
            AddControl(chkAuthorization, 10, y, 300);
            y += 28;
            AddLabel("Пользователь:", y);
            AddControl(txtProxyUser, 110, y, 320);
            y += 28;
            AddLabel("Пароль:", y);
            txtProxyPassword.UseSystemPasswordChar = true;
            AddControl(txtProxyPassword, 110, y, 320);

            y += 38;
            AddLabel("Сертификат:", y);
            // The certificate control sits 20 pixels below its label and spans nearly the full
            // width.
            lookUpCertificate.Location = new Point(10, y + 20);
            lookUpCertificate.Width = 420;
            Controls.Add(lookUpCertificate);

            // The buttons are placed at fixed points near the bottom of the 330-pixel client area.
            // AcceptButton and CancelButton make Enter and Esc close the dialog with OK and
            // Cancel.
            Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(260, 295) };
            Button btnCancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(350, 295) };
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // Both check boxes call UpdateEnabled, so the dependent fields follow them while the
            // user edits.
            chkUseProxy.CheckedChanged += (s, e) => UpdateEnabled();
            chkAuthorization.CheckedChanged += (s, e) => UpdateEnabled();
        }

        /// <summary>
        /// Places the label 3 pixels below the control's top so that its text lines up roughly with
        /// the control beside it.
        /// </summary>
        void AddLabel(string text, int y, int x = 10)
        {
            Controls.Add(new Label { Text = text, Location = new Point(x, y + 3), AutoSize = true });
        }

        void AddControl(Control control, int x, int y, int width)
        {
            control.Location = new Point(x, y);
            control.Width = width;
            Controls.Add(control);
        }

        void UpdateEnabled()
        {
            // Server, port and the authorization box depend only on the proxy box; user and
            // password need both boxes checked. Example: proxy on with authorization off leaves
            // user and password disabled.
            txtProxyServer.Enabled = txtProxyPort.Enabled = chkAuthorization.Enabled = chkUseProxy.Checked;
            txtProxyUser.Enabled = txtProxyPassword.Enabled = chkUseProxy.Checked && chkAuthorization.Checked;
        }

        void DataLoad(Settings settings)
        {
            // Items are appended rather than replaced, so this runs once per dialog instance.
            cmbService.Items.AddRange(settings.Services);
            cmbService.Text = settings.UrlService;
            chkUseProxy.Checked = settings.IsUseProxy;
            txtProxyServer.Text = settings.ProxyServer;
            txtProxyPort.Text = settings.ProxyPort;
            chkAuthorization.Checked = settings.IsAuthorization;
            txtProxyUser.Text = settings.ProxyUser;
            txtProxyPassword.Text = settings.ProxyPassword;
            lookUpCertificate.DataLoad(settings.Certificate);
            // Called explicitly because setting Checked to the value it already has (false on a
            // new form) raises no CheckedChanged. Without this call the proxy fields would stay
            // enabled.
            UpdateEnabled();
        }

        void DataSave(Settings settings)
        {
            // Address, server and port are trimmed, while the user name and password are stored
            // exactly as typed.
            settings.UrlService = cmbService.Text.Trim();
            // Новый адрес добавляется в список сервисов.
            if (!string.IsNullOrEmpty(settings.UrlService) && !settings.Services.Contains(settings.UrlService))
            {
                // Concat builds a new array with the address last. Contains compares exactly, so
                // an address that differs only in case is added again; an empty address is never
                // added.
                settings.Services = settings.Services.Concat(new[] { settings.UrlService }).ToArray();
            }
            settings.IsUseProxy = chkUseProxy.Checked;
            settings.ProxyServer = txtProxyServer.Text.Trim();
            settings.ProxyPort = txtProxyPort.Text.Trim();
            settings.IsAuthorization = chkAuthorization.Checked;
            settings.ProxyUser = txtProxyUser.Text;
            settings.ProxyPassword = txtProxyPassword.Text;
            settings.Certificate = lookUpCertificate.certificate;
        }

        /// <summary>
        /// Редактирует сохранённые настройки. Вернёт их или null при отмене.
        /// </summary>
        public static Settings EditSettings()
        {
            // Reads the stored settings first, so the dialog starts from what was last saved.
            Settings settings = new Settings();
            settings.LoadSettings();
            return EditSettings(settings);
        }

        /// <summary>
        /// Редактирует настройки и сохраняет их. Вернёт их или null при отмене.
        /// </summary>
        public static Settings EditSettings(Settings settings)
        {
            using (ConnectionSettings dlg = new ConnectionSettings())
            {
                dlg.DataLoad(settings);
                // Shown without an owner. Any result other than OK, including closing the window,
                // discards the edits.
                if (DialogResult.OK != dlg.ShowDialog())
                    return null;
                // DataSave writes into the same object that was passed in, and SaveSettings
                // persists it before it is returned.
                dlg.DataSave(settings);
                settings.SaveSettings();
                return settings;
            }
        }
    }
}
