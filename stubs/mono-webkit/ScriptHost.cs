// Stand-in for the browser engine that Mono's WebBrowser loads when MONO_BROWSER_ENGINE=webkit:
// runs the page's scripts with Jint and gives them window, document, the DOM subset of the page
// contract, window.external (the WebBrowser's ObjectForScripting), setTimeout and alert; answers
// the C# side's HtmlDocument.InvokeScript.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Jint;
using Jint.Native;
using Jint.Native.Function;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Descriptors;
using Jint.Runtime.Interop;

namespace Mono.WebKit
{
    // The script object of a DOM node.
    class NodeObject : ObjectInstance
    {
        public readonly Node Node;
        public NodeObject(Engine engine, Node node, ObjectInstance prototype) : base(engine)
        {
            Node = node;
            Prototype = prototype;
            Extensible = true;
        }
    }

    class ScriptHost
    {
        readonly WebBrowser browser;
        readonly Document doc;
        readonly Engine engine;
        ObjectInstance nodeProto, elementProto, documentProto;
        readonly Dictionary<int, System.Windows.Forms.Timer> timers = new Dictionary<int, System.Windows.Forms.Timer>();
        int lastTimer;
        object externalTarget;
        ObjectInstance external;

        public ScriptHost(WebBrowser browser, Document doc)
        {
            this.browser = browser;
            this.doc = doc;
            engine = new Engine();
            BuildPrototypes();

            var g = engine.Global;
            g.FastAddProperty("window", g, true, false, true);
            g.FastAddProperty("document", Wrap(doc), true, false, true);
            // There is no setInterval, requestAnimationFrame or fetch here, unlike in a browser. A
            // page that calls them gets a script error, which is reported to the error output.
            Function(g, "setTimeout", 2, SetTimeout);
            Function(g, "clearTimeout", 1, ClearTimeout);
            Function(g, "alert", 1, (t, a) => { browser.RaiseAlert(TypeConverter.ToString(Arg(a, 0))); return JsValue.Undefined; });
            var console = NewObject(engine.Object.PrototypeObject);
            foreach (var name in new[] { "log", "info", "warn", "error" })
                Function(console, name, 1, (t, a) =>
                {
                    System.Diagnostics.Trace.WriteLine("mono-webkit console: " + string.Join(" ", a.Select(v => TypeConverter.ToString(v))));
                    return JsValue.Undefined;
                });
            g.FastAddProperty("console", console, true, false, true);
            var getExternal = new ClrFunctionInstance(engine, (t, a) => External());
            g.DefineOwnProperty("external", new PropertyDescriptor((JsValue)getExternal, JsValue.Undefined, false, true), false);
        }

        #region scripts of the page

        // The scripts the parser found, in document order.
        public void RunParsed()
        {
            // All scripts run after the whole page has been parsed, so each one sees the complete
            // DOM, including elements that come after it. A browser runs each script as the parser
            // reaches it, when only the part of the page before it exists.
            foreach (var s in Document.ByTag(doc, "script").ToList())
                RunScript(s);
        }

        // A script element put into the document later: inline code runs at once, a src script
        // is loaded and run as soon as the current call returns (as browsers load such scripts).
        public void RunInserted(Element s)
        {
            if (s.Attr("src") != null)
                browser.Post(() => RunScript(s));
            else
                RunScript(s);
        }

        void RunScript(Element s)
        {
            string type = s.Attr("type");
            // A non-empty type runs only if it contains "javascript". A browser also runs
            // "text/ecmascript" and similar types as classic scripts, and "module" as a module
            // script; those are skipped here.
            if (type != null && type.Length > 0 && type.IndexOf("javascript", StringComparison.OrdinalIgnoreCase) < 0)
                return;
            string src = s.Attr("src");
            string code, name;
            if (src != null)
            {
                name = src;
                try
                {
                    code = File.ReadAllText(browser.LocalPath(src), Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    Report("script " + src, ex);
                    return;
                }
            }
            else
            {
                name = "inline script";
                code = s.TextContent;
            }
            Guard(name, () => engine.Execute(code));
        }

        void Guard(string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Report(what, ex);
            }
        }

        // Script errors go to the error output, as a browser reports them on its console.
        static void Report(string what, Exception ex)
        {
            var js = ex as JavaScriptException;
            string where = js != null ? string.Format(" (line {0}, column {1})", js.LineNumber, js.Column) : "";
            Console.Error.WriteLine("mono-webkit: {0}: {1}{2}", what, js != null ? js.Message : ex.ToString(), where);
        }

        public void Stop()
        {
            foreach (var t in timers.Values) { t.Stop(); t.Dispose(); }
            timers.Clear();
        }

        #endregion

        #region calls from C#

        // Mono's HtmlDocument.InvokeScript(name, args) sends  eval ('name("a",1,"b")');  : string
        // arguments pasted in double quotes as they are, others by ToString(). The call is taken
        // apart here rather than evaluated, so the function gets exactly the strings C# passed.
        public string InvokeScript(string text)
        {
            string name, argText;
            if (!SplitEval(text, out name, out argText))
            {
                JsValue value = JsValue.Undefined;
                Guard("script", () => value = engine.Execute(text).GetCompletionValue());
                return ResultText(value);
            }
            var fn = engine.Global.Get(name);
            var callable = fn.IsObject() ? fn.AsObject() as ICallable : null;
            if (callable == null)
            {
                Console.Error.WriteLine("mono-webkit: InvokeScript: {0} is not a function", name);
                return null;
            }
            var formal = fn.AsObject() is FunctionInstance ? ((FunctionInstance)fn.AsObject()).FormalParameters : null;
            var args = ParseArguments(argText, formal != null ? formal.Length : 0);
            JsValue result = JsValue.Undefined;
            Guard(name, () => result = callable.Call(engine.Global, args));
            return ResultText(result);
        }

        public void Execute(string script)
        {
            Guard("script", () => engine.Execute(script));
        }

        static bool SplitEval(string text, out string name, out string argText)
        {
            name = argText = null;
            const string head = "eval ('", tail = "');";
            if (text == null || !text.StartsWith(head, StringComparison.Ordinal) || !text.EndsWith(tail, StringComparison.Ordinal))
                return false;
            string inner = text.Substring(head.Length, text.Length - head.Length - tail.Length);
            int open = inner.IndexOf('(');
            if (open <= 0 || !inner.EndsWith(")", StringComparison.Ordinal))
                return false;
            name = inner.Substring(0, open).Trim();
            argText = inner.Substring(open + 1, inner.Length - open - 2);
            return true;
        }

        // Splits Mono's argument text back into the arguments. Strings were pasted unescaped, so a
        // "," inside one is ambiguous; the rule used:
        //  - the function's last declared parameter takes all the rest of the text (so a single
        //    string argument is everything between the first (" and the last "), and the last
        //    argument may hold anything);
        //  - a string argument starting with { or [ runs to where that JSON value closes (JSON is
        //    self-delimiting: quotes inside it are escaped), when a closing quote and a comma or the
        //    end follow there;
        //  - any other string runs to the first quote followed by a comma and the start of another
        //    argument, or by the end;
        //  - an unquoted argument (a number or a bool in .NET's ToString) runs to the next comma.
        internal static JsValue[] ParseArguments(string t, int declared)
        {
            var list = new List<JsValue>();
            int p = 0, n = t.Length;
            while (p < n)
            {
                if (declared > 0 && list.Count == declared - 1)
                {
                    list.Add(Literal(t.Substring(p)));
                    break;
                }
                if (t[p] == '"')
                {
                    int end = StringEnd(t, p);
                    list.Add(new JsValue(t.Substring(p + 1, end - p - 1)));
                    p = end + 1;
                }
                else
                {
                    int c = t.IndexOf(',', p);
                    if (c < 0) c = n;
                    list.Add(Literal(t.Substring(p, c - p)));
                    p = c;
                }
                if (p < n && t[p] == ',')
                {
                    p++;
                    if (p == n) list.Add(Literal(""));
                }
            }
            return list.ToArray();
        }

        static JsValue Literal(string s)
        {
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                return new JsValue(s.Substring(1, s.Length - 2));
            if (s == "True") return JsValue.True;
            if (s == "False") return JsValue.False;
            double d;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return new JsValue(d);
            return new JsValue(s);
        }

        static int StringEnd(string t, int p)
        {
            int n = t.Length;
            if (p + 1 < n && (t[p + 1] == '{' || t[p + 1] == '['))
            {
                int j = JsonEnd(t, p + 1);
                if (j > 0 && j < n && t[j] == '"' && (j + 1 == n || t[j + 1] == ','))
                    return j;
            }
            for (int q = p + 1; q < n; q++)
            {
                if (t[q] != '"') continue;
                if (q + 1 == n) return q;
                if (t[q + 1] == ',' && (q + 2 == n || ArgumentStart(t[q + 2]))) return q;
            }
            int last = t.LastIndexOf('"');
            return last > p ? last : n;
        }

        static bool ArgumentStart(char c)
        {
            return c == '"' || c == '-' || char.IsDigit(c) || c == 'T' || c == 'F';
        }

        // The index just after the JSON value starting at s, or -1.
        static int JsonEnd(string t, int s)
        {
            int depth = 0;
            bool inString = false;
            for (int i = s; i < t.Length; i++)
            {
                char c = t[i];
                if (inString)
                {
                    if (c == '\\') i++;
                    else if (c == '"') inString = false;
                    continue;
                }
                if (c == '"') inString = true;
                else if (c == '{' || c == '[') depth++;
                else if (c == '}' || c == ']')
                {
                    if (--depth == 0) return i + 1;
                }
            }
            return -1;
        }

        // Results go back as text: booleans "true"/"false", numbers in decimal, undefined and
        // null as null.
        static string ResultText(JsValue v)
        {
            if (v == null || v.IsUndefined() || v.IsNull()) return null;
            if (v.IsString()) return v.AsString();
            if (v.IsBoolean()) return v.AsBoolean() ? "true" : "false";
            return TypeConverter.ToString(v);
        }

        #endregion

        #region window.external

        JsValue External()
        {
            object target = browser.ObjectForScripting;
            if (target == null) return JsValue.Null;
            if (!ReferenceEquals(target, externalTarget))
            {
                externalTarget = target;
                external = NewObject(engine.Object.PrototypeObject);
                foreach (var m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (m.IsSpecialName || m.DeclaringType == typeof(object) || external.HasOwnProperty(m.Name)) continue;
                    string name = m.Name;
                    Function(external, name, m.GetParameters().Length, (t, a) => CallClr(target, name, a));
                }
            }
            return external;
        }

        JsValue CallClr(object target, string name, JsValue[] args)
        {
            var methods = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name && !m.IsSpecialName).ToList();
            var method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length)
                ?? methods.FirstOrDefault(m => m.GetParameters().Length > args.Length)
                ?? methods.First();
            var ps = method.GetParameters();
            var values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                object v = i < args.Length ? ClrObjects.ToClr(args[i]) : (ps[i].HasDefaultValue ? ps[i].DefaultValue : null);
                values[i] = Coerce(v, ps[i].ParameterType);
            }
            object result;
            try
            {
                result = method.Invoke(target, values);
            }
            catch (TargetInvocationException ex)
            {
                throw new JavaScriptException(engine.Error, ex.InnerException.Message);
            }
            if (result == null) return method.ReturnType == typeof(void) ? JsValue.Undefined : JsValue.Null;
            return JsValue.FromObject(engine, result);
        }

        static object Coerce(object v, Type type)
        {
            if (v == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(v)) return v;
            if (type == typeof(string)) return Convert.ToString(v, CultureInfo.InvariantCulture);
            return Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
        }

        #endregion

        #region setTimeout

        JsValue SetTimeout(JsValue thisObj, JsValue[] a)
        {
            var fn = Arg(a, 0);
            double ms = a.Length > 1 ? TypeConverter.ToNumber(a[1]) : 0;
            var extra = a.Skip(2).ToArray();
            int id = ++lastTimer;
            var timer = new System.Windows.Forms.Timer { Interval = double.IsNaN(ms) || ms < 1 ? 1 : (int)Math.Min(ms, int.MaxValue) };
            timers[id] = timer;
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                timer.Dispose();
                timers.Remove(id);
                var callable = fn.IsObject() ? fn.AsObject() as ICallable : null;
                Guard("setTimeout", () =>
                {
                    if (callable != null) callable.Call(engine.Global, extra);
                    else engine.Execute(TypeConverter.ToString(fn));
                });
            };
            timer.Start();
            return id;
        }

        JsValue ClearTimeout(JsValue thisObj, JsValue[] a)
        {
            int id = (int)TypeConverter.ToNumber(Arg(a, 0));
            System.Windows.Forms.Timer timer;
            if (timers.TryGetValue(id, out timer))
            {
                timer.Stop();
                timer.Dispose();
                timers.Remove(id);
            }
            return JsValue.Undefined;
        }

        #endregion

        #region DOM for scripts

        public void RunOnClick(Element e)
        {
            if (e.js == null) return;
            // Only a function stored in the element's own onclick property is called. A browser
            // also calls listeners added with addEventListener and bubbles the click to the
            // element's ancestors; neither happens here.
            var f = e.js.Get("onclick");
            var callable = f.IsObject() ? f.AsObject() as ICallable : null;
            if (callable == null) return;
            var ev = NewObject(engine.Object.PrototypeObject);
            ev.FastAddProperty("type", "click", true, true, true);
            ev.FastAddProperty("target", e.js, true, true, true);
            // preventDefault and stopPropagation exist only so that handlers can call them; they
            // do nothing here. The event object carries only type and target, whereas a browser's
            // click event also has coordinates, button and modifier-key fields.
            Function(ev, "preventDefault", 0, (t, a) => JsValue.Undefined);
            Function(ev, "stopPropagation", 0, (t, a) => JsValue.Undefined);
            Guard("onclick", () => callable.Call(e.js, new JsValue[] { ev }));
        }

        JsValue Wrap(Node n)
        {
            if (n == null) return JsValue.Null;
            if (n.js == null)
                n.js = new NodeObject(engine, n, n is Document ? documentProto : n is Element ? elementProto : nodeProto);
            return n.js;
        }

        JsValue Array(IEnumerable<Node> nodes)
        {
            var arr = engine.Array.Construct(new JsValue[0]);
            uint i = 0;
            foreach (var n in nodes)
                arr.Put((i++).ToString(CultureInfo.InvariantCulture), Wrap(n), false);
            return arr;
        }

        /// <summary>
        /// Scripts get only the members defined below. A browser DOM also has innerHTML,
        /// insertBefore, nextSibling, nodeType, querySelector, addEventListener and much more,
        /// which read as undefined here.
        /// </summary>
        void BuildPrototypes()
        {
            nodeProto = NewObject(engine.Object.PrototypeObject);
            Accessor<Node>(nodeProto, "parentNode", n => Wrap(n.parent), null);
            // childNodes and both getElementsByTagName build a new array on each call, holding the
            // nodes as they are at that moment. In a browser these are live collections that
            // follow later changes to the document.
            Accessor<Node>(nodeProto, "childNodes", n => Array(n.children), null);
            Accessor<Node>(nodeProto, "firstChild", n => Wrap(n.children.FirstOrDefault()), null);
            Accessor<Node>(nodeProto, "textContent", n => n.TextContent, (n, v) => n.SetText(TypeConverter.ToString(v)));
            Method<Node>(nodeProto, "appendChild", 1, (n, a) => { var c = NodeArg(a, 0); n.Insert(c, null); return Wrap(c); });
            Method<Node>(nodeProto, "removeChild", 1, (n, a) => { var c = NodeArg(a, 0); n.Remove(c); return Wrap(c); });

            elementProto = NewObject(nodeProto);
            Accessor<Element>(elementProto, "id", e => e.GetAttribute("id"), (e, v) => e.SetAttr("id", TypeConverter.ToString(v)));
            Accessor<Element>(elementProto, "tagName", e => e.TagName, null);
            Accessor<Element>(elementProto, "className", e => e.GetAttribute("class"), (e, v) => e.SetAttr("class", TypeConverter.ToString(v)));
            Accessor<Element>(elementProto, "href", e => e.GetAttribute("href"), (e, v) => e.SetAttr("href", TypeConverter.ToString(v)));
            Accessor<Element>(elementProto, "innerText", e => e.TextContent, (e, v) => e.SetText(TypeConverter.ToString(v)));
            Accessor<Element>(elementProto, "style", e => e.style ?? (e.style = new StyleObject(engine, doc)), null);
            Method<Element>(elementProto, "getAttribute", 1, (e, a) =>
            {
                var v = e.Attr(TypeConverter.ToString(Arg(a, 0)));
                return v == null ? JsValue.Null : new JsValue(v);
            });
            Method<Element>(elementProto, "setAttribute", 2, (e, a) =>
            {
                e.SetAttr(TypeConverter.ToString(Arg(a, 0)), TypeConverter.ToString(Arg(a, 1)));
                return JsValue.Undefined;
            });
            Method<Element>(elementProto, "click", 0, (e, a) => { e.DoClick(); return JsValue.Undefined; });
            Method<Element>(elementProto, "getElementsByTagName", 1, (e, a) => Array(Document.ByTag(e, TypeConverter.ToString(Arg(a, 0)))));

            documentProto = NewObject(nodeProto);
            Method<Document>(documentProto, "getElementById", 1, (d, a) => Wrap(d.ById(TypeConverter.ToString(Arg(a, 0)))));
            Method<Document>(documentProto, "getElementsByTagName", 1, (d, a) => Array(Document.ByTag(d, TypeConverter.ToString(Arg(a, 0)))));
            Method<Document>(documentProto, "createElement", 1, (d, a) => Wrap(new Element(d, TypeConverter.ToString(Arg(a, 0)))));
            Method<Document>(documentProto, "createTextNode", 1, (d, a) => Wrap(new TextNode(d, TypeConverter.ToString(Arg(a, 0)))));
            Accessor<Document>(documentProto, "body", d => Wrap(d.Body as Node), null);
            Accessor<Document>(documentProto, "title", d => d.TitleText, (d, v) => d.TitleText = TypeConverter.ToString(v));
        }

        Node NodeArg(JsValue[] a, int i)
        {
            var v = Arg(a, i);
            var o = v.IsObject() ? v.AsObject() as NodeObject : null;
            if (o == null) throw new JavaScriptException(engine.TypeError, "Argument " + (i + 1) + " is not a node");
            return o.Node;
        }

        T This<T>(JsValue thisObj) where T : Node
        {
            var o = thisObj.IsObject() ? thisObj.AsObject() as NodeObject : null;
            var n = o != null ? o.Node as T : null;
            if (n == null) throw new JavaScriptException(engine.TypeError, "Illegal invocation");
            return n;
        }

        void Method<T>(ObjectInstance target, string name, int length, Func<T, JsValue[], JsValue> f) where T : Node
        {
            Function(target, name, length, (t, a) => f(This<T>(t), a));
        }

        void Accessor<T>(ObjectInstance target, string name, Func<T, JsValue> get, Action<T, JsValue> set) where T : Node
        {
            var getter = new ClrFunctionInstance(engine, (t, a) => get(This<T>(t)));
            JsValue setter = set == null ? JsValue.Undefined
                : new ClrFunctionInstance(engine, (t, a) => { set(This<T>(t), Arg(a, 0)); return JsValue.Undefined; });
            target.FastSetProperty(name, new PropertyDescriptor((JsValue)getter, setter, false, true));
        }

        void Function(ObjectInstance target, string name, int length, Func<JsValue, JsValue[], JsValue> f)
        {
            target.FastAddProperty(name, new ClrFunctionInstance(engine, f, length), true, false, true);
        }

        ObjectInstance NewObject(ObjectInstance prototype)
        {
            return new ObjectInstance(engine) { Prototype = prototype, Extensible = true };
        }

        static JsValue Arg(JsValue[] a, int i)
        {
            return i < a.Length ? a[i] : JsValue.Undefined;
        }

        #endregion
    }
}
