/*
 * Maps organization (customer) data between four shapes: server table rows, string-keyed
 * dictionaries, XML files and in-memory objects. Base holds static helpers: building an empty row
 * for a named table, reading dictionary values tolerantly, timestamp suffixes, registry key paths
 * and work-number cleanup. Customer uses these helpers to go from server rows (FromRow) and
 * dictionaries (CreateFromStaffJson) to objects, and back through ToRow, Insert, Update and
 * ToJson. FindDuplicates queries the server by name and by OGRN and merges the hits by row id.
 * CompareCustomers describes how a file copy differs from a database copy and says whether the
 * differences may be applied automatically. UploadPortion serializes upload batches and record
 * lists with XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using CPW.Extra;

namespace meo
{
    /// <summary>
    /// Customer derives from this class, so Customer's code calls these static helpers without
    /// qualification.
    /// </summary>
    public class Base
    {
        /**
         * Для внесения в таблицу
         */
        public static Row CreateRow(string TableName)
        {
            // The row carries only a table identity and fields; its id_Row is left for the caller
            // to set, as Customer.ToRow does.
            Row res = new Row();
            res.Table = new TableIdentity();
            res.Table.Name = TableName;
            // If Row's constructor leaves Fields null, an empty FieldSet is created here so that
            // callers can call Add straight away.
            if (res.Fields == null)
                res.Fields = new FieldSet();
            return res;
        }

        /**
         * Опасные и рискованные методы работы со словарем
         * т.к. библиотека API достает его с сервера.
         * Их методы служебные.
         */
        public static string SafeGetDictionaryField(Dictionary<string,object> d, string name)
        {
            // Null is returned both for a missing key and for a stored null, so callers cannot
            // tell these apart. Any other value becomes its ToString text; for example, boolean
            // true gives "True".
            object value;
            if (!d.TryGetValue(name, out value))
                return null;
            if (value == null)
                return null;
            return value.ToString();
        }

        /// <summary>
        /// ires is left unchanged when the key is missing or its value is null, so the caller's
        /// value acts as the default. If the value is not an Int32 and its text does not parse,
        /// TryParse writes 0 into ires.
        /// </summary>
        public static void SafeGetDictionaryIntField(Dictionary<string, object> d, string name, ref int ires)
        {
            object value;
            // Boxed Int32 values are copied directly. Other types go through their text: a long 42
            // gives "42" and parses to 42, while a double 1.5 gives text that does not parse, so
            // the result is 0.
            if (d.TryGetValue(name, out value))
            {
                if (value is Int32)
                    ires = (int)value;
                else if (value != null)
                    Int32.TryParse(value.ToString(), out ires);
            }
        }





        // КЛИЕНТ---------------------//
        public static GALRIRIX.Common.ITimeProvider time_provider = new GALRIRIX.Common.SimpleTimeProvider();

        /// <summary>
        /// Reads the clock through the public, assignable time_provider field, so another clock can
        /// be put in place. The digits run from year down to second with a 24-hour hour, so names
        /// with this suffix sort in time order as plain text.
        /// </summary>
        public static string FileTimePostfix()
        {
            return time_provider.Now.ToString("yyyyMMdd_HHmmss");
        }


        /// <summary>
        /// WinForms takes CompanyName and ProductName from the assembly, so the path is relative
        /// and the registry hive is chosen by whoever opens it.
        /// </summary>
        public static string RegistryKeyName
        {
            get { return String.Format(@"SOFTWARE\{0}\{1}", Application.CompanyName, Application.ProductName); }
        }

        public static string DefaultRegistryKeyNameForReports
        {
            get { return RegistryKeyName + @"\ReportDefaultParams"; }
        }

        /// <summary>
        /// Expects a non-null string. Example: " 12 34 " is trimmed to "12 34", its spaces are
        /// removed to give "1234", and a dot is added to give "1234.". Input already ending in "."
        /// keeps a single dot, and whitespace-only input gives "" with no dot.
        /// </summary>
        public static string FixIssueWorkNumber(string s)
        {
            string r = s.Trim();
            r = r.Replace(" ", "");
            if (!String.IsNullOrEmpty(r))
            {
                if (!r.EndsWith("."))
                    r += ".";
            }
            return r;
        }
        // ---------------------------//
    }


    /// <summary>
    /// XmlSerializer uses the implicit public parameterless constructor and the three public
    /// read/write properties. The Serializable attribute only matters for other serializers.
    /// </summary>
    [Serializable()]
    public class UploadPortion
    {
        public UploadOptions options { get; set; }
        public Inspection inspection { get; set; }
        public List<Record> records { get; set; }


        /// <summary>
        /// FileMode.Open throws if the file does not exist. Passing a raw stream lets XmlSerializer
        /// detect the encoding from a byte-order mark or the XML declaration.
        /// </summary>
        public static UploadPortion ReadFromXmlFile(string xml_file_name)
        {
            using (FileStream fs = new FileStream(xml_file_name, FileMode.Open))
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(UploadPortion));
                UploadPortion d = (UploadPortion)serializer.Deserialize(fs);
                return d;
            }
        }

        /// <summary>
        /// StreamWriter(path) creates or truncates the file and writes UTF-8, which is the encoding
        /// ReadRecordsFromXmlFile expects for record files.
        /// </summary>
        public void WriteToXmlFile(string xml_file_name)
        {
            using (TextWriter textWriter = new StreamWriter(xml_file_name))
            {
                WriteXmlToTextWriter(textWriter);
            }
        }

        public static List<Record> ReadRecordsFromXmlFile(string xml_file_name)
        {
            // A TextReader decodes with the encoding given here, not the one named in the XML
            // declaration: UTF-8, as WriteRecordsToXmlFile writes with StreamWriter.
            using (TextReader reader = new StreamReader(xml_file_name, System.Text.Encoding.UTF8))
            {
                // A List<Record> serializes under the root element ArrayOfRecord, so only files
                // written by WriteRecordsToXmlFile or WriteRecordsXmlToTextWriter match this
                // serializer.
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Record>));
                List<Record> d = (List<Record>)serializer.Deserialize(reader);
                return d;
            }
        }
        

        public static void WriteRecordsToXmlFile(List<Record> records, string xml_file_name)
        {
            using (TextWriter textWriter = new StreamWriter(xml_file_name))
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Record>));
                serializer.Serialize(textWriter, records);
                textWriter.Flush();
            }
        }

        /// <summary>
        /// The serializer is built for the runtime type, so a derived instance writes its own
        /// members and root name. The writer is not closed because the caller owns it; Flush pushes
        /// buffered text out so the caller can use it immediately.
        /// </summary>
        public void WriteXmlToTextWriter(TextWriter writer)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(this.GetType());
            serializer.Serialize(writer, this);
            writer.Flush();
        }

        /// <summary>
        /// Same list format as WriteRecordsToXmlFile, but the writer stays open and is owned by the
        /// caller.
        /// </summary>
        public static void WriteRecordsXmlToTextWriter(List<Record> records, TextWriter writer)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Record>));
            serializer.Serialize(writer, records);
            writer.Flush();
        }
    }





    /**
     * Организация
     */
    [Serializable()]
    public class Customer : Base
    {
        /// <summary>
        /// Name of the server table used by ToRow, GetAll and both FindDuplicates queries. It is a
        /// mutable static, so changing it affects every customer.
        /// </summary>
        public static String TableName = "MedicalCustomer";

        /// <summary>
        /// Первичный ключ клиента в базе данных
        /// Заполняется в результате поиска
        /// </summary>
        public string id_Customer { get; set; }

        /// <summary>
        /// Наименование организации
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// ОГРН организации
        /// </summary>
        public string OGRN { get; set; }

        /// <summary>
        /// ОКВЭД
        /// </summary>
        public string OKVED { get; set; }

        /// <summary>
        /// Бюджетная организация?
        /// </summary>
        public bool IsBudget { get; set; }

        /// <summary>
        /// Текст адреса организации
        /// </summary>
        public string AddressText { get; set; }

        /// <summary>
        /// Город
        /// </summary>
        public string AddressCity { get; set; }

        /// <summary>
        /// регион
        /// </summary>
        public string AddressProvince { get; set; }

        /// <summary>
        /// ФИО работодателя
        /// </summary>
        public string EmployerFIO { get; set; }

        /// <summary>
        /// Должность работодателя
        /// </summary>
        public string EmployerPosition { get; set; }

        /// <summary>
        /// ФИО представителя коллектива
        /// </summary>
        public string RepresentativeFIO { get; set; }

        /// <summary>
        /// Должность представителя коллектива
        /// </summary>
        public string RepresentativePosition { get; set; }
        
        /// <summary>
        /// ФИО Главного Врача
        /// </summary>
        public string HeadFIO { get; set; }

        /// <summary>
        /// Должность главного врача (на момент подачи формы 3-мо)
        /// </summary>
        public string HeadPosition { get; set; }


        // Временно заполняемые
        public int nums_all_total;
        /// <summary>
        /// These counters are public fields, not properties, so CreateFromStaffJson can pass them
        /// by ref and FromRow can pass them as out to Int32.TryParse. They default to 0.
        /// </summary>
        public int nums_all_woman;
        public int nums_all_child;
        public int nums_all_invalid;
        public int nums_hazard_total;
        public int nums_hazard_woman;
        public int nums_hazard_child;
        public int nums_hazard_invalid;
        public int nums_periodic_total;
        public int nums_periodic_woman;
        public int nums_periodic_child;
        public int nums_periodic_invalid;
        public int nums_patholog_total;
        public int nums_patholog_woman;
        public int nums_patholog_child;
        public int nums_patholog_invalid;

        /// <summary>
        /// Returns null when Name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /**
         * Чтобы ее можно было вернуть обратно на сервер если
         * получилось таки слинковать.
         */
        public Row ToRow()
        {
            // id_Row is null for a customer that has not been inserted or loaded yet, and the row
            // then carries no id.
            Row row = Base.CreateRow(TableName);
            FieldSet fs = row.Fields;
            row.id_Row = this.id_Customer;
            fs.Add("Name", this.Name);
            fs.Add("OGRN", this.OGRN);
            fs.Add("OKVED", this.OKVED);
            fs.Add("AddressText", this.AddressText);
            fs.Add("IsBudget", this.IsBudget);
            fs.Add("EmployerFIO", this.EmployerFIO);
            fs.Add("EmployerPosition", this.EmployerPosition);
            fs.Add("RepresentativeFIO", this.RepresentativeFIO);
            fs.Add("RepresentativePosition", this.RepresentativePosition);
            fs.Add("AddressCity", this.AddressCity);
            fs.Add("AddressProvince", this.AddressProvince);
            fs.Add("HeadFIO", this.HeadFIO);
            fs.Add("HeadPosition", this.HeadPosition);
            // The counters are sent only when nums_all_total is nonzero. For example, if
            // nums_all_total is 0 and nums_hazard_total is 3, none of the sixteen counter fields
            // are added.
            if (this.nums_all_total != 0)
            {
                fs.Add("nums_all_total", this.nums_all_total);
                fs.Add("nums_all_woman", this.nums_all_woman);
                fs.Add("nums_all_child", this.nums_all_child);
                fs.Add("nums_all_invalid", this.nums_all_invalid);
                fs.Add("nums_hazard_total", this.nums_hazard_total);
                fs.Add("nums_hazard_woman", this.nums_hazard_woman);
                fs.Add("nums_hazard_child", this.nums_hazard_child);
                fs.Add("nums_hazard_invalid", this.nums_hazard_invalid);
                fs.Add("nums_periodic_total", this.nums_periodic_total);
                fs.Add("nums_periodic_woman", this.nums_periodic_woman);
                fs.Add("nums_periodic_child", this.nums_periodic_child);
                fs.Add("nums_periodic_invalid", this.nums_periodic_invalid);
                fs.Add("nums_patholog_total", this.nums_patholog_total);
                fs.Add("nums_patholog_woman", this.nums_patholog_woman);
                fs.Add("nums_patholog_child", this.nums_patholog_child);
                fs.Add("nums_patholog_invalid", this.nums_patholog_invalid);
            }
            return row;
        }

        /**
         * Заполнить из строки с сервера
         */
        public void FromRow(IRow row)
        {
            IFieldSet fs = row.Fields;
            id_Customer = row.id_Row;
            Name = fs.StringField("Name");
            OGRN = fs.StringField("OGRN");
            OKVED = fs.StringField("OKVED");
            // Only the exact text "0" reads as not budget. A missing field (null), "1" or "True"
            // all give true.
            IsBudget = ("0" != fs.StringField("IsBudget"));
            AddressText = fs.StringField("AddressText");
            AddressCity = fs.StringField("AddressCity");
            AddressProvince = fs.StringField("AddressProvince");
            EmployerFIO = fs.StringField("EmployerFIO");
            EmployerPosition = fs.StringField("EmployerPosition");
            RepresentativeFIO = fs.StringField("RepresentativeFIO");
            RepresentativePosition = fs.StringField("RepresentativePosition");
            HeadFIO = fs.StringField("HeadFIO");
            HeadPosition = fs.StringField("HeadPosition");
            // A missing or non-numeric field makes TryParse write 0, overwriting any earlier
            // value. This differs from SafeGetDictionaryIntField, which keeps the old value when
            // the key is missing.
            Int32.TryParse(fs.StringField("nums_all_total"), out nums_all_total);
            Int32.TryParse(fs.StringField("nums_all_woman"), out nums_all_woman);
            Int32.TryParse(fs.StringField("nums_all_child"), out nums_all_child);
            Int32.TryParse(fs.StringField("nums_all_invalid"), out nums_all_invalid);
            Int32.TryParse(fs.StringField("nums_hazard_total"), out nums_hazard_total);
            Int32.TryParse(fs.StringField("nums_hazard_woman"), out nums_hazard_woman);
            Int32.TryParse(fs.StringField("nums_hazard_child"), out nums_hazard_child);
            Int32.TryParse(fs.StringField("nums_hazard_invalid"), out nums_hazard_invalid);
            Int32.TryParse(fs.StringField("nums_periodic_total"), out nums_periodic_total);
            Int32.TryParse(fs.StringField("nums_periodic_woman"), out nums_periodic_woman);
            Int32.TryParse(fs.StringField("nums_periodic_child"), out nums_periodic_child);
            Int32.TryParse(fs.StringField("nums_periodic_invalid"), out nums_periodic_invalid);
            Int32.TryParse(fs.StringField("nums_patholog_total"), out nums_patholog_total);
            Int32.TryParse(fs.StringField("nums_patholog_woman"), out nums_patholog_woman);
            Int32.TryParse(fs.StringField("nums_patholog_child"), out nums_patholog_child);
            Int32.TryParse(fs.StringField("nums_patholog_invalid"), out nums_patholog_invalid);
        }

        /**
         * Обновить организацию на сервере
         */
        public bool Update(CPW.API.Connection connection)
        {
            // The row is addressed by id_Customer through ToRow, so the customer must already have
            // an id from FromRow or Insert.
            return connection.UpdateExtraRow(this.ToRow());
        }


        /**
         * Вставить в базу организацию
         * Вернет идентификатор созданной записи в базе
         * или null
         */
        public string Insert(CPW.API.Connection connection)
        {
            // Stores whatever id the server returns, replacing any earlier id, so later Update and
            // ToRow calls target that record.
            id_Customer = connection.InsertExtraRow(this.ToRow());
            return id_Customer;
        }


        /**
         * Уименальный метод, превращающий IRowSet
         * в список
         */
        private static List<Customer> FromRowSet(IRowSet rows)
        {
            List<Customer> customers = new List<Customer>();
            // Rows with repeated ids are collapsed by AppendRows.
            AppendRows(customers, rows);
            return customers;
        }

        private static void AppendRows(List<Customer> customers, IRowSet rows)
        {
            // Reserves room for every incoming row; rows skipped as duplicates just leave unused
            // capacity.
            customers.Capacity = customers.Count + rows.Count;
            foreach (IRow row in rows)
            {
                // A linear search over the list for each row. The first row seen with a given id
                // wins, and later rows with that id are skipped, not merged. Two rows whose ids
                // are both null count as the same.
                Customer customer = customers.FirstOrDefault((Customer cc) => { return (cc.id_Customer == row.id_Row);  });
                if (customer == null)
                {
                    customer = new Customer();
                    customer.FromRow(row);
                    customers.Add(customer);
                }
            }
        }

        private static List<Customer> GetAll(CPW.API.Connection connection)
        {
            // Loads every row of the customer table, merged by id.
            return FromRowSet(connection.GetExtraRows(TableName));
        }


        /**
         * По тем полям строки, которые получаются из XML,
         * находит соответсвия в базе
         */
        public static List<Customer> FindDuplicates(CPW.API.Connection connection, Customer customer)
        {
                                                            // Ищем одно условиье, возвращает микс
            IRowSet rows = connection.GetExtraRows(connection.CreateExtraRowConditions(TableName,
                            new CPW.Kernel.CustomFilter.Condition[]{
                                new CPW.Kernel.CustomFilter.Condition("Name", new CPW.Kernel.CustomFilter.Comparision[]{
                                    new CPW.Kernel.CustomFilter.Comparision("Equal", new string[]{ customer.Name })
                                })
                        }));
                                                            // Ищем одно условиье, возвращает микс
            IRowSet rows2 = connection.GetExtraRows(connection.CreateExtraRowConditions(TableName,
                            new CPW.Kernel.CustomFilter.Condition[]{
                                new CPW.Kernel.CustomFilter.Condition("OGRN", new CPW.Kernel.CustomFilter.Comparision[]{
                                    new CPW.Kernel.CustomFilter.Comparision("Equal", new string[]{ customer.OGRN })
                                })
                        }));

            // Name matches come first, then OGRN matches. A customer found by both queries appears
            // only once. For example, if A matches by name and A and B match by OGRN, the result
            // is [A, B].
            List<Customer> res = new List<Customer>();
            res.Capacity = rows.Count + rows2.Count;
            AppendRows(res, rows);
            AppendRows(res, rows2);

            return res;
        }

        /// <summary>
        /// Заполняем обязательные поля строки перед вставкой в таблицу
        /// </summary>
        public void InitFieldsForImport()
        {
            // Local time is formatted with the current culture's default pattern, so the generated
            // name varies by locale. Only Name and IsBudget are filled; all other fields keep
            // their current values.
            var time = DateTime.Now;
            string time_str = time.ToString();
            this.Name = String.Format("Импортированная {0}", time_str);
            this.IsBudget = false;
        }

        /// <summary>
        /// Example: prefix "- ", Name "A", OGRN "1", OKVED "2" gives - "A" (ОГРН:"1",ОКВЭД:"2"). A
        /// null value appends nothing, which leaves empty quotes.
        /// </summary>
        public string ToReadableText(string prefix)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(prefix);
            sb.Append("\"");
            sb.Append(Name);
            sb.Append("\" (ОГРН:\"");
            sb.Append(OGRN);
            sb.Append("\",ОКВЭД:\"");
            sb.Append(OKVED);
            sb.Append("\")");
            return sb.ToString();
        }

        /***
         * Для json для передачи на аутентификацию по http
         */
        public Dictionary<string, Object> ToJson()
        {
            // The text fields use keys different from the row field names (for example "title" for
            // Name), while the counters keep their names. IsBudget is stored as a bool, and all
            // counters are always included, even when zero, unlike ToRow. id_Customer is not
            // included. CreateFromStaffJson reads the same keys back.
            Dictionary<string, Object> d = new Dictionary<string, Object>
            {
                { "title", Name },
                { "ogrn", OGRN },
                { "okved", OKVED },
                { "budget", IsBudget },
                { "address", AddressText },
                { "address_city", AddressCity },
                { "address_province", AddressProvince },
                { "employer_name", EmployerFIO },
                { "employer_position", EmployerPosition },
                { "agent_name", RepresentativeFIO },
                { "agent_position", RepresentativePosition },
                { "head_name", HeadFIO },
                { "head_position", HeadPosition },
                { "nums_all_total", nums_all_total},
                { "nums_all_woman", nums_all_woman},
                { "nums_all_child", nums_all_child},
                { "nums_all_invalid", nums_all_invalid},
                { "nums_hazard_total", nums_hazard_total},
                { "nums_hazard_woman", nums_hazard_woman},
                { "nums_hazard_child", nums_hazard_child},
                { "nums_hazard_invalid", nums_hazard_invalid},
                { "nums_periodic_total", nums_periodic_total},
                { "nums_periodic_woman", nums_periodic_woman},
                { "nums_periodic_child", nums_periodic_child},
                { "nums_periodic_invalid", nums_periodic_invalid},
                { "nums_patholog_total", nums_patholog_total},
                { "nums_patholog_woman", nums_patholog_woman},
                { "nums_patholog_child", nums_patholog_child},
                { "nums_patholog_invalid", nums_patholog_invalid}
            };
            return d;
        }

        public static Customer CreateFromStaffJson(Dictionary<string, Object> d)
        {
            Customer res = new Customer();

            // Missing or null keys leave text fields null.
            res.Name = SafeGetDictionaryField(d, "title");
            res.OGRN = SafeGetDictionaryField(d, "ogrn");
            res.OKVED = SafeGetDictionaryField(d, "okved");
            // Anything other than exactly "0" or "False" (a boolean, as ToJson writes it),
            // including a missing key, reads as a budget organization.
            res.IsBudget = !new[] { "0", "False" }.Contains(SafeGetDictionaryField(d, "budget"));
            res.AddressText = SafeGetDictionaryField(d, "address");
            res.AddressCity = SafeGetDictionaryField(d, "address_city");
            res.AddressProvince = SafeGetDictionaryField(d, "address_province");
            res.EmployerFIO = SafeGetDictionaryField(d, "employer_name");
            res.EmployerPosition = SafeGetDictionaryField(d, "employer_position");
            res.RepresentativeFIO = SafeGetDictionaryField(d, "agent_name");
            res.RepresentativePosition = SafeGetDictionaryField(d, "agent_position");
            res.HeadFIO = SafeGetDictionaryField(d, "head_name");
            res.HeadPosition = SafeGetDictionaryField(d, "head_position");
            // A new Customer starts its counters at 0, and SafeGetDictionaryIntField leaves the
            // value alone for missing or null keys, so those counters stay 0.
            SafeGetDictionaryIntField(d, "nums_all_total", ref res.nums_all_total);
            SafeGetDictionaryIntField(d, "nums_all_woman", ref res.nums_all_woman);
            SafeGetDictionaryIntField(d, "nums_all_child", ref res.nums_all_child);
            SafeGetDictionaryIntField(d, "nums_all_invalid", ref res.nums_all_invalid);
            SafeGetDictionaryIntField(d, "nums_hazard_total", ref res.nums_hazard_total);
            SafeGetDictionaryIntField(d, "nums_hazard_woman", ref res.nums_hazard_woman);
            SafeGetDictionaryIntField(d, "nums_hazard_child", ref res.nums_hazard_child);
            SafeGetDictionaryIntField(d, "nums_hazard_invalid", ref res.nums_hazard_invalid);
            SafeGetDictionaryIntField(d, "nums_periodic_total", ref res.nums_periodic_total);
            SafeGetDictionaryIntField(d, "nums_periodic_woman", ref res.nums_periodic_woman);
            SafeGetDictionaryIntField(d, "nums_periodic_child", ref res.nums_periodic_child);
            SafeGetDictionaryIntField(d, "nums_periodic_invalid", ref res.nums_periodic_invalid);
            SafeGetDictionaryIntField(d, "nums_patholog_total", ref res.nums_patholog_total);
            SafeGetDictionaryIntField(d, "nums_patholog_woman", ref  res.nums_patholog_woman);
            SafeGetDictionaryIntField(d, "nums_patholog_child", ref res.nums_patholog_child);
            SafeGetDictionaryIntField(d, "nums_patholog_invalid", ref res.nums_patholog_invalid);

            return res;
        }


        /// <summary>
        /// Values are compared with string ==, so null and "" count as different. A difference
        /// blocks auto-update only when the database-side value is not empty. Each entry after the
        /// first starts on a new line.
        /// </summary>
        private static void StringCompareCustomers(string f, string d, string title, ref bool NotAutoUpdate, StringBuilder sb)
        {
            if (f == d)
                return;
            if (sb.Length > 0)
                sb.AppendLine();
            if (!String.IsNullOrEmpty(d))
                NotAutoUpdate = true;
            // The message labels the second argument as the database value and the first as the
            // file value.
            sb.AppendFormat("В базе {0} - \"{1}\", а в файле - \"{2}\"", title, d, f);
        }

        /**
         * Сравнение данных из базы данных с данными из файла.
         * Возвращает недОписание расхождений,
         * и признак того, что это все применимо для автоапдейта
         * ЕСЛИ ЭТОТ ME - ИЗ ФАЙЛА, Т.Е. ТО, ЧТО БУДЕТ РАЗОСЛАНО В СОЮЗЫ!!!!!
         * @param f Данные из файла
         * @param d Данные из базы
         * */
        public static string CompareCustomers(Customer f, Customer d, ref bool AutoUpdate)
        {
            // Example: database OGRN "" and file OGRN "123" add one line and still allow
            // auto-update. Database Name "A" and file Name "B" add a line and set AutoUpdate to
            // false. If every value matches, the result is "" and AutoUpdate is true.
            AutoUpdate = false;

            StringBuilder sb = new StringBuilder();
            bool NotAutoUpdate = false;

            StringCompareCustomers(f.Name, d.Name, "название", ref NotAutoUpdate, sb);
            StringCompareCustomers(f.OGRN, d.OGRN, "ОГРН", ref NotAutoUpdate, sb);
            StringCompareCustomers(f.OKVED, d.OKVED, "ОКВЕД", ref NotAutoUpdate, sb);
            // Booleans are compared as "True"/"False" text, which is never empty, so any
            // difference in the budget flag blocks auto-update.
            StringCompareCustomers(f.IsBudget.ToString(), d.IsBudget.ToString(), "признак бюджетной организации", ref NotAutoUpdate, sb);
            StringCompareCustomers(f.AddressText, d.AddressText, "адрес", ref NotAutoUpdate, sb);
            StringCompareCustomers(f.AddressCity, d.AddressCity, "город", ref NotAutoUpdate, sb);
            StringCompareCustomers(f.AddressProvince, d.AddressProvince, "регион", ref NotAutoUpdate, sb);
            StringCompareCustomers(f.EmployerFIO, d.EmployerFIO, "представитель работодателя", ref NotAutoUpdate, sb);
            StringCompareCustomers(f.EmployerPosition, d.EmployerPosition, "должность представителя работодателя", ref NotAutoUpdate, sb);
            StringCompareCustomers(f.RepresentativeFIO, d.RepresentativeFIO, "представитель коллектива", ref NotAutoUpdate, sb);
            StringCompareCustomers(f.RepresentativePosition, d.RepresentativePosition, "должность представителя коллектива", ref NotAutoUpdate, sb);
            StringCompareCustomers(f.HeadFIO, d.HeadFIO, "руководитель организации", ref NotAutoUpdate, sb);
            StringCompareCustomers(f.HeadPosition, d.HeadPosition, "должность руководителя организации", ref NotAutoUpdate, sb);
            // id_Customer and the nums_ counters are not compared, so differences in them affect
            // neither the text nor AutoUpdate.
            AutoUpdate = !NotAutoUpdate;

            return sb.ToString();
        }
    }
}
