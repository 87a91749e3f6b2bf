// Shared by the news and page tests: the stand-in for the product's site meomarket, started on a
// free port of 127.0.0.1 with its data in "market" of a temporary folder, and a domain of its own
// for each test, as meo.exe runs: with appSettings of its own (the stand-in's address,
// product.order_number 1) and an entry assembly (BuildNewsUrl reads its version; the test runner's
// domain has none; its company and product name the registry key). The domain's data carries the
// folder in ("folder") and the results out ("results").
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

// The page and news tests start Windows Forms in domains of their own; Mono initialises Gtk for
// the desktop colours in each, and two at once crash the process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace meo.Tests
{
    public abstract class ProgramDomain : IDisposable
    {
        protected readonly string m_Folder;
        protected readonly meomarket.MarketServer m_Market;

        protected ProgramDomain(string news_json)
        {
            m_Folder = Path.Combine(Path.GetTempPath(), "meo_" + GetType().Name + "_" + Guid.NewGuid().ToString("N"));
            string data = Path.Combine(m_Folder, "market");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, meomarket.MarketServer.NewsFileName), news_json);

            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            m_Market = new meomarket.MarketServer(port, data);
            m_Market.Start();
        }

        public void Dispose()
        {
            m_Market.Dispose();
            Directory.Delete(m_Folder, true);
        }

        protected Dictionary<string, object> RunInDomain(CrossAppDomainDelegate job)
        {
            string config = Path.Combine(m_Folder, "meo.config");
            File.WriteAllText(config, string.Format(
                "<configuration><appSettings><add key=\"meomarket.base_url\" value=\"{0}\" />" +
                "<add key=\"product.order_number\" value=\"1\" /></appSettings></configuration>", m_Market.BaseUrl));

            string entry = Path.Combine(m_Folder, "meo_entry.exe");
            CompilerResults compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = entry },
                "[assembly: System.Reflection.AssemblyCompany(\"meo.Tests\")]\n" +
                "[assembly: System.Reflection.AssemblyProduct(\"" + GetType().Name + "\")]\n" +
                "static class Program { static void Main() {} }");
            Assert.False(compiled.Errors.HasErrors);

            AppDomain domain = AppDomain.CreateDomain(GetType().Name, null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = config,
            });
            try
            {
                domain.SetData("folder", m_Folder);
                domain.ExecuteAssembly(entry);
                domain.DoCallBack(job);
                return domain.GetData("results") as Dictionary<string, object>;
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        #region in the test's domain

        protected static string Folder
        {
            get { return (string)AppDomain.CurrentDomain.GetData("folder"); }
        }

        /// <summary>
        /// Answers the modal dialogs at once (closing them: "no") and keeps their texts under "dialogs".
        /// </summary>
        protected static Timer AnswerDialogs(Dictionary<string, object> results)
        {
            var dialogs = new List<string>();
            results["dialogs"] = dialogs;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    dialogs.Add(f.Text + ": " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
                    f.Close();
                }
            };
            timer.Start();
            return timer;
        }

        protected static void Keep(Dictionary<string, object> results)
        {
            results["dialogs"] = ((List<string>)results["dialogs"]).ToArray();
            AppDomain.CurrentDomain.SetData("results", results);
        }

        #endregion
    }
}
