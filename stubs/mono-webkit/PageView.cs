// Stand-in for the browser engine that Mono's WebBrowser loads when MONO_BROWSER_ENGINE=webkit:
// shows the page plainly inside the WebBrowser control. No CSS: text flows top to bottom (blocks
// start new lines, tables get aligned columns); text goes into Labels (lines sharing a column are
// one Label), each link is a LinkLabel whose click is the element's click. Elements remember where
// they were put, for their offsets.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Mono.WebKit
{
    class PageView : Panel
    {
        const int PageMargin = 8, CellPad = 10, MaxColumn = 360, Indent = 16;
        static readonly HashSet<string> NotShown = new HashSet<string> { "head", "script", "style", "title", "meta", "link" };
        /// <summary>
        /// Only these tags start new lines. A browser also treats h4 to h6, pre, blockquote,
        /// section, dl, address and similar elements as blocks; here they flow inline in the
        /// surrounding font.
        /// </summary>
        static readonly HashSet<string> Blocks = new HashSet<string> { "html", "body", "div", "p", "h1", "h2", "h3", "ul", "ol", "li", "tr", "form" };

        class Run { public int X, Y, W, H; public string Text; public Font Font; public Element Link; }
        class Flow { public int Left, Width, X, Y, LineH; public bool Empty { get { return X == Left; } } }

        readonly Font normal, bold, h1, h2, h3;
        readonly Dictionary<Font, int> lineHeights = new Dictionary<Font, int>();
        readonly Dictionary<Font, int> spaceWidths = new Dictionary<Font, int>();
        readonly List<Label> labels = new List<Label>();
        readonly List<LinkLabel> links = new List<LinkLabel>();
        List<Run> runs;

        public PageView()
        {
            Dock = DockStyle.Fill;
            AutoScroll = true;
            BackColor = Color.White;
            var family = SystemFonts.DefaultFont.FontFamily;
            normal = new Font(family, 9f);
            bold = new Font(family, 9f, FontStyle.Bold);
            h1 = new Font(family, 14f, FontStyle.Bold);
            h2 = new Font(family, 12f, FontStyle.Bold);
            h3 = new Font(family, 10f, FontStyle.Bold);
        }

        public void Show(Document doc)
        {
            foreach (var e in doc.Descendants()) { e.control = null; e.layout = Rectangle.Empty; }
            runs = new List<Run>();
            int width = Math.Max(200, ClientSize.Width - 2 * PageMargin - SystemInformation.VerticalScrollBarWidth);
            var f = new Flow { Left = PageMargin, Width = width, X = PageMargin, Y = PageMargin };
            var body = doc.Body as Element;
            if (body != null && !body.Hidden) Children(body, f, normal);
            NewLine(f);
            Place();
        }

        #region layout

        void Children(Element e, Flow f, Font font)
        {
            foreach (var c in e.children.ToList())
                Walk(c, f, font);
        }

        void Walk(Node n, Flow f, Font font)
        {
            var t = n as TextNode;
            if (t != null) { AddText(f, t.text, font); return; }
            var e = (Element)n;
            if (NotShown.Contains(e.tag) || e.Hidden)
            {
                e.layout = new Rectangle(f.X, f.Y, 0, 0);
                return;
            }
            int sx = f.X, sy = f.Y;
            switch (e.tag)
            {
                case "br":
                    if (f.Empty) f.Y += LineHeight(font); else NewLine(f);
                    return;
                case "a":
                    AddLink(f, e, font);
                    return;
                case "table":
                    NewLine(f);
                    Table(e, f, font);
                    return;
                // Only b and strong change the font. A browser also shows i and em in italics and
                // h4 to h6 in bold; here they keep the surrounding font.
                case "b":
                case "strong":
                    Children(e, f, font == normal ? bold : font);
                    break;
                // img and input have no children, so they draw nothing here. A browser shows the
                // image and draws the form control.
                default:
                    if (Blocks.Contains(e.tag))
                    {
                        Block(e, f, font);
                        return;
                    }
                    Children(e, f, font);
                    break;
            }
            e.layout = f.Y == sy
                ? new Rectangle(sx, sy, f.X - sx, Math.Max(f.LineH, LineHeight(font)))
                : new Rectangle(f.Left, sy, f.Width, f.Y - sy + f.LineH);
        }

        void Block(Element e, Flow f, Font font)
        {
            NewLine(f);
            int gap = 0;
            switch (e.tag)
            {
                case "h1": font = h1; gap = 6; break;
                case "h2": font = h2; gap = 6; break;
                case "h3": font = h3; gap = 4; break;
                case "p": gap = 4; break;
            }
            f.Y += gap;
            int top = f.Y, left = f.Left, width = f.Width;
            if (e.tag == "li")
            {
                // Every li gets a bullet, ol items included. A browser numbers the items of an ol.
                AddRun(f, "\u2022 ", font, null, Measure("\u2022 ", font));
                f.Left = f.X;
                f.Width = width - (f.X - left);
            }
            else if (e.tag == "ul" || e.tag == "ol")
            {
                f.Left += Indent;
                f.Width -= Indent;
                f.X = f.Left;
            }
            Children(e, f, font);
            NewLine(f);
            f.Left = left;
            f.Width = width;
            f.X = left;
            e.layout = new Rectangle(left, top, width, f.Y - top);
            f.Y += gap;
        }

        void Table(Element table, Flow f, Font font)
        {
            var rows = new List<Element>();
            foreach (var c in table.children.OfType<Element>())
            {
                if (c.tag == "tr") rows.Add(c);
                else if (c.tag == "thead" || c.tag == "tbody" || c.tag == "tfoot")
                    rows.AddRange(c.children.OfType<Element>().Where(r => r.tag == "tr"));
            }
            // Cells are laid out one per column in order: colspan and rowspan are ignored, unlike
            // in a browser, so a spanning cell widens only its own column.
            var cells = rows.Select(r => r.children.OfType<Element>().Where(c => c.tag == "td" || c.tag == "th").ToList()).ToList();
            int cols = cells.Count == 0 ? 0 : cells.Max(r => r.Count);
            var colW = new int[cols];
            for (int r = 0; r < rows.Count; r++)
            {
                if (rows[r].Hidden) continue;
                for (int i = 0; i < cells[r].Count; i++)
                {
                    var cell = cells[r][i];
                    if (cell.Hidden) continue;
                    int w = Measure(Collapse(cell.TextContent).Trim(), CellFont(cell, font)) + CellPad;
                    colW[i] = Math.Max(colW[i], Math.Min(w, MaxColumn));
                }
            }
            for (int i = 0; i < cols; i++) colW[i] = Math.Max(colW[i], CellPad + 6);

            int x0 = f.Left, top = f.Y;
            for (int r = 0; r < rows.Count; r++)
            {
                var row = rows[r];
                if (row.Hidden) { row.layout = new Rectangle(x0, f.Y, 0, 0); continue; }
                int rowY = f.Y, rowH = LineHeight(font), cx = x0;
                for (int i = 0; i < cells[r].Count; i++)
                {
                    var cell = cells[r][i];
                    var sub = new Flow { Left = cx, Width = colW[i] - CellPad, X = cx, Y = rowY };
                    if (!cell.Hidden)
                    {
                        Children(cell, sub, CellFont(cell, font));
                        NewLine(sub);
                    }
                    cell.layout = new Rectangle(cx, rowY, colW[i], sub.Y - rowY);
                    rowH = Math.Max(rowH, sub.Y - rowY);
                    cx += colW[i];
                }
                row.layout = new Rectangle(x0, rowY, cx - x0, rowH);
                f.Y = rowY + rowH;
            }
            table.layout = new Rectangle(x0, top, colW.Sum(), f.Y - top);
            f.X = f.Left;
            f.LineH = 0;
        }

        Font CellFont(Element cell, Font font)
        {
            return cell.tag == "th" && font == normal ? bold : font;
        }

        void AddText(Flow f, string raw, Font font)
        {
            // Whitespace is always collapsed, including inside pre. A browser keeps the spaces and
            // line breaks of pre as written.
            string s = Collapse(raw);
            if (f.Empty) s = s.TrimStart(' ');
            if (s.Length == 0) return;
            int avail = f.Left + f.Width - f.X;
            int w = Measure(s, font);
            if (w <= avail) { AddRun(f, s, font, null, w); return; }

            // Word wrap.
            var line = new StringBuilder();
            foreach (var word in Words(s))
            {
                string candidate = line + word;
                if (Measure(candidate.TrimEnd(' '), font) <= avail || (line.Length == 0 && f.Empty))
                {
                    line.Append(word);
                    continue;
                }
                if (line.Length > 0)
                    AddRun(f, line.ToString(), font, null, Measure(line.ToString(), font));
                NewLine(f);
                avail = f.Width;
                line.Clear();
                line.Append(word.TrimStart(' '));
            }
            if (line.Length > 0)
                AddRun(f, line.ToString(), font, null, Measure(line.ToString(), font));
        }

        static IEnumerable<string> Words(string s)
        {
            int start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == ' ' && (i + 1 == s.Length || s[i + 1] != ' '))
                {
                    yield return s.Substring(start, i + 1 - start);
                    start = i + 1;
                }
            }
            if (start < s.Length) yield return s.Substring(start);
        }

        void AddLink(Flow f, Element e, Font font)
        {
            string text = Collapse(e.TextContent).Trim();
            if (text.Length == 0) { e.layout = new Rectangle(f.X, f.Y, 0, 0); return; }
            // A link is placed as one unbroken piece, moved whole to the next line when it does
            // not fit, and shown in one font. A browser wraps link text like other text and styles
            // the elements inside it.
            int w = Measure(text, font) + 2;
            if (w > f.Left + f.Width - f.X && !f.Empty) NewLine(f);
            var run = AddRun(f, text, font, e, w);
            e.layout = new Rectangle(run.X, run.Y, run.W, run.H);
        }

        Run AddRun(Flow f, string text, Font font, Element link, int w)
        {
            int h = LineHeight(font);
            var last = runs.Count > 0 ? runs[runs.Count - 1] : null;
            Run run;
            if (link == null && last != null && last.Link == null && last.Font == font && last.Y == f.Y && last.X + last.W == f.X)
            {
                run = last;
                run.Text += text;
                run.W += w;
            }
            else
            {
                run = new Run { X = f.X, Y = f.Y, W = w, H = h, Text = text, Font = font, Link = link };
                runs.Add(run);
            }
            f.X += w;
            f.LineH = Math.Max(f.LineH, h);
            return run;
        }

        static void NewLine(Flow f)
        {
            if (!f.Empty) f.Y += f.LineH;
            f.X = f.Left;
            f.LineH = 0;
        }

        static string Collapse(string s)
        {
            var sb = new StringBuilder(s.Length);
            bool space = false;
            foreach (char c in s)
            {
                if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
                {
                    if (!space) sb.Append(' ');
                    space = true;
                }
                else
                {
                    sb.Append(c);
                    space = false;
                }
            }
            return sb.ToString();
        }

        const TextFormatFlags Flags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;

        int Measure(string s, Font font)
        {
            string trimmed = s.TrimEnd(' ');
            int w = trimmed.Length == 0 ? 0 : TextRenderer.MeasureText(trimmed, font, Size.Empty, Flags).Width;
            return w + (s.Length - trimmed.Length) * SpaceWidth(font);
        }

        int SpaceWidth(Font font)
        {
            int w;
            if (!spaceWidths.TryGetValue(font, out w))
            {
                w = Math.Max(2, TextRenderer.MeasureText("x x", font, Size.Empty, Flags).Width
                                - TextRenderer.MeasureText("xx", font, Size.Empty, Flags).Width);
                spaceWidths[font] = w;
            }
            return w;
        }

        // The advance from one line to the next as a multi-line Label draws it.
        int LineHeight(Font font)
        {
            int h;
            if (!lineHeights.TryGetValue(font, out h))
            {
                h = TextRenderer.MeasureText("Ag\nAg", font, Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix).Height
                    - TextRenderer.MeasureText("Ag", font, Size.Empty, Flags).Height;
                if (h <= 0) h = font.Height;
                lineHeights[font] = h;
            }
            return h;
        }

        #endregion

        #region controls

        class Column { public int X, Y, W, Bottom, LastRun; public Font Font; public readonly List<string> Lines = new List<string>(); }

        void Place()
        {
            SuspendLayout();
            var scroll = AutoScrollPosition;

            // Text lines that sit one under another at the same x in the same font share a Label.
            var columns = new List<Column>();
            var open = new Dictionary<KeyValuePair<int, Font>, Column>();
            // Lines further down join too (empty lines between) when nothing else was put in between
            // (a table column whose rows are of different heights).
            for (int i = 0; i < runs.Count; i++)
            {
                var run = runs[i];
                if (run.Link != null) continue;
                var key = new KeyValuePair<int, Font>(run.X, run.Font);
                Column c;
                if (!open.TryGetValue(key, out c) || !Joins(c, run, i))
                {
                    c = new Column { X = run.X, Y = run.Y, Bottom = run.Y, Font = run.Font };
                    columns.Add(c);
                    open[key] = c;
                }
                while (c.Bottom < run.Y)
                {
                    c.Lines.Add("");
                    c.Bottom += run.H;
                }
                c.Lines.Add(run.Text.TrimEnd(' '));
                c.W = Math.Max(c.W, run.W);
                c.Bottom += run.H;
                c.LastRun = i;
            }

            columns.RemoveAll(c => c.Lines.All(line => line.Length == 0));
            for (int i = 0; i < columns.Count; i++)
            {
                var c = columns[i];
                if (i == labels.Count)
                {
                    var label = new Label { AutoSize = false, UseMnemonic = false, Margin = Padding.Empty, Padding = Padding.Empty, BackColor = Color.Transparent };
                    labels.Add(label);
                    Controls.Add(label);
                }
                var l = labels[i];
                l.Font = c.Font;
                l.Text = string.Join("\n", c.Lines);
                l.Bounds = new Rectangle(c.X + scroll.X, c.Y + scroll.Y, c.W + 6, c.Bottom - c.Y);
                // Later text on top, so a label's spare width never covers the text after it.
                l.BringToFront();
            }
            Trim(labels, columns.Count);

            int k = 0;
            foreach (var run in runs.Where(r => r.Link != null))
            {
                if (k == links.Count)
                {
                    var link = new LinkLabel { AutoSize = false, UseMnemonic = false, Margin = Padding.Empty, Padding = Padding.Empty, BackColor = Color.Transparent };
                    link.LinkClicked += (s, e) =>
                    {
                        var el = ((Control)s).Tag as Element;
                        if (el != null) el.DoClick();
                    };
                    links.Add(link);
                    Controls.Add(link);
                }
                var ll = links[k++];
                ll.Tag = run.Link;
                ll.Font = run.Font;
                ll.Text = run.Text;
                ll.Bounds = new Rectangle(run.X + scroll.X, run.Y + scroll.Y, run.W + 6, run.H);
                ll.BringToFront();
                run.Link.control = ll;
            }
            Trim(links, k);
            ResumeLayout(true);
        }

        bool Joins(Column c, Run run, int index)
        {
            if (run.Y == c.Bottom) return true;
            if (run.Y < c.Bottom || (run.Y - c.Bottom) % run.H != 0) return false;
            int right = c.X + Math.Max(c.W, run.W);
            for (int i = c.LastRun + 1; i < index; i++)
            {
                var r = runs[i];
                if (r.X < right && r.X + r.W > c.X && r.Y < run.Y && r.Y + r.H > c.Bottom) return false;
            }
            return true;
        }

        void Trim<T>(List<T> list, int count) where T : Control
        {
            for (int i = list.Count - 1; i >= count; i--)
            {
                Controls.Remove(list[i]);
                list[i].Dispose();
                list.RemoveAt(i);
            }
        }

        #endregion
    }
}
