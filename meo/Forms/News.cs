/*
 * A read-only dialog that lists news articles, ordered by number, in one scrolling text box,
 * together with a helper that gives the highest article number. ShowModal opens no window when
 * there is nothing to show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace meo.Forms
{
    /// <summary>
    /// Окно новостей программы, полученных от meomarket.
    /// </summary>
    public class News : Form
    {
        /// <summary>
        /// Новость, как её присылает meomarket (поле "articles" ответа).
        /// </summary>
        public class Article
        {
            public int number;
            public string date;
            public string title;
            public string text;
        }

        /// <summary>
        /// Each article becomes a block: date and title on one line, the text below, then a blank
        /// line. Example: with articles numbered 7 and 3, number 3 appears first.
        /// </summary>
        News(List<Article> articles)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Article a in articles.OrderBy(a => a.number))
            {
                sb.AppendFormat("{0}  {1}", a.date, a.title);
                sb.AppendLine();
                sb.AppendLine(a.text);
                sb.AppendLine();
            }

            TextBox txtNews = new TextBox();
            txtNews.Multiline = true;
            txtNews.ReadOnly = true;
            txtNews.ScrollBars = ScrollBars.Vertical;
            txtNews.Dock = DockStyle.Fill;
            txtNews.Text = sb.ToString();

            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Dock = DockStyle.Bottom;

            Controls.Add(txtNews);
            Controls.Add(btnOk);
            AcceptButton = btnOk;

            Text = "Новости программы";
            ClientSize = new Size(560, 360);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Показывает новости; без новостей окно не открывается.
        /// </summary>
        public static void ShowModal(IWin32Window owner, List<Article> articles)
        {
            // A null or empty list opens no window at all.
            if (articles == null || articles.Count == 0)
                return;
            using (News dlg = new News(articles))
            {
                dlg.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Наибольший номер среди новостей, 0 без новостей.
        /// </summary>
        public static int MaxMessageNumber(List<Article> articles)
        {
            // Example: numbers 3, 7 and 5 give 7. A null or empty list gives 0 rather than letting
            // Max throw on an empty sequence.
            if (articles == null || articles.Count == 0)
                return 0;
            return articles.Max(a => a.number);
        }
    }
}
