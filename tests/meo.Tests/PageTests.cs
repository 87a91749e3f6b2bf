// The program's page (html/index.html + js/meo-arm.js) in the main window as Program builds it
// (Main hosting UCBrowser), run by the browser engine stand-in (MONO_BROWSER_ENGINE=webkit, set
// here before the first WebBrowser is made). Each test runs in its own domain as meo.exe runs
// (ProgramDomain; the entry assembly's company and product name the registry key of the recent files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using meo.Forms;
using Xunit;

namespace meo.Tests
{
    public class PageTests : ProgramDomain
    {
        const string Meo =
            "{\"tables\":{},\"data\":{" +
            "\"MedicalCustomer\":{\"1\":{\"ID\":\"1\",\"title\":\"ООО Ромашка\",\"ogrn\":\"1027700000001\",\"okved\":\"10.1\",\"budget\":\"0\"," +
            "\"employer_name\":\"Сидоров Олег Петрович\",\"employer_position\":\"Генеральный директор\"," +
            "\"agent_name\":\"Петров Пётр Петрович\",\"agent_position\":\"главный инженер\"}}," +
            "\"Staff\":{" +
            "\"1\":{\"ID\":\"1\",\"last_name\":\"Иванова\",\"first_name\":\"Анна\",\"middle_name\":\"\",\"sex\":\"f\",\"birthday\":\"05.03.1980\"," +
            "\"appointment\":\"Сварщик\",\"department\":\"Цех 1\",\"experience\":\"24\",\"issues\":[{\"id\":null,\"number\":\"1.2.\"}],\"works\":[]}," +
            "\"2\":{\"ID\":\"2\",\"last_name\":\"Бобров\",\"first_name\":\"Иван\",\"sex\":\"m\",\"birthday\":\"\"," +
            "\"appointment\":\"Токарь\",\"experience\":\"3\",\"issues\":[],\"works\":[{\"id\":null,\"number\":\"4.\"}]}}}}";

        // as an older version wrote it: no Migrations table, the customer without the later fields
        const string OlderMeo =
            "{\"tables\":{\"MedicalCustomer\":{\"fields\":[\"ID\",\"title\",\"ogrn\",\"okved\"],\"auto_increment\":2}," +
            "\"Staff\":{\"fields\":[\"ID\",\"last_name\"],\"auto_increment\":2}}," +
            "\"data\":{\"MedicalCustomer\":{\"1\":{\"ID\":\"1\",\"title\":\"ООО Старое\",\"ogrn\":\"1027700000002\",\"okved\":\"1\"}}," +
            "\"Staff\":{\"1\":{\"ID\":\"1\",\"last_name\":\"Старов\",\"issues\":[],\"works\":[]}}}}";

        public PageTests() : base("{ \"distrib_version_number\": 1, \"articles\": [] }")
        {
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
        }

        #region in the page domain

        /// <summary>
        /// The main window as Program shows it, with a file to open (null: the most recent one,
        /// none here, so a new one); returns once the page and its script have loaded the content.
        /// Message boxes are answered at once and their texts kept under "dialogs".
        /// </summary>
        static Main StartMain(string file_to_open, Dictionary<string, object> results)
        {
            UCBrowser.relative_path_to_index_html = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "html", "index.html");
            Registry.CurrentUser.DeleteSubKeyTree(Base.RegistryKeyName, false);

            AnswerDialogs(results);

            var main = new Main();
            main.FileToOpen_OnDocumentCompleted = file_to_open;
            main.Show();
            WaitFor(() => Document(main) != null && Document(main).InvokeScript("cpw_meo_arm_GetContentRevision") != null
                && !Application.OpenForms.OfType<Progress>().Any());
            return main;
        }

        static UCBrowser Browser(Main main)
        {
            return main.Controls.OfType<UCBrowser>().Single();
        }

        static HtmlDocument Document(Main main)
        {
            return Browser(main).Controls.OfType<WebBrowser>().Single().Document;
        }

        static void WaitFor(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                if (DateTime.Now > until)
                    throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Closes the window with nothing left to save, so no save proposal is shown.
        /// </summary>
        static void Close(Main main)
        {
            Browser(main).Content.New();
            main.Close();
            main.Dispose();
        }

        #endregion

        static void NewSetSaveOpen()
        {
            var r = new Dictionary<string, object>();
            Main main = StartMain(null, r);
            IModel content = Browser(main).Content;
            r["new"] = string.Format("{0} {1} {2} {3}", content.getRecordsCount(), content.isOgranizationValid(), content.NeedSave, content.CurrentFileName);

            content.setContentText(Meo, "meo");
            r["set"] = string.Format("{0} {1} {2} {3}", content.getRecordsCount(), content.getInvalidRecordsCount(), content.isOgranizationValid(), content.NeedSave);
            r["default_name"] = content.getDefaultFileName();

            string file = Path.Combine(Folder, "order.meo");
            content.SaveAs(file);
            r["saved_need_save"] = content.NeedSave;
            r["saved"] = File.ReadAllText(file);

            string older = Path.Combine(Folder, "older.meo");
            File.WriteAllText(older, OlderMeo);
            content.Open(older);
            r["opened"] = content.getContentText("meo");
            r["opened_state"] = string.Format("{0} {1} {2}", content.getRecordsCount(), content.NeedSave, content.CurrentFileName == older);
            // the opened content changed on the page: the next revision check wants saving
            Document(main).InvokeScript("cpw_meo_arm_SetContentFromFile", new object[] { OlderMeo.Replace("Старов", "Новиков"), "meo" });
            ((Content)content).UpdateRevision();
            r["changed_need_save"] = content.NeedSave;
            // the page's Save link saves a file that has a name
            Document(main).InvokeScript("eval", new[] { "document.getElementById('cpw-meo-arm-save').click()" });
            r["link_saved"] = content.NeedSave + " " + File.ReadAllText(older).Contains("Новиков");

            Close(main);
            Keep(r);
        }

        [Fact]
        public void Content_NewSetSaveAndOpenOlderFile()
        {
            var r = RunInDomain(NewSetSaveOpen);

            Assert.Empty((string[])r["dialogs"]);
            Assert.Equal("0 False False ", r["new"]);
            Assert.Equal("2 1 True True", r["set"]);
            Assert.Equal("ООО Ромашка", r["default_name"]);
            Assert.Equal(false, r["saved_need_save"]);

            // the upload portion the program builds from the page's content
            UploadPortion portion = MeoDataHelper.GetToUpload((string)r["saved"]);
            Assert.Equal("ООО Ромашка", portion.inspection.Customer.Name);
            Assert.Equal("Сидоров Олег Петрович", portion.inspection.EmployerFIO);
            Assert.Equal(new[] { "Иванова Анна 05.03.1980 1.2.", "Бобров Иван  " },
                portion.records.Select(c => string.Format("{0} {1} {2} {3}", c.lastName, c.firstName, c.birthday, c.issues.ToCommaSeparatedString())));
            Assert.False(new Migrations().InitMigrationsNeedUpgrade((string)r["saved"]));

            // the older file was upgraded on opening and not marked as changed
            Assert.Equal("1 False True", r["opened_state"]);
            var opened = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject((string)r["opened"]);
            var data = (Dictionary<string, object>)opened["data"];
            var migrations = ((Dictionary<string, object>)data["Migrations"]).Values.Cast<Dictionary<string, object>>();
            Assert.Equal(new[] { "00000001_Initial" }, migrations.Select(m => (string)m["Name"]));
            var customer = (Dictionary<string, object>)((Dictionary<string, object>)data["MedicalCustomer"])["1"];
            Assert.Equal("0", customer["budget"].ToString());
            Assert.Equal(0, customer["nums_all_total"]);
            Assert.Equal(true, r["changed_need_save"]);
            Assert.Equal("False True", r["link_saved"]);
        }

        /// <summary>
        /// A workbook in the README's layout: the organisation in C2:C4 of the card sheet, the card
        /// table's named cell in A6 with one card under it, the summary (if any) on a sheet of its
        /// own under the named cell B1, its rows labelled in A.
        /// </summary>
        static string CreateWorkbook(IWorkbook workbook, string file, string[] names, string[] organization, object[] card, double[][] summary)
        {
            ISheet sheet = workbook.CreateSheet("Список");
            for (int i = 0; i < organization.Length; i++)
                sheet.CreateRow(i + 1).CreateCell(2).SetCellValue(organization[i]);
            sheet.CreateRow(5).CreateCell(0).SetCellValue(names[0]);
            IRow row = sheet.CreateRow(6);
            ICellStyle date_style = workbook.CreateCellStyle();
            date_style.DataFormat = workbook.CreateDataFormat().GetFormat("dd.mm.yyyy");
            for (int c = 0; c < card.Length; c++)
            {
                if (card[c] is DateTime)
                {
                    row.CreateCell(c).SetCellValue((DateTime)card[c]);
                    row.GetCell(c).CellStyle = date_style;
                }
                else if (card[c] is double)
                    row.CreateCell(c).SetCellValue((double)card[c]);
                else if (card[c] != null)
                    row.CreateCell(c).SetCellValue((string)card[c]);
            }
            foreach (string name in names)
            {
                IName n = workbook.CreateName();
                n.NameName = name;
                n.RefersToFormula = "'Список'!$A$6";
            }
            if (summary != null)
            {
                ISheet summary_sheet = workbook.CreateSheet("Сводка");
                summary_sheet.CreateRow(0).CreateCell(1).SetCellValue("всего");
                for (int r = 0; r < summary.Length; r++)
                {
                    IRow summary_row = summary_sheet.CreateRow(r + 1);
                    summary_row.CreateCell(0).SetCellValue("строка " + r);
                    for (int c = 0; c < summary[r].Length; c++)
                        summary_row.CreateCell(c + 1).SetCellValue(summary[r][c]);
                }
                IName n = workbook.CreateName();
                n.NameName = "СВОДКА_ВСЕГО";
                n.RefersToFormula = "'Сводка'!$B$1";
            }
            file = Path.Combine(Folder, file);
            using (var fs = new FileStream(file, FileMode.Create))
                workbook.Write(fs);
            return file;
        }

        static void ImportFiles()
        {
            var r = new Dictionary<string, object>();
            string mee = Path.Combine(Folder, "order.mee");
            MeoDataHelper.WriteMee(Meo, mee);
            Main main = StartMain(mee, r);
            IModel content = Browser(main).Content;
            r["mee"] = string.Format("{0} {1} {2}", content.getRecordsCount(), content.NeedSave, content.CurrentFileName == null);
            Close(main);

            var mec = new СписокКонтингента
            {
                Организация = new Организация { Наименование = "ООО Оценка", ОГРН = "1027700000003", ОКВЕД = "20.1" },
                Сотрудники = new Сотрудники(),
            };
            Сотрудник employee = mec.Сотрудники.CreateAndAdd();
            employee.Профессия = new Профессия { Название = "Лаборант", СтажМесяцев = 14 };
            employee.Пол = Пол.Женский;
            employee.ВредныеФакторы = new ВредныеФакторы();
            employee.ВредныеФакторы.Add("3.1.", "");
            employee.ВидыРабот = new ВидыРабот();
            string mec_file = Path.Combine(Folder, "list.mec");
            MecDataHelper.WriteMec(mec, mec_file);
            main = StartMain(mec_file, r);
            content = Browser(main).Content;
            r["mec"] = string.Format("{0} {1} {2} {3} {4}", content.getRecordsCount(), content.getInvalidRecordsCount(),
                content.isOgranizationValid(), content.NeedSave, content.CurrentFileName == null);

            content.SaveAs(Path.Combine(Folder, "list.meo"));

            // a 302n .xls with the organisation and the summary, then a 29n .xlsx with only
            // the OKVED and no summary, as the file menu's Excel import reads them
            FileHelper.ImportFromExcel(main, Document(main), CreateWorkbook(new NPOI.HSSF.UserModel.HSSFWorkbook(), "list302.xls",
                new[] { "НОМЕР_СНИЛС" }, new[] { "ООО Ромашка", "1027700132195", "62.01" },
                new object[] { "112-233-445 95", "петров", "иван", "сергеевич", "м", new DateTime(1979, 1, 2), "Сварщик", "Цех 1", null, 120.0, "1.2", "4.1" },
                new[] { new[] { 10.0, 4, 1, 0 }, new[] { 8.0, 3, 0, 1 }, new[] { 6.0, 2, 0, 0 }, new[] { 1.0, 0, 0, 0 } }));
            FileHelper.ImportFromExcel(main, Document(main), CreateWorkbook(new XSSFWorkbook(), "list29.xlsx",
                new[] { "Фамилия", "ФАКТОРЫ_И_РАБОТЫ" }, new[] { "", "", "62.02" },
                new object[] { "иванова", "анна", "петровна", "123-456-789 00", "ж", new DateTime(1985, 4, 7), "Оператор", "Цех 2", null, 36.0, "1.2, 4.1" },
                null));
            ((Content)content).UpdateRevision();
            r["excel"] = string.Format("{0} {1} {2}", content.getRecordsCount(), content.isOgranizationValid(), content.NeedSave);
            r["content"] = content.getContentText("meo");
            Close(main);
            Keep(r);
        }

        [Fact]
        public void Imports_MeeAndMecOnStart_ExcelCardsOrganizationAndSummaryIntoThePage()
        {
            var r = RunInDomain(ImportFiles);

            Assert.Empty((string[])r["dialogs"]);
            // imported content is new and unsaved: it has no file name
            Assert.Equal("2 True True", r["mee"]);
            // the estimation list carries no names or birthdays: its card is not valid
            Assert.Equal("1 1 True True True", r["mec"]);
            Assert.Equal("3 True True", r["excel"]);

            UploadPortion portion = MeoDataHelper.GetToUpload((string)r["content"]);
            Customer customer = portion.inspection.Customer;
            Assert.Equal("ООО Ромашка 1027700132195 62.02", string.Join(" ", customer.Name, customer.OGRN, customer.OKVED));
            Assert.Equal(new[] { 10, 4, 1, 0, 8, 3, 0, 1, 6, 2, 0, 0, 1, 0, 0, 0 }, new[] {
                customer.nums_all_total, customer.nums_all_woman, customer.nums_all_child, customer.nums_all_invalid,
                customer.nums_hazard_total, customer.nums_hazard_woman, customer.nums_hazard_child, customer.nums_hazard_invalid,
                customer.nums_periodic_total, customer.nums_periodic_woman, customer.nums_periodic_child, customer.nums_periodic_invalid,
                customer.nums_patholog_total, customer.nums_patholog_woman, customer.nums_patholog_child, customer.nums_patholog_invalid });
            Record from_mec = portion.records[0];
            Assert.Equal("f 14 3.1. 1", string.Join(" ", from_mec.sex, from_mec.dutyPeriod, from_mec.issues.ToCommaSeparatedString(), from_mec.orderVersion));
            Record from_xls = portion.records[1];
            Assert.Equal("Петров Иван Сергеевич m 02.01.1979 120 Сварщик 1 1.2. 4.1.",
                string.Join(" ", from_xls.FIO, from_xls.sex, from_xls.birthday, from_xls.dutyPeriod, from_xls.appointment,
                    from_xls.orderVersion, from_xls.issues.ToCommaSeparatedString(), from_xls.works.ToCommaSeparatedString()));
            Record from_xlsx = portion.records[2];
            Assert.Equal("Иванова Анна Петровна f 07.04.1985 36 Оператор Цех 2",
                string.Join(" ", from_xlsx.FIO, from_xlsx.sex, from_xlsx.birthday, from_xlsx.dutyPeriod, from_xlsx.appointment, from_xlsx.department));
            Assert.Equal("2 1.2.,4.1.", from_xlsx.orderVersion + " " + from_xlsx.hazards.ToCommaSeparatedString());
        }

        static void ReportAndPriceRequest()
        {
            var r = new Dictionary<string, object>();
            Main main = StartMain(null, r);
            IModel content = Browser(main).Content;
            content.setContentText(Meo, "meo");
            HtmlDocument doc = Document(main);

            // the page builds the report and clicks its print link; the program's handler
            // (OpenPrintReport) cannot read the script object under Mono and fails there (its
            // error goes to the thread exception handler), so the report is read here by the
            // script's own eval
            string handler_error = null;
            Application.ThreadException += (s, e) => handler_error = e.Exception.StackTrace;
            doc.InvokeScript("cpw_meo_arm_GenerateReport", new[] { "order" });
            r["handler_error"] = handler_error;
            r["report"] = doc.InvokeScript("eval", new[] { "cpw_meo_arm_GetReportToPrint().content" });

            // two requests at once, the first to a site that does not answer: each gets its callback
            doc.InvokeScript("eval", new[] { "var statuses = []; var show = ajax_callback; ajax_callback = function (s, t) { statuses.push(s); show(s, t); }" });
            string site = (string)doc.InvokeScript("eval", new[] { "cpw_meo_arm_base_meomarket_url" });
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            doc.InvokeScript("cpw_meo_arm_Set_base_meomarket_api_url", new[] { "http://" + closed.LocalEndpoint + "/" });
            closed.Stop();
            doc.InvokeScript("cpw_meo_arm_SendPriceRequest");
            doc.InvokeScript("cpw_meo_arm_Set_base_meomarket_api_url", new[] { site });
            doc.InvokeScript("cpw_meo_arm_SendPriceRequest");
            WaitFor(() => "2" == doc.InvokeScript("eval", new[] { "statuses.length" }).ToString());
            r["statuses"] = doc.InvokeScript("eval", new[] { "statuses.join(' ')" });
            r["answer"] = doc.GetElementById("cpw-meo-arm-price-answer").InnerText;

            Close(main);
            Keep(r);
        }

        [Fact]
        public void Report_AndPriceRequest_FromThePage()
        {
            var r = RunInDomain(ReportAndPriceRequest);

            Assert.Empty((string[])r["dialogs"]);
            Assert.Contains("OpenPrintReport", (string)r["handler_error"]);
            string report = meo.PrintHelper.ApplyFunctions((string)r["report"]);
            Assert.Contains("согласно поименному списку (2 чел.)", report);
            Assert.Contains("возложить на главного инженера Петрова Петра Петровича.", report);
            Assert.Contains("Генеральный директор ____________________ Сидоров Олег Петрович", report);

            // the site's answer reached the page; the request is the only one the site holds
            Assert.Equal("500 200", r["statuses"]);
            Assert.StartsWith("Ответ на запрос цен: ", (string)r["answer"]);
            string folder = Directory.GetDirectories(Path.Combine(m_Market.DataFolder, meomarket.MarketServer.PriceRequestsFolderName)).Single();
            var fields = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(folder, "fields.json")));
            Assert.Contains("ООО Ромашка", fields["Комментарий"]);
            // the page's list is the program's own .mec format
            СписокКонтингента mec = MecDataHelper.ReadMec(Path.Combine(folder, "СписокКонтингента.mec"));
            Assert.Equal("ООО Ромашка", mec.Организация.Наименование);
            Assert.Equal(new[] { "Женский 24 1.2.", "Мужской 3 " },
                mec.Сотрудники.Select(c => string.Format("{0} {1} {2}", c.Пол, c.Профессия.СтажМесяцев,
                    string.Join(",", c.ВредныеФакторы.Select(f => f.Номер)))));
        }
    }
}
