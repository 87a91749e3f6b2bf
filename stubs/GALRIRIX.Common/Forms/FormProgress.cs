// Stand-in for the maker's common library GALRIRIX.Forms: FormProgress, a window that runs a
// LongProcess off the UI thread and shows its messages and progress. The button stops the task
// while it runs (its next ProcessProgress_DoStop answers true); once the task has ended the window
// stays open and the button closes it.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GALRIRIX.Common;

namespace GALRIRIX.Forms
{
    public class FormProgress : Form
    {
        private const int BarMaximum = 1000;

        private readonly LongProcess process;
        private readonly Label lMessage;
        private readonly ProgressBar progressBar;
        private readonly TextBox tbLog;
        private readonly Button bStopClose;

        private Thread worker;
        private bool running;

        /// <summary>
        /// When true every message goes to the log box; otherwise only errors do (the last message
        /// is always shown above the progress bar).
        /// </summary>
        public bool ShowInfoMessages { get; set; }

        public FormProgress(LongProcess process)
        {
            this.process = process;

            Text = "Выполнение";
            ClientSize = new Size(600, 400);
            MinimizeBox = false;

            // Docked controls are laid out from the last added, so the filling log box goes first.
            tbLog = new TextBox();
            tbLog.Multiline = true;
            tbLog.ReadOnly = true;
            tbLog.ScrollBars = ScrollBars.Both;
            tbLog.WordWrap = false;
            tbLog.Dock = DockStyle.Fill;
            Controls.Add(tbLog);

            Panel pButtons = new Panel();
            pButtons.Dock = DockStyle.Bottom;
            pButtons.Height = 40;
            bStopClose = new Button();
            bStopClose.Text = "Остановить";
            bStopClose.Size = new Size(110, 26);
            bStopClose.Location = new Point(pButtons.Width - bStopClose.Width - 10, 7);
            bStopClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            bStopClose.Click += new EventHandler(bStopClose_Click);
            pButtons.Controls.Add(bStopClose);
            Controls.Add(pButtons);

            progressBar = new ProgressBar();
            progressBar.Dock = DockStyle.Top;
            progressBar.Minimum = 0;
            progressBar.Maximum = BarMaximum;
            Controls.Add(progressBar);

            lMessage = new Label();
            lMessage.Dock = DockStyle.Top;
            lMessage.Height = 40;
            lMessage.AutoEllipsis = true;
            Controls.Add(lMessage);

            process.Report += new ProgressReport(process_Report);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            running = true;
            worker = new Thread(new ThreadStart(Run));
            worker.IsBackground = true;
            worker.Start();
        }

        private void Run()
        {
            Exception error = null;
            try
            {
                process.Do();
            }
            catch (Exception ex)
            {
                error = ex;
            }
            BeginInvoke(new MethodInvoker(delegate { Finished(error); }));
        }

        private void Finished(Exception error)
        {
            if (error != null)
                AddLog("Ошибка: " + error.ToString());
            running = false;
            bStopClose.Text = "Закрыть";
            bStopClose.Enabled = true;
        }

        private void process_Report(ProgressKind kind, long max, long current, IMessageBuilder message)
        {
            string text = (message == null) ? null : message.BuildMessage();
            BeginInvoke(new MethodInvoker(delegate { ShowReport(kind, max, current, text); }));
        }

        private void ShowReport(ProgressKind kind, long max, long current, string text)
        {
            long value = (max > 0) ? current * BarMaximum / max : 0;
            if (kind == ProgressKind.Finish && max <= 0) value = BarMaximum;
            progressBar.Value = (int)Math.Max(0, Math.Min(BarMaximum, value));

            if (text == null) return;
            lMessage.Text = text.Trim();
            if (kind == ProgressKind.Error)
                AddLog("Ошибка: " + text);
            else if (ShowInfoMessages)
                AddLog(text);
        }

        private void AddLog(string text)
        {
            tbLog.AppendText(text.Replace("\r\n", "\n").Replace("\n", "\r\n") + "\r\n");
        }

        private void bStopClose_Click(object sender, EventArgs e)
        {
            if (running)
                RequestStop();
            else
                Close();
        }

        private void RequestStop()
        {
            process.RequestStop();
            bStopClose.Text = "Останавливаем..";
            bStopClose.Enabled = false;
        }

        /// <summary>
        /// While the task runs, closing the window asks it to stop instead; the window stays until
        /// the task has ended.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (running)
            {
                e.Cancel = true;
                RequestStop();
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                process.Report -= new ProgressReport(process_Report);
            base.Dispose(disposing);
        }
    }
}
