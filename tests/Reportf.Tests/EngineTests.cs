/*
 * Exercises the report engine end to end. Each test builds a Store from JSON or from attributed
 * objects, wraps it in a Context and streams an ASCII template through Engine.Do into a byte
 * report. It then checks the decoded text, the raw bytes or the engine's static log state.
 * Generate registers the standard functions plus any extra ones, adds a fixed PrintDate parameter
 * and turns ShowLog off before delegating to GenerateFrom. Tests that need a different store setup
 * call GenerateFrom directly. Font control words are stripped before most comparisons, so the
 * assertions depend only on the substituted text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GALRIRIX.UDoc.Reportf;
using Xunit;

namespace Reportf.Tests
{
    /// <summary>
    /// The engine keeps static state (current writer, log, font), so all its tests sit in one
    /// class and run one after another.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Reports are decoded with code page 1251 because the engine writes inserted values in
        /// that encoding, as the byte-level escape test checks directly.
        /// </summary>
        static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);

        /// <summary>
        /// Functions registered beside StandartFunctions, as meo registers its MeoFunctions.
        /// </summary>
        class UpperFunctions : IFunctions
        {
            /// <summary>
            /// A new list is built on every read, so a caller changing it cannot alter the names
            /// this instance answers to.
            /// </summary>
            public IList<string> FunctionNames { get { return new List<string> { "Upper" }; } }

            public string Invoke(string name, params string[] arg)
            {
                // An unknown name or a call with no arguments yields an empty string instead of
                // throwing, so #$Upper(#Org#)# upper-cases the value already substituted for Org.
                return name == "Upper" && arg.Length > 0 ? arg[0].ToUpper() : string.Empty;
            }
        }

        /// <summary>
        /// Joins Store, Context and Engine.Do as PrintHelper.GenerateDocument does and returns the
        /// report bytes.
        /// </summary>
        static byte[] Generate(string template, string json, params IFunctions[] functions)
        {
            Store store = new Store();
            store.AddFunctions(new StandartFunctions());
            foreach (var f in functions) store.AddFunctions(f);
            store.AddJson(json);
            // PrintDate is a custom parameter rather than a JSON value, and the first test shows
            // both kinds inserted side by side.
            store.AddCustomParameter("PrintDate", "1 января 2024 г.");
            // ShowLog is static and the log-window test turns it on, so it is reset here before
            // every generated report.
            Engine.ShowLog = false;
            return GenerateFrom(store, template);
        }

        static byte[] GenerateFrom(Store store, string template)
        {
            // The template is encoded as ASCII, so non-ASCII names in a template must arrive as
            // RTF \'xx escapes, as in the escape test.
            using (var tpl = new MemoryStream(Encoding.ASCII.GetBytes(template)))
            using (var report = new MemoryStream())
            {
                Engine.Do(tpl, new Context(store), report);
                return report.ToArray();
            }
        }

        static string WithoutFontWords(byte[] report)
        {
            // Removes every \fN control word together with its trailing space, including the one
            // the engine writes before an inserted value, so the checks ignore font numbering.
            return Regex.Replace(Cp1251.GetString(report), @"\\f\d+ ", string.Empty);
        }

        [Fact]
        public void FillsRtfTemplateFromJson()
        {
            // The template covers a plain name, a custom parameter, an array loop with $IfNotLast
            // as separator, a registered function taking a nested name, and a name absent from the
            // JSON.
            string template =
@"{\rtf1\ansi\ansicpg1251\deff0
{\fonttbl{\f0\fswiss\fcharset0 Arial;}{\f1\froman\fcharset204 Times New Roman;}}
\f1 #Org#, #PrintDate#\par
#Staff[#FIO##$IfNotLast("";"")# ]#\par
#$Upper(#Org#)#\par
#Missing#\par
}";
            string json = @"{""Org"": ""ООО Ромашка"", ""Staff"": [{""FIO"": ""Иванов""}, {""FIO"": ""Петров""}]}";

            string text = WithoutFontWords(Generate(template, json, new UpperFunctions()));

            // The separator appears between the two array items but not after the last one, and
            // the missing name leaves an empty paragraph rather than its marker.
            Assert.Contains("ООО Ромашка, 1 января 2024 г.\\par\nИванов; Петров \\par\nООО РОМАШКА\\par\n\\par\n}", text);
            // A missing name is recorded in the static LogInsertingEmptyParameters with an empty
            // value and paired with false.
            Assert.Contains(new KeyValuePair<KeyValuePair<string, string>, bool>(
                new KeyValuePair<string, string>("Missing", string.Empty), false), Engine.LogInsertingEmptyParameters);
        }

        [Fact]
        public void CalibriTakesAFreeFontNumber()
        {
            // The font table already uses numbers 0 and 2, so the added Calibri entry gets 3, one
            // past the highest number, not the unused 1.
            string text = Cp1251.GetString(Generate(@"{\fonttbl{\f0\fcharset0 Arial;}{\f2\fcharset0 Courier;}}#Org#", @"{""Org"": ""Ромашка""}"));

            // Calibri is appended inside the font table with charset 204, and the inserted value
            // is preceded by the \f3 word that selects it.
            Assert.Equal(@"{\fonttbl{\f0\fcharset0 Arial;}{\f2\fcharset0 Courier;}{\f3\fnil\fcharset204 Calibri;}}\f3 Ромашка", text);
        }

        [Fact]
        public void FunctionArgumentsKeepTheirTextAndSkipWhatNamesNoFunction()
        {
            string json = @"{""Org"": {""Name"": ""Ромашка""}}";
            // Quoted and numeric literals are concatenated as written. An argument calling an
            // unregistered function contributes nothing. $Org.Name is not a function either, so it
            // is skipped rather than resolved as a data path.
            Assert.Equal("a15", WithoutFontWords(Generate(@"#$IfNotLast(""a"", 15)#", json)));
            Assert.Equal("", WithoutFontWords(Generate("#$IfNotLast($Nope(1))#", json)));
            Assert.Equal("a", WithoutFontWords(Generate(@"#$IfNotLast(""a"", $Nope(1))#", json)));
            Assert.Equal("a", WithoutFontWords(Generate(@"#$IfNotLast(""a"", $Org.Name)#", json)));
        }

        [Fact]
        public void NameInEscapesIsDecodedAndValueIsWrittenIn1251()
        {
            // "Имя" written by Word as \'xx escapes, with a control group in the middle.
            byte[] report = Generate(@"<#\'c8\'ec{\b0 \'ff}#>", @"{""Имя"": ""Анна""}");

            // Expected bytes are the ASCII prefix with its font word, then the value encoded in
            // 1251, then the closing character. The control group inside the name leaves nothing
            // in the output.
            var expected = new List<byte>(Encoding.ASCII.GetBytes(@"<\f0 "));
            expected.AddRange(Cp1251.GetBytes("Анна"));
            expected.Add((byte)'>');
            Assert.Equal(expected.ToArray(), report);
            // "Имя1": letters after an escape belong to the name.
            Assert.Equal("Анна", WithoutFontWords(Generate(@"#\'c8\'ec\'ff1#", @"{""Имя1"": ""Анна""}")));
        }

        [Fact]
        public void TableRowSeesItsObjectsAndEnclosingData()
        {
            string json = @"{""Org"": ""Ромашка"", ""Staff"": [{""FIO"": ""Иванов"", ""Pos"": {""Name"": ""врач""}}]}";

            // Inside the loop, FIO and Pos.Name resolve against the current array item, while Org
            // falls back to the root object.
            string text = WithoutFontWords(Generate("#Staff[#FIO#/#Pos.Name#/#Org#]#", json));

            Assert.Equal("Иванов/врач/Ромашка", text);
            // The paragraph mark after the opening line is dropped; arrays of arrays are tables too.
            Assert.Equal("Иванов\\par\n", WithoutFontWords(Generate("#Staff[\\par\n#FIO#\\par\n]#", json)));
            Assert.Equal("12", WithoutFontWords(Generate("#M[#M[#x#]#]#", @"{""M"": [[{""x"": ""1""}], [{""x"": ""2""}]]}")));
        }

        [Fact]
        public void ShowLogOpensLogWindowWithInsertedNames()
        {
            // The store is built straight from JSON, bypassing Generate, so ShowLog can be
            // switched on for this single run.
            var store = new Store(@"{""Name"": ""Анна""}");
            using (var tpl = new MemoryStream(Encoding.ASCII.GetBytes("#Name# #Missing#")))
            using (var report = new MemoryStream())
            {
                Engine.ShowLog = true;
                Engine.Do(tpl, new Context(store), report);
            }

            // The log window is a single shared instance, so it is closed in finally to keep later
            // tests from finding it open.
            var log = GALRIRIX.UDoc.Reportf.Log.Log.Instance;
            try
            {
                Assert.True(log.Visible);
                // Each list row is read as name=value from its first two subitems; the missing
                // name shows an empty value.
                var rows = log.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
                    .Select(i => i.SubItems[0].Text + "=" + i.SubItems[1].Text).ToList();
                Assert.Equal(new[] { "Name=Анна", "Missing=" }, rows);
                // Engine.Do leaves ShowLog off after opening the log, so the switch covers only
                // one run.
                Assert.False(Engine.ShowLog);
            }
            finally
            {
                log.Close();
            }
        }

        /// <summary>
        /// Each Property attribute gives the name used in templates, then the display name and
        /// description that appear in the skeleton and help.
        /// </summary>
        class Order
        {
            [Property("Org", "Организация", "Название организации")]
            public string Org = "Ромашка";

            [Property("Staff", "Сотрудники", "Список сотрудников")]
            public List<Person> Staff = new List<Person> { new Person() };
        }

        class Person
        {
            [Property("FIO", "ФИО", "Фамилия, имя, отчество")]
            public string FIO = "Иванов";
        }

        /// <summary>
        /// A dictionary field contributes its own keys and values instead of the attribute's name,
        /// as the skeleton check below shows.
        /// </summary>
        class Codes
        {
            [Property("Codes", "Коды", "Коды организации")]
            public Dictionary<string, string> Items = new Dictionary<string, string> { { "Ogrn", "102" } };
        }

        [Fact]
        public void AttributedObjectFillsTemplateAndDescribesItsNames()
        {
            var store = new Store(new Order());
            Assert.Equal("Ромашка: Иванов", WithoutFontWords(GenerateFrom(store, "#Org#: #Staff[#FIO#]#")));

            // A string field maps to its display name, description and empty Fields. A list field
            // puts its item's skeleton in a one-element Fields array, written before Name and
            // Description.
            Assert.Equal(@"{""Org"":{""Name"":""Организация"",""Description"":""Название организации"",""Fields"":""""}," +
                @"""Staff"":{""Fields"":[{""FIO"":{""Name"":""ФИО"",""Description"":""Фамилия, имя, отчество"",""Fields"":""""}}],""Name"":""Сотрудники"",""Description"":""Список сотрудников""}}",
                Store.GenerateJsonSkeleton(new Order()));

            // Help entries follow field order, and the list field becomes a PropertyCollection
            // holding its item type's properties.
            var help = Store.GenerateCHMhelp(new List<Type> { typeof(Order) }, null);
            Assert.Equal(new[] { "Org", "Staff" }, help.Select(p => p.NameToReplace));
            Assert.Equal("FIO", ((PropertyCollection)help[1]).Items.Single().NameToReplace);

            Assert.Equal(@"{""Ogrn"":""102""}", Store.GenerateJsonSkeleton(new Codes()));
            var keyed = new Store();
            // Adding the object under a key nests its names below that key, so the template
            // reaches them with a dotted path.
            keyed.AddObject("order", new Order());
            Assert.Equal("Ромашка", WithoutFontWords(GenerateFrom(keyed, "#order.Org#")));
        }
    }
}
