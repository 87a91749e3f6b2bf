/*
 * Checks that PrintHelper.GenerateDocument fills an RTF template from JSON data. The template goes
 * into a per-test folder, which is set as both PrintHelper's static template path and its output
 * path before generation.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace meo.Tests
{
    public class ReportTests : IDisposable
    {
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "meo_report_" + Guid.NewGuid().ToString("N"));

        public ReportTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        [Fact]
        public void GenerateDocument_FillsTemplateWithDataAndMeoFunctions()
        {
            // In this template, #name# inserts a field, #Staff[...]# repeats its body for each
            // array item, and #$Func(...)# calls a function. For example, FormatExperience turns
            // 26 into "2 г.2 мес." and 3 into "3 мес.", and IfNotLast writes ";" after every item
            // but the last.
            File.WriteAllText(Path.Combine(m_Folder, "list.rtf"),
@"{\rtf1\ansi\ansicpg1251{\fonttbl{\f0\froman\fcharset204 Times New Roman;}}
#title#\par
#Staff[#last_name# #$FormatExperience(#experience#)##$IfNotLast("";"")# ]#\par
}", Encoding.ASCII);
            PrintHelper.PathToTemplates = m_Folder;
            PrintHelper.PathToGeneratedFiles = m_Folder;

            string result = PrintHelper.GenerateDocument("list.rtf", "Список",
                "{\"title\": \"ООО Ромашка\", \"Staff\": [{\"last_name\": \"Иванова\", \"experience\": \"26\"}, {\"last_name\": \"Бобров\", \"experience\": \"3\"}]}");

            // The result path is the output folder, then the document name and an underscore, then
            // a suffix.
            Assert.StartsWith(Path.Combine(m_Folder, "Список_"), result);
            // The output is read as code page 1251, and font switches such as "\f0 " are removed
            // so the checks do not depend on where those switches fall.
            string text = Regex.Replace(File.ReadAllText(result, Encoding.GetEncoding(1251)), @"\\f\d+ ", string.Empty);
            Assert.Contains("ООО Ромашка\\par", text);
            Assert.Contains("Иванова 2 г.2 мес.; Бобров 3 мес. \\par", text);
        }
    }
}
