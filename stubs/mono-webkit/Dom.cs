// Stand-in for the browser engine that Mono's WebBrowser loads when MONO_BROWSER_ENGINE=webkit:
// the page's small DOM (documents, elements, text nodes) as Mono.WebBrowser.DOM sees it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Jint.Native;
using Jint.Native.Object;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
#pragma warning disable 67
    abstract class Node : INode
    {
        internal Document doc;
        internal Node parent;
        internal readonly List<Node> children = new List<Node>();
        // The script object of this node, made when a script first touches it.
        internal ObjectInstance js;

        protected Node(Document doc) { this.doc = doc; }

        public abstract NodeType Type { get; }
        public abstract string LocalName { get; }

        internal bool IsConnected
        {
            get
            {
                Node n = this;
                while (n.parent != null) n = n.parent;
                return n is Document;
            }
        }

        internal IEnumerable<Element> Descendants()
        {
            foreach (var c in children)
            {
                var e = c as Element;
                if (e == null) continue;
                yield return e;
                foreach (var d in e.Descendants())
                    yield return d;
            }
        }

        internal string TextContent
        {
            get
            {
                var t = this as TextNode;
                if (t != null) return t.text;
                var sb = new StringBuilder();
                foreach (var c in children) sb.Append(c.TextContent);
                return sb.ToString();
            }
        }

        internal void SetText(string value)
        {
            value = value ?? "";
            var t = this as TextNode;
            if (t != null) { t.text = value; doc.Changed(); return; }
            // The same single text again changes nothing (the C# side sets link titles every tick).
            if (children.Count == 1 && children[0] is TextNode && ((TextNode)children[0]).text == value)
                return;
            foreach (var c in children) c.parent = null;
            children.Clear();
            if (value.Length > 0)
                Insert(new TextNode(doc, value), null);
            doc.Changed();
        }

        internal Node Insert(Node child, Node before)
        {
            if (child.parent != null) child.parent.Remove(child);
            // A reference node that is not a child of this node makes the new child go last in
            // this stub, and nothing stops a node from being put inside itself or one of its
            // descendants; the DOM throws a NotFoundError or a HierarchyRequestError in these
            // cases.
            int i = before == null ? -1 : children.IndexOf(before);
            if (i < 0) children.Add(child); else children.Insert(i, child);
            child.parent = this;
            doc.Changed();
            if (IsConnected) doc.OnConnected(child);
            return child;
        }

        internal Node Remove(Node child)
        {
            // Removing a node that is not a child returns it untouched in this stub, where the
            // DOM's removeChild throws a NotFoundError.
            if (children.Remove(child))
            {
                child.parent = null;
                doc.Changed();
            }
            return child;
        }

        #region INode
        public INode AppendChild(INode child) { return Insert((Node)child, null); }
        public INode InsertBefore(INode newChild, INode refChild) { return Insert((Node)newChild, (Node)refChild); }
        public INode RemoveChild(INode child) { return Remove((Node)child); }
        public INode ReplaceChild(INode newChild, INode oldChild)
        {
            Insert((Node)newChild, (Node)oldChild);
            return Remove((Node)oldChild);
        }

        public void AttachEventHandler(string eventName, Delegate handler) { throw new NotImplementedException(); }
        public void AttachEventHandler(string eventName, EventHandler handler) { throw new NotImplementedException(); }
        public void DetachEventHandler(string eventName, Delegate handler) { throw new NotImplementedException(); }
        public void DetachEventHandler(string eventName, EventHandler handler) { throw new NotImplementedException(); }
        public void FireEvent(string eventName) { throw new NotImplementedException(); }

        public IntPtr AccessibleObject { get { throw new NotImplementedException(); } }
        /// <summary>
        /// Throws in this stub, where a browser DOM gives the element's attributes as a collection.
        /// </summary>
        public IAttributeCollection Attributes { get { throw new NotImplementedException(); } }
        public INodeList ChildNodes { get { return new NodeList(children); } }
        public INode FirstChild { get { return children.Count > 0 ? children[0] : null; } }
        public INode LastChild { get { return children.Count > 0 ? children[children.Count - 1] : null; } }
        public INode Next { get { return Sibling(1); } }
        public INode Previous { get { return Sibling(-1); } }
        public IDocument Owner { get { return doc; } }
        public INode Parent { get { return parent; } }
        /// <summary>
        /// Setting the value of an element or document throws in this stub, while the DOM ignores
        /// an assignment to nodeValue on such nodes.
        /// </summary>
        public virtual string Value { get { return null; } set { throw new NotImplementedException(); } }

        Node Sibling(int step)
        {
            if (parent == null) return null;
            int i = parent.children.IndexOf(this) + step;
            return i >= 0 && i < parent.children.Count ? parent.children[i] : null;
        }

        // Mono's HtmlElement makes a new wrapper each time an element is fetched, and its
        // Click -= runs on the new wrapper only; handlers of wrappers that are Equal (wrappers of
        // this same node) with the same method count as one handler, the latest one kept, as the
        // real engine keeps one event list per element.
        readonly List<NodeEventHandler> clickHandlers = new List<NodeEventHandler>();
        public event NodeEventHandler Click
        {
            add { RemoveClick(value); clickHandlers.Add(value); }
            remove { RemoveClick(value); }
        }

        void RemoveClick(NodeEventHandler value)
        {
            clickHandlers.RemoveAll(h => h.Method == value.Method && Equals(h.Target, value.Target));
        }

        internal void RaiseClick()
        {
            foreach (var h in clickHandlers.ToArray())
                h(this, new NodeEventArgs(this));
        }

        /// <summary>
        /// These events are never raised in this stub, where a browser raises the matching events
        /// on user input.
        /// </summary>
        public event NodeEventHandler DoubleClick;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseOver;
        public event NodeEventHandler MouseUp;
        public event NodeEventHandler OnBlur;
        public event NodeEventHandler OnFocus;
        #endregion
    }

    class TextNode : Node
    {
        internal string text;
        public TextNode(Document doc, string text) : base(doc) { this.text = text; }
        public override NodeType Type { get { return NodeType.Text; } }
        public override string LocalName { get { return "#text"; } }
        public override string Value { get { return text; } set { SetText(value); } }
    }

    class Element : Node, IElement
    {
        internal readonly string tag; // lower case
        internal readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
        internal bool scriptStarted; // a script element already run (or given to the parser)
        internal StyleObject style;
        // Where the renderer put this element (page coordinates) and its link control.
        internal Rectangle layout;
        internal System.Windows.Forms.Control control;

        public Element(Document doc, string tag) : base(doc) { this.tag = tag.ToLowerInvariant(); }

        public override NodeType Type { get { return NodeType.Element; } }
        public override string LocalName { get { return tag; } }

        internal string Attr(string name)
        {
            name = name.ToLowerInvariant();
            foreach (var a in attributes)
                if (a.Key == name) return a.Value;
            return null;
        }

        internal void SetAttr(string name, string value)
        {
            name = name.ToLowerInvariant();
            value = value ?? "";
            int i = attributes.FindIndex(a => a.Key == name);
            if (i >= 0) attributes[i] = new KeyValuePair<string, string>(name, value);
            else attributes.Add(new KeyValuePair<string, string>(name, value));
            doc.Changed();
        }

        internal bool Hidden
        {
            get
            {
                if (style != null && style.HasOwnProperty("display"))
                {
                    var d = style.Get("display");
                    return d.IsString() && d.AsString() == "none";
                }
                var attr = Attr("style");
                return attr != null && attr.Replace(" ", "").ToLowerInvariant().Contains("display:none");
            }
        }

        // A click: the page's onclick first, then the C# HtmlElement.Click handlers. A handler's
        // exception goes where WinForms sends it, also when the page's script clicked.
        internal void DoClick()
        {
            doc.browser.Script.RunOnClick(this);
            try
            {
                RaiseClick();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.Application.OnThreadException(ex);
            }
        }

        #region IElement
        public IElement AppendChild(IElement child) { return (IElement)Insert((Node)child, null); }
        public void Blur() { throw new NotImplementedException(); }
        public void Focus() { throw new NotImplementedException(); }
        public string GetAttribute(string name) { return Attr(name) ?? ""; }
        public IElementCollection GetElementsByTagName(string name) { return new ElementCollection(Document.ByTag(this, name)); }
        public bool HasAttribute(string name) { return Attr(name) != null; }
        public void ScrollIntoView(bool alignWithTop) { throw new NotImplementedException(); }
        public void SetAttribute(string name, string value) { SetAttr(name, value); }

        public IElementCollection All { get { return new ElementCollection(Descendants()); } }
        public IElementCollection Children
        {
            get
            {
                var list = new List<Element>();
                foreach (var c in children) if (c is Element) list.Add((Element)c);
                return new ElementCollection(list);
            }
        }
        public int ClientHeight { get { doc.browser.EnsureLayout(); return layout.Height; } }
        public int ClientWidth { get { doc.browser.EnsureLayout(); return layout.Width; } }
        public System.IO.Stream ContentStream { get { throw new NotImplementedException(); } }
        public bool Disabled { get { return HasAttribute("disabled"); } set { throw new NotImplementedException(); } }
        /// <summary>
        /// InnerHTML and OuterHTML throw in this stub, where a browser DOM returns the markup and
        /// parses markup that is assigned.
        /// </summary>
        public string InnerHTML { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string InnerText { get { return TextContent; } set { SetText(value); } }
        public string OuterHTML { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string OuterText { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        // Offsets are those of the control showing the element, relative to the page area; every
        // element in the body has the body as its offset parent, the body (and html) have none.
        bool IsTop { get { return tag == "body" || tag == "html"; } }
        Rectangle Shown
        {
            get
            {
                doc.browser.EnsureLayout();
                if (IsTop) return Rectangle.Empty;
                if (control != null) return control.Bounds;
                var r = layout;
                r.Offset(doc.browser.ScrollOffset);
                return r;
            }
        }
        public int OffsetHeight { get { return Shown.Height; } }
        public int OffsetLeft { get { return Shown.Left; } }
        public int OffsetTop { get { return Shown.Top; } }
        public int OffsetWidth { get { return Shown.Width; } }
        /// <summary>
        /// A browser gives the nearest positioned ancestor, table cell or table as the offset
        /// parent, not always the body.
        /// </summary>
        public IElement OffsetParent { get { return IsTop || !IsConnected ? null : doc.Body; } }

        public int ScrollHeight { get { throw new NotImplementedException(); } }
        public int ScrollLeft { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public int ScrollTop { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public int ScrollWidth { get { throw new NotImplementedException(); } }
        public string Style { get { return GetAttribute("style"); } set { SetAttr("style", value); } }
        public int TabIndex { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string TagName { get { return tag.ToUpperInvariant(); } }
        #endregion
    }

    // element.style for the page: a plain script object; a change re-renders (display "none" hides).
    class StyleObject : ObjectInstance
    {
        readonly Document doc;
        public StyleObject(Jint.Engine engine, Document doc) : base(engine)
        {
            this.doc = doc;
            Prototype = engine.Object.PrototypeObject;
            Extensible = true;
        }

        public override void Put(string propertyName, JsValue value, bool throwOnError)
        {
            base.Put(propertyName, value, throwOnError);
            doc.Changed();
        }
    }

    class Document : Node, IDocument
    {
        internal readonly WebBrowser browser;
        readonly string url;
        internal bool parsing = true;

        public Document(WebBrowser browser, string url) : base(null)
        {
            doc = this;
            this.browser = browser;
            this.url = url;
        }

        public override NodeType Type { get { return NodeType.Document; } }
        public override string LocalName { get { return "#document"; } }

        internal void Changed()
        {
            if (!parsing) browser.ScheduleRender();
        }

        // A node put into the document: script elements in it that have not run yet are run.
        internal void OnConnected(Node node)
        {
            if (parsing) return;
            var e = node as Element;
            if (e == null) return;
            var scripts = new List<Element>();
            if (e.tag == "script") scripts.Add(e);
            foreach (var d in e.Descendants()) if (d.tag == "script") scripts.Add(d);
            foreach (var s in scripts)
            {
                if (s.scriptStarted) continue;
                s.scriptStarted = true;
                browser.Script.RunInserted(s);
            }
        }

        internal static IEnumerable<Element> ByTag(Node root, string name)
        {
            name = name.ToLowerInvariant();
            foreach (var e in root.Descendants())
                if (name == "*" || e.tag == name) yield return e;
        }

        internal Element ById(string id)
        {
            foreach (var e in Descendants())
                if (e.Attr("id") == id) return e;
            return null;
        }

        internal Element Html
        {
            get
            {
                foreach (var c in children)
                    if (c is Element) return (Element)c;
                return null;
            }
        }

        internal Element Part(string name)
        {
            var html = Html;
            if (html == null) return null;
            foreach (var c in html.children)
                if (c is Element && ((Element)c).tag == name) return (Element)c;
            return null;
        }

        internal string TitleText
        {
            get
            {
                // A browser's title also collapses runs of white space inside the text into single
                // spaces, while this stub only trims the ends.
                foreach (var e in ByTag(this, "title")) return e.TextContent.Trim();
                return "";
            }
            set
            {
                foreach (var e in ByTag(this, "title")) { e.SetText(value); return; }
                var head = Part("head");
                if (head == null) return;
                var t = new Element(this, "title");
                head.Insert(t, null);
                t.SetText(value);
            }
        }

        #region IDocument
        public IAttribute CreateAttribute(string name) { throw new NotImplementedException(); }
        public IElement CreateElement(string tagName) { return new Element(this, tagName); }
        public IElement GetElement(int x, int y) { throw new NotImplementedException(); }
        public IElement GetElementById(string id) { return ById(id); }
        public IElementCollection GetElementsByTagName(string id) { return new ElementCollection(ByTag(this, id)); }
        public string InvokeScript(string script) { return browser.Script.InvokeScript(script); }
        /// <summary>
        /// Throws in this stub, where a browser's document.write feeds the text to the page's
        /// parser.
        /// </summary>
        public void Write(string text) { throw new NotImplementedException(); }

        public IElement Active { get { throw new NotImplementedException(); } }
        public string ActiveLinkColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IElementCollection Anchors { get { throw new NotImplementedException(); } }
        public IElementCollection Applets { get { throw new NotImplementedException(); } }
        public string BackColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string Background { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IElement Body { get { return Part("body"); } }
        /// <summary>
        /// Fixed in this stub, where a browser reports the encoding the page was actually decoded
        /// with.
        /// </summary>
        public string Charset { get { return "utf-8"; } set { throw new NotImplementedException(); } }
        public string Cookie { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        /// <summary>
        /// Null in this stub even for a page that declares a doctype, where a browser gives the
        /// doctype node.
        /// </summary>
        public IDocumentType DocType { get { return null; } }
        public IElement DocumentElement { get { return Html; } }
        /// <summary>
        /// Always empty in this stub, where a browser gives the host part of the page's address.
        /// </summary>
        public string Domain { get { return ""; } }
        public string ForeColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IElementCollection Forms { get { return new ElementCollection(ByTag(this, "form")); } }
        public IElementCollection Images { get { return new ElementCollection(ByTag(this, "img")); } }
        public IDOMImplementation Implementation { get { throw new NotImplementedException(); } }
        public string LinkColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IElementCollection Links
        {
            get
            {
                var list = new List<Element>();
                foreach (var e in ByTag(this, "a"))
                    if (e.Attr("href") != null) list.Add(e);
                return new ElementCollection(list);
            }
        }
        public IStylesheetList Stylesheets { get { throw new NotImplementedException(); } }
        public string Title { get { return TitleText; } set { TitleText = value; } }
        public string Url { get { return url; } }
        public string VisitedLinkColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        /// <summary>
        /// Null in this stub, where a browser document shown in a window gives that window.
        /// </summary>
        public IWindow Window { get { return null; } }

        public event EventHandler LoadStopped;
        #endregion
    }
#pragma warning restore 67

    class NodeList : INodeList
    {
        protected readonly ArrayList items;
        public NodeList(IEnumerable nodes) { items = new ArrayList(); foreach (var n in nodes) items.Add(n); }

        public INode this[int index] { get { return (INode)items[index]; } set { throw new NotSupportedException(); } }
        object IList.this[int index] { get { return items[index]; } set { throw new NotSupportedException(); } }
        public int Count { get { return items.Count; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return items; } }
        public bool IsFixedSize { get { return true; } }
        public bool IsReadOnly { get { return true; } }
        public void CopyTo(Array array, int index) { items.CopyTo(array, index); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public int Add(object value) { throw new NotSupportedException(); }
        public void Clear() { throw new NotSupportedException(); }
        public bool Contains(object value) { return items.Contains(value); }
        public int IndexOf(object value) { return items.IndexOf(value); }
        public void Insert(int index, object value) { throw new NotSupportedException(); }
        public void Remove(object value) { throw new NotSupportedException(); }
        public void RemoveAt(int index) { throw new NotSupportedException(); }
    }

    class ElementCollection : NodeList, IElementCollection
    {
        public ElementCollection(IEnumerable<Element> elements) : base(elements) { }
        public new IElement this[int index] { get { return (IElement)items[index]; } set { throw new NotSupportedException(); } }
    }
}
