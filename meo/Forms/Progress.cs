/*
 * Keeps at most one modeless progress window in a static field, with static methods to open it,
 * append lines, report errors, hide it, show it again and close it. Every message goes to the log
 * first and reaches the window only while one exists, so callers can report progress without
 * checking for the window. The field is cleared both by CloseP and when the user closes the
 * window, so the next Start builds a new one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace meo.Forms
{
    /// <summary>
    /// Немодальное окно хода загрузки и других долгих действий: список сообщений.
    /// Одно окно на программу; все методы статические. Без открытого окна
    /// сообщения только пишутся в лог.
    /// </summary>
    public class Progress : Form
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Progress));

        /// <summary>
        /// The single shared instance, null while no window is open.
        /// </summary>
        static Progress s_Progress;

        readonly TextBox txtMessages;
        readonly Button btnClose;

        Progress()
        {
            txtMessages = new TextBox();
            txtMessages.Multiline = true;
            txtMessages.ReadOnly = true;
            txtMessages.ScrollBars = ScrollBars.Vertical;
            txtMessages.Dock = DockStyle.Fill;

            btnClose = new Button();
            btnClose.Text = "Закрыть";
            btnClose.Dock = DockStyle.Bottom;
            // The close button goes through CloseP, so the field is cleared together with the
            // window.
            btnClose.Click += (s, e) => CloseP();

            Controls.Add(txtMessages);
            Controls.Add(btnClose);

            ClientSize = new Size(480, 260);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Показывает окно (или берёт уже открытое) с заголовком и первым сообщением.
        /// </summary>
        public static void Start(IWin32Window owner, string title, string message)
        {
            // An existing window is reused: only its title changes, and earlier messages stay in
            // the box.
            if (s_Progress == null)
            {
                s_Progress = new Progress();
            }
            s_Progress.Text = title;
            ShowP(owner);
            ShowMessage(message);
        }

        public static void ShowMessage(string message)
        {
            log.Info(message);
            if (s_Progress != null)
            {
                s_Progress.txtMessages.AppendText(message + Environment.NewLine);
                // Update repaints at once, so new lines appear even while the caller keeps the UI
                // thread busy.
                s_Progress.txtMessages.Update();
            }
        }

        public static void ShowError(IWin32Window owner, string text, Exception exception)
        {
            log.Error(text, exception);
            ShowMessage(text);
            // The box gets only the text; the message box adds the exception message on a second
            // line when there is an exception.
            string message = exception == null ? text : text + Environment.NewLine + exception.Message;
            MessageBox.Show(owner, message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void CloseP()
        {
            if (s_Progress != null)
            {
                Progress p = s_Progress;
                // The field is cleared before Close, so OnFormClosed finds it already null and
                // leaves it alone.
                s_Progress = null;
                p.Close();
                p.Dispose();
            }
        }

        /// <summary>
        /// Runs whether the form is closed by CloseP or by the user. The identity check keeps a
        /// window that is no longer the shared one from clearing the field.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Окно, закрытое пользователем, больше не получает сообщений.
            if (s_Progress == this)
            {
                s_Progress = null;
            }
            base.OnFormClosed(e);
        }

        public static void HideP()
        {
            if (s_Progress != null)
            {
                // Hiding keeps the form and its messages, and ShowP brings the same window back.
                s_Progress.Hide();
            }
        }

        public static void ShowP(IWin32Window owner)
        {
            if (s_Progress != null)
            {
                // The owner is set only when the owner argument is a control on a form other than
                // this window; an owned window stays above its owner.
                Control control = owner as Control;
                Form owner_form = control != null ? control.FindForm() : null;
                if (owner_form != null && owner_form != s_Progress)
                {
                    s_Progress.Owner = owner_form;
                }
                s_Progress.Show();
                s_Progress.Update();
            }
        }
    }
}
