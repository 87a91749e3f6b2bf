// Stand-in for the browser engine that Mono's WebBrowser loads when MONO_BROWSER_ENGINE=webkit:
// script values handed to .NET (window.external). A script object arrives as an object of a type
// made at run time, one public property per member, so that
// obj.GetType().InvokeMember(name, BindingFlags.GetProperty, ...) reads its members.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Jint.Native;
using Jint.Native.Object;

namespace Mono.WebKit
{
    static class ClrObjects
    {
        static ModuleBuilder module;
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static object ToClr(JsValue v)
        {
            if (v.IsUndefined() || v.IsNull()) return null;
            if (v.IsString()) return v.AsString();
            if (v.IsBoolean()) return v.AsBoolean();
            if (v.IsNumber())
            {
                double d = v.AsNumber();
                if (d == Math.Floor(d) && d >= int.MinValue && d <= int.MaxValue) return (int)d;
                return d;
            }
            var o = v.AsObject();
            var node = o as NodeObject;
            if (node != null) return node.Node;
            if (o is ICallable) return null;
            if (v.IsDate()) return v.ToObject();
            if (v.IsArray())
            {
                var a = v.AsArray();
                uint len = Jint.Runtime.TypeConverter.ToUint32(a.Get("length"));
                var list = new object[len];
                for (uint i = 0; i < len; i++) list[i] = ToClr(a.Get(i.ToString()));
                return list;
            }
            return FromObject(o);
        }

        static object FromObject(ObjectInstance o)
        {
            var names = new List<string>();
            var values = new List<object>();
            foreach (var p in o.GetOwnProperties())
            {
                if (p.Value.Enumerable == false) continue;
                names.Add(p.Key);
                values.Add(ToClr(o.Get(p.Key)));
            }
            var type = TypeFor(names);
            var obj = Activator.CreateInstance(type);
            for (int i = 0; i < names.Count; i++)
                type.GetField("m" + i, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(obj, values[i]);
            return obj;
        }

        static Type TypeFor(List<string> names)
        {
            string key = string.Join("\u0001", names);
            lock (types)
            {
                Type t;
                if (types.TryGetValue(key, out t)) return t;
                if (module == null)
                {
                    var asm = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("mono-webkit-script-objects"), AssemblyBuilderAccess.Run);
                    module = asm.DefineDynamicModule("mono-webkit-script-objects");
                }
                var tb = module.DefineType("ScriptObject" + types.Count, TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.Sealed);
                tb.DefineDefaultConstructor(MethodAttributes.Public);
                for (int i = 0; i < names.Count; i++)
                {
                    var field = tb.DefineField("m" + i, typeof(object), FieldAttributes.Private);
                    var prop = tb.DefineProperty(names[i], PropertyAttributes.None, typeof(object), Type.EmptyTypes);
                    var get = tb.DefineMethod("get_" + names[i],
                        MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
                        typeof(object), Type.EmptyTypes);
                    var il = get.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, field);
                    il.Emit(OpCodes.Ret);
                    prop.SetGetMethod(get);
                }
                t = tb.CreateType();
                types.Add(key, t);
                return t;
            }
        }
    }
}
