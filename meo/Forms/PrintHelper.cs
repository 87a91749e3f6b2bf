/*
 * Print commands that work through page script: each Print method asks the page to generate a
 * report of one kind. OpenPrintReport then fetches the generated report from the page and passes
 * its content, after ApplyFunctions, to the base PrintHelper to open it. The two steps are
 * separate calls, so a report must be generated before OpenPrintReport reads it.
 */
using System.Windows.Forms;

namespace meo.Forms
{
    class PrintHelper : meo.PrintHelper
    {
        public static void PrintOrder(HtmlDocument doc)
        {
            PrintReport(doc, "order");
        }

        public static void PrintList(HtmlDocument doc)
        {
            PrintReport(doc, "list");
        }

        public static void PrintReferenceSheet(HtmlDocument doc)
        {
            PrintReport(doc, "reference");
        }

        public static void PrintPlan(HtmlDocument doc)
        {
            PrintReport(doc, "plan");
        }

        public static void PrintReferral(HtmlDocument doc)
        {
            PrintReport(doc, "referral");
        }

        /// <summary>
        /// Запрашивает у web-страницы рапорт, сгенерированный ранее, записывает его в файл и открывает для печати.
        /// </summary>
        public static void OpenPrintReport(IWin32Window owner, HtmlDocument doc)
        {
            // Passes one null argument. The result is a script object whose fields are read by
            // name, and a missing field throws.
            object res = doc.InvokeScript("cpw_meo_arm_GetReportToPrint", new object[1]);
            string report = (string)BrowserHelper.GetJSField(res, "report_name");
            string ext = (string)BrowserHelper.GetJSField(res, "report_fname");
            string format = (string)BrowserHelper.GetJSField(res, "format");
            string content = meo.PrintHelper.ApplyFunctions((string)BrowserHelper.GetJSField(res, "content"));
            meo.PrintHelper.OpenGeneratedDocument(report, ext, format, content);
        }

        /// <summary>
        /// Передаёт странице команду создать рапорт.
        /// </summary>
        /// <param name="doc">Браузер, который показал нам страницу с контингентом для печати.</param>
        /// <param name="report_name">Вид рапорта, который нужно создать.</param>
        private static void PrintReport(HtmlDocument doc, string report_name)
        {
            doc.InvokeScript("cpw_meo_arm_GenerateReport", new[] { report_name });
        }
    }
}
