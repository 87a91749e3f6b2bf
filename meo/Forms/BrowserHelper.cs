/*
 * Static helpers let the WinForms host drive the page shown in the embedded browser. They place
 * menus against page elements, attach click handlers to page links and set their text, inject
 * scripts, call page functions and read fields of script objects by late binding. When the
 * document is complete, they also open the file the host starts with. Link setup is retried:
 * AsyncSetLinkParams tries at once and, if the link is not in the document yet, polls every 200 ms
 * with a WinForms timer until the link appears, then stops the timer.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Reflection;
using log4net;

namespace meo.Forms
{
    class BrowserHelper
    {
        private static ILog log = LogManager.GetLogger(typeof(BrowserHelper));

        const string UploadLinkText = "Загрузить в КриптоВеб";
        const string ExportLinkText = "Подготовить файл заказа на осмотр";

        /// <summary>
        /// Returns the bottom-left corner of the element in page coordinates, so a menu opened
        /// there sits just under the element.
        /// </summary>
        public static Point GetLinkPointForMenu(HtmlElement element)
        {
            var rect = GetAbsoluteRectangle(element);
            return new Point(rect.Left, rect.Bottom);
        }

        /// <summary>
        /// Adds the OffsetRectangle of each offset parent, up to but not including BODY, to the
        /// element's own rectangle; e.g. an element at (5,10) inside a parent at (100,200) yields a
        /// rectangle at (105,210) of the element's own size.
        /// </summary>
        public static Rectangle GetAbsoluteRectangle(HtmlElement element)
        {
            var result = element.OffsetRectangle;
            // Mono wraps a missing offset parent instead of returning null, so the walk stops at the body.
            for( var offset = element.OffsetParent; offset != null && offset.TagName != "BODY"; offset = offset.OffsetParent )
            {
                result.Offset( offset.OffsetRectangle.Left, offset.OffsetRectangle.Top );
            }
            return result;
        }

        /// <summary>
        /// Removing before adding keeps a single subscription when the same link is set up again,
        /// e.g. on repeated updates, so one click never runs the handler twice.
        /// </summary>
        public static void SafeSetLinkHandler(HtmlElement link, HtmlElementEventHandler handler)
        {
            link.Click -= handler;
            link.Click += handler;
        }

        /// <summary>
        /// Appends to the first element found by the head lookup, so the document must have a head
        /// element.
        /// </summary>
        public static void LoadJavascriptFromFile(string extension_file_path, HtmlDocument document)
        {
            var heads = document.GetElementsByTagName("head");
            var scriptEl = document.CreateElement("script");
            scriptEl.SetAttribute("type", "text/javascript");
            scriptEl.SetAttribute("src", extension_file_path);
            heads[0].AppendChild(scriptEl);
        }

        /// <summary>
        /// Chosen anew at each call from Settings.CanUpload, so the text follows a change of that
        /// setting on the next link update.
        /// </summary>
        public static string LargeLinkText() { return Settings.CanUpload ? UploadLinkText: ExportLinkText; }

        /// <summary>
        /// Keeps the document, id, text builder and handler together, so a timer tick can repeat
        /// the same attempt later.
        /// </summary>
        internal class AsyncLinkParamsSetter
        {
            HtmlDocument document;
            string id;
            Func<string> build_text;
            HtmlElementEventHandler click_handler;

            /// <summary>
            /// The sender is the timer started by AsyncSetLinkParams; TrySetLinkParams stops it
            /// once the link exists.
            /// </summary>
            public void onLinkSetTimer(Object sender, EventArgs e)
            {
                TrySetLinkParams((Timer)sender);
            }

            internal AsyncLinkParamsSetter(HtmlDocument doc, string id, Func<string> build_text, HtmlElementEventHandler click_handler )
            { this.document = doc; this.id = id; this.build_text = build_text; this.click_handler = click_handler; }

            /// <summary>
            /// Looks the link up by id in document.Links and returns false with no side effects
            /// when it is absent, so the caller can retry. On success it stops the timer (null on a
            /// direct call), rebinds the click handler and sets the text from build_text.
            /// </summary>
            internal bool TrySetLinkParams( Timer t)
            {
                var link = document.Links[id];
                if (null == link)
                    return false;
                if (null != t)
                    t.Stop();
                SafeSetLinkHandler(link, click_handler);
                string title = build_text();
                link.InnerText = title;
                return true;
            }
        }

        /// <summary>
        /// Uses LargeLinkText as the link text.
        /// </summary>
        public static void AsyncSetLinkParams(HtmlDocument doc, string id, HtmlElementEventHandler click_handler ) { BrowserHelper.AsyncSetLinkParams(doc, id, click_handler, null); }

        /// <summary>
        /// Does nothing for a null document; otherwise asks the page to set its menu title, then
        /// sets up the main large link, retrying until it exists.
        /// </summary>
        public static void UpdateLargeLink(HtmlDocument doc, HtmlElementEventHandler click_handler)
        {
            if (null != doc)
            {
                doc.InvokeScript("setContentMenuTitle", new string[] { "Здесь будет часто употребимая команда" });
                AsyncSetLinkParams(doc, "cpw-meo-arm-main-menu-large-link", click_handler);
            }
        }
        /// <summary>
        /// Makes a single attempt with no timer, so nothing changes if the large link is not in the
        /// document yet; a null build_text falls back to LargeLinkText.
        /// </summary>
        public static void AsyncUpdateLinkParams(HtmlDocument doc, HtmlElementEventHandler click_handler, Func<string> build_text)
        {
            if (doc != null)
            {
                var sa = new AsyncLinkParamsSetter(doc, "cpw-meo-arm-main-menu-large-link", (build_text != null ? build_text : LargeLinkText), click_handler);
                sa.TrySetLinkParams(null);
            }
        }
        public static void AsyncSetLinkParams(HtmlDocument doc, string id, HtmlElementEventHandler click_handler, Func<string> build_text)
        {
            log.Debug("AsyncSetLinkParams {");
            var sa = new AsyncLinkParamsSetter(doc, id, (build_text != null ? build_text : LargeLinkText), click_handler);

            // When the link is missing, a 200 ms timer calls TrySetLinkParams through
            // onLinkSetTimer until it succeeds and stops the timer.
            if (!sa.TrySetLinkParams(null))
            {
                Timer t = new Timer() { Interval = 200 };
                t.Tick += new EventHandler( sa.onLinkSetTimer );
                log.Debug("AsyncSetLinkParams timer.Start()");
                t.Start();
            }
            log.Debug("AsyncSetLinkParams }");
        }

        /// <summary>
        /// Takes the explicit file, else the first recent file, else none. file_to_open is cleared
        /// through ref so a later document-complete event does not open it again. An empty choice
        /// starts a new document. Otherwise the extension selects open (.meo) or import (.mee,
        /// .mec), and any other extension shows an error.
        /// </summary>
        public static void LoadContentOnDocumentComplete(System.Windows.Forms.IWin32Window owner, IModel content, ref string file_to_open)
        {
            var argument = file_to_open != null ? file_to_open : FileHelper.LoadRecent().FirstOrDefault();
            file_to_open = null;
            if (string.IsNullOrEmpty(argument))
            {
                Progress.ShowMessage("Начинаем новый файл..");
                content.New();
            }
            else
            {
                Progress.ShowMessage(string.Format("{{ Открываем файл\r\n \"{0}\"..", argument));
                // Path.GetExtension keeps the dot and the letter case, so "A.MEO" gives ".MEO" and
                // reaches the default branch.
                switch (Path.GetExtension(argument))
                {
                    case ".meo":
                        content.Open(argument);
                        break;
                    case ".mee":
                        FileHelper.ImportFromMee(owner, content, argument);
                        break;
                    case ".mec":
                        FileHelper.ImportFromMec(owner, content, argument);
                        break;
                    default:
                        Progress.ShowError(owner, string.Format("Неизвестное разрешения файла\r\n\"{0}\"", argument), null);
                        break;
                }
            }
            Progress.ShowMessage("} Загрузили файл.");
            Progress.CloseP();
        }

        /// <summary>
        /// Reads a named property of a script object returned by the page through late-bound
        /// InvokeMember. A missing field throws; ExternalHelper.ajax catches this for the headers
        /// object.
        /// </summary>
        public static Object GetJSField(Object js_res, string field_name)
        {
            return js_res.GetType().InvokeMember(field_name, BindingFlags.GetProperty, null, js_res, new object[0]);
        }

        /// <summary>
        /// The page sends the price request with its own script function.
        /// </summary>
        public static void SendPriceRequest(HtmlDocument doc)
        { doc.InvokeScript("cpw_meo_arm_SendPriceRequest"); }
    }
}
