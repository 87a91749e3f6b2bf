// Stand-in for the browser engine that Mono's WebBrowser loads when MONO_BROWSER_ENGINE=webkit:
// reads the page's well-formed (XHTML-like) HTML into the DOM.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Mono.WebKit
{
    static class HtmlParser
    {
        /// <summary>
        /// A browser's HTML parser also treats area, base, col, embed, source, track, wbr and param
        /// as void; here any of those written without a closing slash stays open and takes in what
        /// follows.
        /// </summary>
        static readonly HashSet<string> VoidTags = new HashSet<string> { "br", "meta", "link", "img", "input", "hr" };

        public static void Parse(string html, Document doc)
        {
            Node cur = doc;
            int i = 0, n = html.Length;
            while (i < n)
            {
                if (html[i] != '<')
                {
                    int lt = html.IndexOf('<', i);
                    if (lt < 0) lt = n;
                    AddText(cur, doc, html.Substring(i, lt - i));
                    i = lt;
                    continue;
                }
                if (string.CompareOrdinal(html, i, "<!--", 0, 4) == 0)
                {
                    int end = html.IndexOf("-->", i + 4, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 3;
                }
                else if (i + 1 < n && (html[i + 1] == '!' || html[i + 1] == '?'))
                {
                    int end = html.IndexOf('>', i);
                    i = end < 0 ? n : end + 1;
                }
                else if (i + 1 < n && html[i + 1] == '/')
                {
                    int end = html.IndexOf('>', i);
                    if (end < 0) end = n;
                    string name = html.Substring(i + 2, end - i - 2).Trim().ToLowerInvariant();
                    for (Node p = cur; p is Element; p = p.parent)
                        if (((Element)p).tag == name) { cur = p.parent; break; }
                    i = end + 1;
                }
                else if (i + 1 < n && char.IsLetter(html[i + 1]))
                {
                    i = ParseTag(html, i + 1, doc, ref cur);
                }
                else
                {
                    AddText(cur, doc, "<");
                    i++;
                }
            }

            // The parts every page has, even when the file leaves them out.
            var root = doc.Html;
            // A missing html, head or body element is only added empty here, after everything
            // parsed. Content parsed outside html stays where it was. A browser's parser opens
            // these elements itself and moves such content into body.
            if (root == null) { root = new Element(doc, "html"); doc.Insert(root, null); }
            if (doc.Part("head") == null) root.Insert(new Element(doc, "head"), root.children.Count > 0 ? root.children[0] : null);
            if (doc.Part("body") == null) root.Insert(new Element(doc, "body"), null);
        }

        static void AddText(Node cur, Document doc, string raw)
        {
            if (raw.Length == 0) return;
            cur.Insert(new TextNode(doc, Decode(raw)), null);
        }

        static int ParseTag(string html, int i, Document doc, ref Node cur)
        {
            int n = html.Length;
            int s = i;
            while (i < n && !char.IsWhiteSpace(html[i]) && html[i] != '>' && html[i] != '/') i++;
            var el = new Element(doc, html.Substring(s, i - s));
            bool selfClosed = false;
            while (i < n)
            {
                char c = html[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '>') { i++; break; }
                // A "/" before ">" closes any element here. A browser's HTML parser ignores it on
                // non-void elements, so for example <div/> stays open there and <script/> still
                // reads up to </script>.
                if (c == '/') { selfClosed = true; i++; continue; }
                int ns = i;
                while (i < n && !char.IsWhiteSpace(html[i]) && html[i] != '=' && html[i] != '>' && html[i] != '/') i++;
                string name = html.Substring(ns, i - ns);
                string value = "";
                while (i < n && char.IsWhiteSpace(html[i])) i++;
                if (i < n && html[i] == '=')
                {
                    i++;
                    while (i < n && char.IsWhiteSpace(html[i])) i++;
                    if (i < n && (html[i] == '"' || html[i] == '\''))
                    {
                        char q = html[i];
                        int end = html.IndexOf(q, i + 1);
                        if (end < 0) end = n;
                        value = html.Substring(i + 1, end - i - 1);
                        i = end + 1;
                    }
                    else
                    {
                        int vs = i;
                        while (i < n && !char.IsWhiteSpace(html[i]) && html[i] != '>') i++;
                        value = html.Substring(vs, i - vs);
                    }
                }
                if (name.Length > 0)
                    el.attributes.Add(new KeyValuePair<string, string>(name.ToLowerInvariant(), Decode(value)));
            }
            cur.Insert(el, null);
            if (el.tag == "script" || el.tag == "style")
            {
                // Raw text up to the closing tag.
                el.scriptStarted = true;
                if (!selfClosed)
                {
                    string close = "</" + el.tag;
                    int end = html.IndexOf(close, i, StringComparison.OrdinalIgnoreCase);
                    if (end < 0) end = n;
                    if (end > i) el.Insert(new TextNode(doc, html.Substring(i, end - i)), null);
                    int gt = end < n ? html.IndexOf('>', end) : -1;
                    i = gt < 0 ? n : gt + 1;
                }
                return i;
            }
            if (!selfClosed && !VoidTags.Contains(el.tag))
                cur = el;
            return i;
        }

        internal static string Decode(string s)
        {
            if (s.IndexOf('&') < 0) return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                int semi;
                if (s[i] == '&' && (semi = s.IndexOf(';', i)) > i && semi - i <= 10)
                {
                    string ent = s.Substring(i + 1, semi - i - 1);
                    string rep = null;
                    // Only these five named entities, nbsp and numeric references are decoded. A
                    // browser knows the full named-reference table, so for example &copy; is shown
                    // here as it is written.
                    switch (ent)
                    {
                        case "amp": rep = "&"; break;
                        case "lt": rep = "<"; break;
                        case "gt": rep = ">"; break;
                        case "quot": rep = "\""; break;
                        case "apos": rep = "'"; break;
                        case "nbsp": rep = "\u00A0"; break;
                        default:
                            int code;
                            if (ent.StartsWith("#x", StringComparison.OrdinalIgnoreCase)
                                && int.TryParse(ent.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                                rep = char.ConvertFromUtf32(code);
                            else if (ent.StartsWith("#") && int.TryParse(ent.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out code))
                                rep = char.ConvertFromUtf32(code);
                            break;
                    }
                    if (rep != null) { sb.Append(rep); i = semi; continue; }
                }
                sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}
