// Stand-in for the browser engine that Mono's WebBrowser loads when MONO_BROWSER_ENGINE=webkit
// (Mono.WebBrowser.Manager creates Mono.WebKit.WebBrowser from the assembly "mono-webkit"). It
// loads a page from its file URL, runs its scripts, shows it plainly inside the control and raises
// LoadStarted, LoadCommited and LoadFinished, from which WinForms raises Navigating, Navigated and
// DocumentCompleted.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
#pragma warning disable 67
    public class WebBrowser : IWebBrowser
    {
        Control host;
        PageView view;
        Document document;
        string url;
        bool initialized;
        bool offline;
        bool renderPending;
        bool loaded;
        readonly Navigation navigation;

        internal ScriptHost Script { get; private set; }

        public WebBrowser()
        {
            navigation = new Navigation(this);
        }

        #region IWebBrowser

        public bool Load(IntPtr handle, int width, int height)
        {
            host = Control.FromHandle(handle);
            if (host == null) return false;
            view = new PageView();
            host.Controls.Add(view);
            initialized = true;
            return true;
        }

        public void Shutdown()
        {
            if (Script != null) Script.Stop();
        }

        public void Activate() { }
        public void Deactivate() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }

        public void Resize(int width, int height)
        {
            if (document != null) ScheduleRender();
        }

        public void ExecuteScript(string script)
        {
            if (Script != null) Script.Execute(script);
        }

        public void Render(byte[] data) { throw new NotImplementedException(); }
        public void Render(string html) { throw new NotImplementedException(); }
        public void Render(string html, string uri, string contentType) { throw new NotImplementedException(); }

        public IDocument Document { get { return document; } }
        public bool Initialized { get { return initialized; } }
        public INavigation Navigation { get { return navigation; } }
        public bool Offline { get { return offline; } set { offline = value; } }
        public IWindow Window { get { return null; } }

        public event AlertEventHandler Alert;
        public event ContextMenuEventHandler ContextMenuShown;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event EventHandler Focus;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event LoadCommitedEventHandler LoadCommited;
        public event LoadFinishedEventHandler LoadFinished;
        public event LoadStartedEventHandler LoadStarted;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event NavigationRequestedEventHandler NavigationRequested;
        public event ProgressChangedEventHandler ProgressChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event StatusChangedEventHandler StatusChanged;

        #endregion

        #region loading

        // WebBrowser.Navigate returns at once; the page loads from the message loop.
        internal void Go(string address)
        {
            Post(() => LoadPage(address));
        }

        internal void Reload()
        {
            if (url != null) Go(url);
        }

        // WebBrowser.Refresh() asks for "reload if expired"; WinForms calls it from OnEnabledChanged,
        // i.e. whenever a modal dialog disables and re-enables the form, after dropping its
        // HtmlDocument. A file page never expires: it is kept with its script state, and only its
        // completion is reported again, at once, so WinForms takes the document back.
        internal void Reload(ReloadOption option)
        {
            if (option != ReloadOption.None) Reload();
            else if (loaded && LoadFinished != null) LoadFinished(this, new LoadFinishedEventArgs(url));
        }

        void LoadPage(string address)
        {
            var started = new LoadStartedEventArgs(address, "");
            if (LoadStarted != null) LoadStarted(this, started);
            if (started.Cancel) return;

            if (Script != null) Script.Stop();
            loaded = false;
            url = address;
            document = new Document(this, address);
            if (LoadCommited != null) LoadCommited(this, new LoadCommitedEventArgs(address));

            string html;
            try
            {
                var uri = new Uri(address);
                html = uri.IsFile ? File.ReadAllText(uri.LocalPath, Encoding.UTF8) : "";
            }
            catch (System.Exception ex)
            {
                // As a browser does, an error page; the load still completes.
                html = "<html><head></head><body><p>" + System.Security.SecurityElement.Escape(ex.Message) + "</p></body></html>";
            }
            HtmlParser.Parse(html, document);
            document.parsing = false;

            Script = new ScriptHost(this, document);
            Script.RunParsed();

            renderPending = false;
            view.Show(document);
            loaded = true;
            if (LoadFinished != null) LoadFinished(this, new LoadFinishedEventArgs(address));
        }

        // A script src relative to the page.
        internal string LocalPath(string src)
        {
            return new Uri(new Uri(url), src).LocalPath;
        }

        internal object ObjectForScripting
        {
            get
            {
                var wb = host as System.Windows.Forms.WebBrowser;
                return wb != null ? wb.ObjectForScripting : null;
            }
        }

        internal void Post(Action action)
        {
            host.BeginInvoke((MethodInvoker)(() => action()));
        }

        internal void RaiseAlert(string text)
        {
            var e = new AlertEventArgs { Type = DialogType.Alert, Title = "", Text = text };
            if (Alert != null) Alert(this, e);
        }

        #endregion

        #region showing the page

        // DOM changes re-render once the current call is over.
        internal void ScheduleRender()
        {
            if (renderPending || document == null) return;
            renderPending = true;
            Post(() =>
            {
                if (!renderPending) return;
                renderPending = false;
                view.Show(document);
            });
        }

        // Offsets are read from the rendered page, so changes made so far are rendered first.
        internal void EnsureLayout()
        {
            if (!renderPending) return;
            renderPending = false;
            view.Show(document);
        }

        internal Point ScrollOffset { get { return view.AutoScrollPosition; } }

        #endregion
    }
#pragma warning restore 67

    class Navigation : INavigation
    {
        readonly WebBrowser browser;
        public Navigation(WebBrowser browser) { this.browser = browser; }

        public void Go(string url) { browser.Go(url); }
        public void Go(string url, LoadFlags flags) { browser.Go(url); }
        public void Reload() { browser.Reload(); }
        public void Reload(ReloadOption option) { browser.Reload(option); }

        public bool Back() { throw new NotImplementedException(); }
        public bool Forward() { throw new NotImplementedException(); }
        public void Go(int index) { throw new NotImplementedException(); }
        public void Go(int index, bool relative) { throw new NotImplementedException(); }
        public void Home() { throw new NotImplementedException(); }
        public void Stop() { throw new NotImplementedException(); }
        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { return 0; } }
    }
}
