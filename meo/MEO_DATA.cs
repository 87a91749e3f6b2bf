/*
 * Holds the data model for a contingent list: an organisation, its employees, their professions,
 * hazardous factors and work types. The model is filled from Customer and Record objects and
 * stored with XmlSerializer as the single "list.xml" part of a package file, or read back from it.
 * Migrations parses a JSON document, checks its "Migrations" table for each entry in m_Migrations
 * and applies the missing ones in place. InitMigrationsNeedUpgrade has to run before Upgrade and
 * Serialize, because it fills the shared dictionaries. PrintHelper reshapes JSON records before
 * printing, renders RTF templates through a Store and the report Engine with MeoFunctions
 * registered, and replaces #Function(text)# markers with declined Russian text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Slepov.Russian.Morpher;
using GALRIRIX.Common;
using GALRIRIX.UDoc.Reportf;

namespace meo
{
    /// <summary>
    /// Организация.LoadFrom sets only АдресВГороде here; Регион and Город stay null after that
    /// call.
    /// </summary>
    [Serializable]
    public class Адрес
    {
        public String Регион;
        public String Город;
        public String АдресВГороде;
    }

    [Serializable]
    public class Организация
    {
        public String Наименование;
        public String ОГРН;
        public String ОКВЕД;

        public БюджетнаяОрганизация БюджетнаяОрганизация;
        public String КонтактныйТелефон;
        public String EMail;

        public Адрес Адрес;

        /// <summary>
        /// Replaces Адрес with a fresh object on every call. КонтактныйТелефон and EMail are not
        /// touched, so they keep whatever values they had before.
        /// </summary>
        public void LoadFrom(Customer customer)
        {
            Адрес = new Адрес();
            Адрес.АдресВГороде = customer.AddressText;
            Наименование = customer.Name;
            ОГРН = customer.OGRN;
            ОКВЕД = customer.OKVED;
            // The bool IsBudget becomes the two-valued enum. SaveTo turns it back into 1 or 0.
            БюджетнаяОрганизация = customer.IsBudget ? БюджетнаяОрганизация.Да : БюджетнаяОрганизация.Нет;
        }

        /// <summary>
        /// Uses Dictionary.Add, so it throws ArgumentException if the target already has any of
        /// these keys. Address, phone and e-mail are not written.
        /// </summary>
        public void SaveTo(Dictionary<String, Object> customer)
        {
            customer.Add("title", Наименование);
            customer.Add("ogrn", ОГРН);
            customer.Add("okved", ОКВЕД);
            // Budget is stored as the integer 1 or 0, not as a bool or a string.
            customer.Add("budget", БюджетнаяОрганизация.Да == БюджетнаяОрганизация ? 1 : 0);
        }
    }

    [Serializable]
    public class Профессия
    {
        public String Название;
        /// <summary>
        /// Work experience counted in months. LoadFrom parses it from Record.dutyPeriod and SaveTo
        /// writes it back as its decimal text.
        /// </summary>
        public int СтажМесяцев;
        public Профессия()
        {

        }

    }

    /// <summary>
    /// Shared base for factors and work types. The Record conversions in Сотрудник carry only
    /// Номер, so Название does not survive a trip through a Record.
    /// </summary>
    public class ВредностьИлиРабота
    {
        public String Номер;
        public String Название;
    }

    [Serializable]
    public class ВредныйФактор : ВредностьИлиРабота
    {

    }

    [Serializable]
    public class ВредныеФакторы : List<ВредныйФактор>
    {
        /// <summary>
        /// Builds an element from a number and a name, then stores it through the inherited
        /// List.Add.
        /// </summary>
        public void Add(String number, String name)
        {
            var vf = new ВредныйФактор();
            vf.Номер = number;
            vf.Название = name;
            Add(vf);
        }
    }

    [Serializable]
    public class ВидРаботы : ВредностьИлиРабота
    {
    }

    [Serializable]
    public class ВидыРабот : List<ВидРаботы>
    {
        /// <summary>
        /// Same shape as ВредныеФакторы.Add: builds a ВидРаботы and appends it through List.Add.
        /// </summary>
        public void Add(String number, String name)
        {
            var vr = new ВидРаботы();
            vr.Номер = number;
            vr.Название = name;
            Add(vr);
        }
    }

    [Serializable]
    public class Сотрудник
    {
        public Профессия Профессия;
        public Пол Пол;
        public int ВозрастЛет;
        public ВредныеФакторы ВредныеФакторы;
        public ВидыРабот ВидыРабот;

        /// <summary>
        /// Writes this employee into an existing Record. ВидыРабот and ВредныеФакторы must be
        /// non-null, or the foreach loops throw. Items are appended to r.works and r.issues without
        /// clearing them first, so a second call on the same record duplicates entries.
        /// </summary>
        public void SaveTo(Record r)
        {
            // A missing Профессия leaves r.speciality and r.dutyPeriod as they were.
            if (Профессия != null)
            {
                r.speciality = Профессия.Название;
                r.dutyPeriod = Профессия.СтажМесяцев.ToString();
            }

            // Every value other than Мужской is written as "f".
            r.sex = Пол == Пол.Мужской ? "m" : "f";

            foreach (var vr in ВидыРабот)
            {
                var work = new meo.xml.work();
                work.number = vr.Номер;
                r.works.Add(work);
            }

            foreach (var vf in ВредныеФакторы)
            {
                var issue = new meo.xml.issue();
                issue.number = vf.Номер;
                r.issues.Add(issue);
            }

        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(Сотрудник));
        /// <summary>
        /// Rebuilds the employee from a Record. The collections are always replaced by new ones, so
        /// earlier contents are dropped.
        /// </summary>
        public void LoadFrom(Record r)
        {
            Профессия = new Профессия();
            Профессия.Название = r.speciality;
            // int.Parse sits outside the try block. A null or non-numeric dutyPeriod throws out of
            // LoadFrom, and the rest of the fields are not filled.
            Профессия.СтажМесяцев = int.Parse(r.dutyPeriod);


            // A failed birthday parse is only logged. ВозрастЛет then keeps its previous value,
            // which is 0 for a new object.
            try
            {
                DateTime birthday = StringUtil.ParseDate(r.birthday);
                ВозрастЛет = GetAgeByBirthdate(birthday, Base.time_provider.Now);
            }
            catch(Exception err)
            {
                log.Error("can not parse age", err);
                log.ErrorFormat("birthday=\"{0}\"", r.birthday);
            }
            // Only the exact string "f" means Женский; anything else, including null, becomes
            // Мужской.
            Пол = "f" == r.sex ? Пол.Женский : Пол.Мужской;

            ВидыРабот = new ВидыРабот();
            foreach (var w in r.works)
            {
                var w2 = new ВидРаботы();
                w2.Номер = w.number;
                ВидыРабот.Add(w2);
            }

            ВредныеФакторы = new ВредныеФакторы();
            foreach (var i in r.issues)
            {
                var i2 = new ВредныйФактор();
                i2.Номер = i.number;
                ВредныеФакторы.Add(i2);
            }
        }

        /// <summary>
        /// Subtracts the years, then takes one off if this year's anniversary is still ahead. For
        /// someone born mid-June and checked the day before the birthday, 24 years later: the year
        /// difference is 24, birthdate.AddYears(24) lies after now, so 23 is returned. AddYears
        /// maps 29 February to 28 February in non-leap years, so such a birthday counts as passed
        /// on 28 February.
        /// </summary>
        static int GetAgeByBirthdate(DateTime birthdate, DateTime now)
        {
            int age = now.Year - birthdate.Year;
            if (now < birthdate.AddYears(age))
                age--;

            return age;
        }

    }

    [Serializable]
    public class Сотрудники : List<Сотрудник>
    {
        /// <summary>
        /// Returns the same instance that was stored in the list, so the caller fills it in place.
        /// </summary>
        public Сотрудник CreateAndAdd() 
        {
            var сотрудник = new Сотрудник();
            Add(сотрудник);
            return сотрудник;
        }
    }

    [Serializable]
    public class СписокКонтингента
    {
        /// <summary>
        /// Serialized with the rest of the object, so every written list carries this format
        /// marker.
        /// </summary>
        public String ВерсияФормата = "1";

        public Организация Организация;
        public Сотрудники Сотрудники;

        /// <summary>
        /// Rebuilds both parts from the upload portion, one Сотрудник per record in the order of
        /// upload_portion.records. An exception from Сотрудник.LoadFrom propagates and leaves
        /// Сотрудники partly filled.
        /// </summary>
        public  void LoadFrom(UploadPortion upload_portion)
        {
            Организация = new Организация();
            Организация.LoadFrom(upload_portion.inspection.Customer);

            Сотрудники = new Сотрудники();
            foreach( Record record in upload_portion.records )
            {
                Сотрудник сотрудник = new Сотрудник();
                сотрудник.LoadFrom(record);
                Сотрудники.Add(сотрудник);
            }
        }


    }

    public class MecDataHelper
    {
        /// <summary>
        /// All four methods address this same part URI. A file written by either WriteMec can
        /// therefore be read by either reader.
        /// </summary>
        const String part_name = "list.xml";

        /// <summary>
        /// FileMode.Create replaces any existing file. The text goes into the part as-is, with no
        /// check that it is XML. Encoding.UTF8 makes the StreamWriter emit a byte-order mark first.
        /// </summary>
        public static void WriteMec(String mec_text, String filename)
        {
            using (Package p = Package.Open(filename, FileMode.Create))
            {
                Uri uri = PackUriHelper.CreatePartUri(new Uri(MecDataHelper.part_name, UriKind.Relative));
                using (Stream s = p.CreatePart(uri, "text/xml", CompressionOption.Maximum).GetStream())
                {
                    // The nested usings dispose the writer, then the part stream, then the
                    // package. This order flushes the text into the part before the package is
                    // closed and saved.
                    using (System.IO.TextWriter tw = new StreamWriter(s, Encoding.UTF8))
                    {
                        tw.Write(mec_text);
                    }
                }
            }
        }

        /// <summary>
        /// Same package layout as the text overload, but the part content comes from XmlSerializer
        /// over the whole СписокКонтингента.
        /// </summary>
        public static void WriteMec(СписокКонтингента mec, String filename)
        {
            using (Package p = Package.Open(filename, FileMode.Create))
            {
                Uri uri = PackUriHelper.CreatePartUri(new Uri(MecDataHelper.part_name, UriKind.Relative));
                using (Stream s = p.CreatePart(uri, "text/xml", CompressionOption.Maximum).GetStream())
                {

                    using (System.IO.TextWriter tw = new StreamWriter(s, Encoding.UTF8 ) )
                    {
                        var serializer = new XmlSerializer(typeof(СписокКонтингента));
                        serializer.Serialize(tw, mec);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the package read-only. GetPart throws if the file has no "list.xml" part.
        /// </summary>
        public static String ReadMecText(String filename)
        {
            using (Package p = Package.Open(filename, FileMode.Open, FileAccess.Read))
            {
                Uri uri = PackUriHelper.CreatePartUri(new Uri(MecDataHelper.part_name, UriKind.Relative));
                using (Stream s = p.GetPart(uri).GetStream())
                {
                    using (TextReader tw = new StreamReader(s, Encoding.UTF8))
                    {
                        return tw.ReadToEnd();                        
                    }
                }
            }
        }

        /// <summary>
        /// Package.Open with only a FileMode opens for read/write access, so the file must be
        /// writable here, unlike ReadMecText. The XmlSerializer reads straight from the part
        /// stream.
        /// </summary>
        public static СписокКонтингента ReadMec(String filename)
        {
            using (Package p = Package.Open(filename, FileMode.Open))
            {
                Uri uri = PackUriHelper.CreatePartUri(new Uri(MecDataHelper.part_name, UriKind.Relative));
                using (Stream s = p.GetPart(uri).GetStream())
                {
                    var serializer = new XmlSerializer(typeof(СписокКонтингента));
                    var mec = (СписокКонтингента)serializer.Deserialize(s);
                    return mec;
                }
            }
        }

    }

    public class JsonHelper
    {
        /// <summary>
        /// Every JavaScriptSerializer in this file comes from here, so they all share one length
        /// limit.
        /// </summary>
        public static JavaScriptSerializer CreateSerializer()
        {
            var result = new JavaScriptSerializer();
            // Raises the serializer's length limit well above its default, so large documents can
            // be parsed and serialized.
            result.MaxJsonLength = 99999999;
            return result;
        }
    }

    public class Migrations
    {
        private JavaScriptSerializer serializer = JsonHelper.CreateSerializer();

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(Migrations));

        /// <summary>
        /// Root object of the parsed JSON. JSON objects come back as
        /// Dictionary&lt;String,Object&gt; and arrays as object[]; the casts throughout the class
        /// rely on that.
        /// </summary>
        public Dictionary<String, Object> meo_ojson;
        /// <summary>
        /// The "tables" object, which holds per-table schema such as "fields" and "auto_increment".
        /// </summary>
        Dictionary<String, Object> meo_tables;
        /// <summary>
        /// The "data" object, which holds per-table rows keyed by their id as a string.
        /// </summary>
        Dictionary<String, Object> meo_data;

        /// <summary>
        /// Schema entry of the Migrations table, if InitMigrationsNeedUpgrade found one. Upgrade
        /// uses null to decide whether to create the table.
        /// </summary>
        object omigrations;

        private const String TableNameMigrations = "Migrations";

        /// <summary>
        /// Migrations run in array order. Adding an entry here makes InitMigrationsNeedUpgrade
        /// return true for every document that has no row with the new name.
        /// </summary>
        static IMigration[] m_Migrations = new IMigration[] { new InitialMigration() };

        /// <summary>
        /// Parses meo_content and caches its parts in the fields; Upgrade and Serialize depend on
        /// this call. Returns false when there is no "tables" object. Returns true when the
        /// Migrations schema is missing or any listed migration has no row.
        /// </summary>
        public Boolean InitMigrationsNeedUpgrade(String meo_content)
        {
            log.Error("check for upgrade");
            meo_ojson = (Dictionary<String, Object>)serializer.DeserializeObject(meo_content);

            object ootable;
            if (!meo_ojson.TryGetValue("tables", out ootable))
            {
                return false;
            }
            meo_tables = (Dictionary<string, object>)ootable;

            if (!meo_tables.TryGetValue(TableNameMigrations, out omigrations))
            {
                log.Error("can not find Migration table");
                return true;
            }

            // Reached only when the Migrations schema exists. From here on, "data" and its
            // Migrations table must also exist, or the cast and indexer throw.
            meo_data = (Dictionary<string, object>)meo_ojson["data"];
            Dictionary<String, Object> meo_data_MigrationTable = (Dictionary<String, Object>)meo_data[TableNameMigrations];

            foreach (var m in m_Migrations)
            {
                // Example: if the data table holds {"1": {"Name": "00000001_Initial", ...}},
                // InitialMigration is found. With no other migrations, the method returns false.
                if (meo_data_MigrationTable.Values.FirstOrDefault(mm => HasName(mm, m.Name)) == null)
                {
                    log.Error("can not find Migration " + m.Name);
                    return true;
                }
            }


            return false;

        }

        /// <summary>
        /// Each row must have a "Name" key, or the indexer throws KeyNotFoundException. The
        /// comparison is exact and case-sensitive.
        /// </summary>
        private static bool HasName(object meo_field, String name)
        {
            var meo_migr_table = (Dictionary<String, Object>)meo_field;
            return name == meo_migr_table["Name"].ToString();
        }

        /// <summary>
        /// Mutates meo_ojson in place. It creates the Migrations table when needed, then runs and
        /// records each migration that has no row yet.
        /// </summary>
        public void Upgrade()
        {
            log.Error("upgrade");
            if (meo_data == null)
            {
                meo_data = (Dictionary<string, object>)meo_ojson["data"];
            }

            System.Collections.Generic.Dictionary<String, Object> meo_MigrationTable;

            System.Collections.Generic.Dictionary<String, Object> meo_MigrationTable_data;

            if (omigrations != null)
            {
                log.Error("bind Migration table");
                meo_MigrationTable_data = (Dictionary<string, object>)meo_data[TableNameMigrations];
                meo_MigrationTable = (Dictionary<string, object>)omigrations;
            }
            else
            {
                // A new table gets the two field names and a counter starting at 1. Both the
                // schema and the empty row set are added to the document, so Serialize writes them
                // out.
                log.Error("create Migration table");
                meo_MigrationTable = new Dictionary<string, object>();
                meo_MigrationTable.Add("fields", new String[] { "Name", "ApplyTime" });
                meo_MigrationTable.Add("auto_increment", 1);
                meo_tables.Add(TableNameMigrations, meo_MigrationTable);

                meo_MigrationTable_data = new Dictionary<string, object>();
                meo_data.Add(TableNameMigrations, meo_MigrationTable_data);
            }

            foreach (var m in m_Migrations)
            {
                String m_Name = m.Name;
                log.Error("check " + m_Name);
                // The name test repeats for each migration, so migrations already recorded are
                // skipped. Running Upgrade again on the same document does nothing more.
                if (meo_MigrationTable_data.Values.FirstOrDefault(mm => HasName(mm, m_Name)) == null)
                {
                    log.Error("run Upgrade ..");
                    m.Upgrade(meo_ojson);
                    log.Error("Upgrade done");
                    {
                        var meo_migr_data = new Dictionary<String, Object>();
                        meo_migr_data.Add("Name", m.Name);
                        // JavaScriptSerializer writes DateTime values in its "\/Date(ms)\/" form
                        // when the document is serialized.
                        meo_migr_data.Add("ApplyTime", Base.time_provider.Now);


                        // Goes through ToString so the counter parses both as the int set above
                        // and as whatever number the deserializer produced. Example: a new table
                        // stores its first migration under key "1", and auto_increment becomes 2.
                        int auto_increment = int.Parse(meo_MigrationTable["auto_increment"].ToString());

                        meo_MigrationTable_data.Add(auto_increment.ToString(), meo_migr_data);

                        auto_increment += 1;
                        meo_MigrationTable["auto_increment"] = auto_increment;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the JSON text of meo_ojson, including everything Upgrade added, since Upgrade
        /// mutated those same dictionaries.
        /// </summary>
        public String Serialize()
        {
            return serializer.Serialize(meo_ojson);
        }
    }

    public class InitialMigration : IMigration
    {
        public string Name
        {
            get { return "00000001_Initial"; }
        }

        /// <summary>
        /// Makes sure every MedicalCustomer row has each listed field, adding a default where a
        /// field is missing. It also adds missing names to the table's "fields" list.
        /// </summary>
        public void Upgrade(Dictionary<string, object> meo_ojson)
        {
            var meo_data = (Dictionary<String, Object>)meo_ojson["data"];
            var meo_CustomerTable = (Dictionary<String, Object>)((Dictionary<String, Object>)meo_ojson["tables"])["MedicalCustomer"];
            var meo_MedicalCustomerData = (Dictionary<String, Object>)meo_data["MedicalCustomer"];
            // Stays false only during the first row, so the schema's "fields" list is updated from
            // the first row only. Later rows get null and only have their own values filled. If
            // there are no rows, "fields" is not touched.
            bool first = false;

            foreach (Dictionary<String, Object> row in meo_MedicalCustomerData.Values)
            {
                var cur_meo_CustomerTable = first ? null : meo_CustomerTable;

                // ID defaults to null, the text fields to "", and budget to the string "0", while
                // the counters default to the int 0.
                SafeFixField(cur_meo_CustomerTable, row, "ID", null);
                SafeFixField(cur_meo_CustomerTable, row, "title", "");
                SafeFixField(cur_meo_CustomerTable, row, "ogrn", "");
                SafeFixField(cur_meo_CustomerTable, row, "okved", "");
                SafeFixField(cur_meo_CustomerTable, row, "address", "");
                SafeFixField(cur_meo_CustomerTable, row, "address_city", "");
                SafeFixField(cur_meo_CustomerTable, row, "address_province", "");
                SafeFixField(cur_meo_CustomerTable, row, "budget", "0");

                SafeFixField(cur_meo_CustomerTable, row, "employer_name", "");
                SafeFixField(cur_meo_CustomerTable, row, "employer_position", "");
                SafeFixField(cur_meo_CustomerTable, row, "agent_name", "");
                SafeFixField(cur_meo_CustomerTable, row, "agent_position", "");
                SafeFixField(cur_meo_CustomerTable, row, "head_name", "");
                SafeFixField(cur_meo_CustomerTable, row, "head_position", "");


                SafeFixField(cur_meo_CustomerTable, row, "nums_all_total", 0);
                SafeFixField(cur_meo_CustomerTable, row, "nums_all_woman", 0);
                SafeFixField(cur_meo_CustomerTable, row, "nums_all_child", 0);
                SafeFixField(cur_meo_CustomerTable, row, "nums_all_invalid", 0);

                SafeFixField(cur_meo_CustomerTable, row, "nums_hazard_total", 0);
                SafeFixField(cur_meo_CustomerTable, row, "nums_hazard_woman", 0);
                SafeFixField(cur_meo_CustomerTable, row, "nums_hazard_child", 0);
                SafeFixField(cur_meo_CustomerTable, row, "nums_hazard_invalid", 0);

                SafeFixField(cur_meo_CustomerTable, row, "nums_patholog_total", 0);
                SafeFixField(cur_meo_CustomerTable, row, "nums_patholog_woman", 0);
                SafeFixField(cur_meo_CustomerTable, row, "nums_patholog_child", 0);
                SafeFixField(cur_meo_CustomerTable, row, "nums_patholog_invalid", 0);
                first = true;
            }
        }

        /// <summary>
        /// A JSON array deserializes to object[], and the rebuilt array is object[] again, so the
        /// cast holds on later calls. Contains compares through object.Equals, which matches
        /// strings by value. Values already in the row are never overwritten.
        /// </summary>
        static void SafeFixField(Dictionary<String, Object> meo_CustomerTable, Dictionary<String, Object> row, String name, object default_value)
        {
            if (meo_CustomerTable != null)
            {
                var fields = (object[])meo_CustomerTable["fields"];
                if (!fields.Contains(name))
                {
                    var l = fields.ToList();
                    l.Add(name);
                    meo_CustomerTable["fields"] = l.ToArray();
                }
            }

            if (!row.ContainsKey(name))
            {
                row.Add(name, default_value);
            }
        }
    }

    public class PrintHelper
    {

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(PrintHelper));

        /// <summary>
        /// A relative path, resolved against the process's current directory when the template is
        /// opened.
        /// </summary>
        public static String PathToTemplates = @"..\..\..\tpl\";

        /// <summary>
        /// Output folder. By default it is the user's temp directory.
        /// </summary>
        public static String PathToGeneratedFiles = Path.GetTempPath();

        /// <summary>
        /// When false, the file name is just prefix plus extension, and an existing file is
        /// overwritten.
        /// </summary>
        public static bool GenerateResultFileName = true;

        /// <summary>
        /// Example: prefix "list", ".rtf", postfix P gives "&lt;dir&gt;\list_P.rtf". If that
        /// exists, it tries "list_P_0.rtf" up to "list_P_99.rtf". If all of them exist,
        /// "list_P_99.rtf" is returned and later overwritten.
        /// </summary>
        static String PrepareReportFilePath(String fname_prefix, String dot_extension)
        {
            String res;

            if (!GenerateResultFileName)
            {
                res = Path.Combine(PathToGeneratedFiles, fname_prefix) + dot_extension;
            }
            else
            {
                String fname_without_ext_with_time = String.Format("{0}_{1}", Path.Combine(PathToGeneratedFiles, fname_prefix), Base.FileTimePostfix());

                res = fname_without_ext_with_time + dot_extension;

                for (var e = 0; File.Exists(res) && e < 100; e++)
                {
                    res = String.Format("{0}_{1}{2}", fname_without_ext_with_time, e, dot_extension);
                }

            }
            return res;
        }

        /// <summary>
        /// Запуск формирования по указанному шаблону на основе указанных данных. Метод возвращает путь до результата
        /// template_fname - не путь, а имя
        /// </summary>
        /// <param name="template_fname"></param>
        /// <returns></returns>
        public static String GenerateDocument(String template_fname, String result_name, String json_content,IDictionary<String,String> parameters)
        {
            // Chooses the output path first. Then it opens the template by name under
            // PathToTemplates and renders it into that path.
            String res = PrepareReportFilePath(result_name, ".rtf");

            using (StreamReader sr = new StreamReader(Path.Combine(PathToTemplates, template_fname)))
            {
                using (StreamWriter sw = new StreamWriter(res))
                {
                    // The store is built before rendering: both function sets, then the JSON data,
                    // then PrintDate, then the caller's parameters.
                    Store store = new Store();
                    store.AddFunctions(new StandartFunctions());
                    store.AddFunctions(new MeoFunctions());

                    store.AddJson(json_content);
                    // Falls back to a SimpleTimeProvider when no shared time provider is set.
                    // Format "D" gives the long date pattern of the current culture.
                    ITimeProvider timeProvider = Base.time_provider ?? new SimpleTimeProvider();
                    var printDate = timeProvider.Now;
                    var strPrintDate = printDate.ToString("D");
                    store.AddCustomParameter("PrintDate", strPrintDate);

                    AddParameters(store, parameters);
                    IContext context = new GALRIRIX.UDoc.Reportf.Context(store);

                    // The engine works on the raw streams of the reader and writer. Returning
                    // inside the usings still disposes the writer, so the file is flushed and
                    // closed before the caller opens it.
                    Engine.Do(sr.BaseStream, context, sw.BaseStream);
                    return res;
                }
            }

        }

        /// <summary>
        /// Merges the parameters into the top level of the JSON object as string values.
        /// Dictionary.Add throws if a parameter has the same name as an existing top-level key.
        /// </summary>
        static String GenerateTestJson(String json_content,IDictionary<String,String> parameters)
        {
            var j = JsonHelper.CreateSerializer();
            var decoded_json = (Dictionary<String, Object>)j.DeserializeObject(json_content);

            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    decoded_json.Add(p.Key, p.Value);
                }
            }
            return j.Serialize(decoded_json);

        }

        /// <summary>
        /// A null parameters dictionary is accepted and adds nothing.
        /// </summary>
        static void AddParameters(Store store, IDictionary<String,String> parameters)
        {
            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    store.AddCustomParameter(p.Key, p.Value);
                }
            }
        }

        public static String GenerateDocument(String template_fname, String result_name, String json_content)
        {
            return GenerateDocument(template_fname, result_name, json_content, null);
        }

        /// <summary>
        /// Starting a process with a document path relies on the shell opening it with the
        /// associated application, which is the Process default on .NET Framework.
        /// </summary>
        static void OpenDocument(string fname)
        {
            var p = new System.Diagnostics.Process();
            p.StartInfo.FileName = fname;
            p.Start();
        }

        /// <summary>
        /// Writes the given HTML text into a file with a .doc extension and opens it.
        /// File.WriteAllText writes UTF-8 without a byte-order mark.
        /// </summary>
        public static String OpenGeneratedDocument(String report_name, String report_fname, String format, String html_content)
        {
            String res = PrepareReportFilePath(report_fname, ".doc");

            System.IO.File.WriteAllText(res, html_content);

            OpenDocument(res);

            return res;

        }

        /// <summary>
        /// тоже, что GenerateDocument, но просто открывает созданный файл
        /// </summary>
        public static String GenerateDocumentAndOpenIt(String template_fname, String result_name, String json_content,IDictionary<String,String> parameters)
        {
            String out_fname = GenerateDocument(template_fname, result_name, json_content, parameters);

            OpenDocument(out_fname);

            return out_fname;

        }

        public static String GenerateDocumentAndOpenIt(String template_fname, String result_name, String json_content)
        {
            return GenerateDocumentAndOpenIt(template_fname, result_name, json_content, null);
        }
        
        /// <summary>
        /// Keeps the input order. Issues without a "type" key are logged and skipped. The type
        /// comparison is exact and case-sensitive.
        /// </summary>
        private static Object[] GetIssuesForType(Object[] issues, String type)
        {
            var res = new System.Collections.ArrayList();

            foreach(var i in issues)
            {
                var issue = (Dictionary<String, Object>)i;
                
                object issue_type;

                if( !issue.TryGetValue("type",out issue_type) )
                {
                    log.Error("can not find type for record!");
                    continue;
                }

                if( type == issue_type.ToString() )
                {
                    res.Add(issue);
                }

            }

            return res.ToArray();
        }

        /// <summary>
        /// Mutates the dictionary. It adds short names to every issue and work, splits issues into
        /// four arrays by type, and sorts the records by full name. Each record needs "issues" and
        /// "works" arrays. Calling it twice on the same dictionary throws, because the issues_*
        /// keys already exist. Issues of any other type stay only in "issues".
        /// </summary>
        public static void FixJsonContentForReferral(Dictionary<String, Object> json_content_to_print)
        {
            var records = (Object[])json_content_to_print["records"];
            
            foreach (Dictionary<String, Object> r in records )
            {
                var issues = (Object[])r["issues"];
                FixIssueWorkNames(issues);
                FixIssueWorkNames((Object[])r["works"]);

                r.Add("issues_CHEMICAL", GetIssuesForType(issues, "CHEMICAL"));
                r.Add("issues_PHYSICAL", GetIssuesForType(issues, "PHYSICAL"));
                r.Add("issues_BIOLOGICAL", GetIssuesForType(issues, "BIOLOGICAL"));
                r.Add("issues_OVERLOAD", GetIssuesForType(issues, "OVERLOAD"));
            }

            // OrderBy is a stable sort, so records with equal keys keep their original relative
            // order.
            var res = records.OrderBy(r => record_order_string_fio(r)).ToArray();

            json_content_to_print["records"] = res;
        }

        public static void FixJsonContentForReferenceSheet(Dictionary<String, Object> json_content_to_print)
        {
            var records = (Object[])json_content_to_print["records"];
            var res = records.OrderBy(r => record_order_string_department_fio(r)).ToArray();
            json_content_to_print["records"] = res;
        }

        public static void FixJsonContentForList(Dictionary<String, Object> json_content_to_print)
        {
            var records = (Object[])json_content_to_print["records"];
            var res = records.OrderBy(r => record_order_string_fio(r)).ToArray();
            json_content_to_print["records"] = res;
        }

        /// <summary>
        /// Pads each name part to 100 characters so the parts compare one after another. For
        /// example, "Ив" padded with spaces sorts before "Иванов", whatever the first names are. A
        /// null name throws NullReferenceException, and parts longer than 100 characters are not
        /// cut.
        /// </summary>
        private static string record_order_string_fio(object r)
        {
            var rr = (Dictionary<String, Object>)r;
            return
                rr["last_name"].ToString().PadRight(100, ' ') +
                rr["first_name"].ToString().PadRight(100, ' ') +
                rr["middle_name"].ToString().PadRight(100, ' ')
            ;
        }

        /// <summary>
        /// Same scheme as record_order_string_fio, with the department as the leading key, so
        /// records group by department first.
        /// </summary>
        private static string record_order_string_department_fio(object r)
        {
            var rr = (Dictionary<String, Object>)r;
            return
                rr["department"].ToString().PadRight(100, ' ') +
                rr["last_name"].ToString().PadRight(100, ' ') +
                rr["first_name"].ToString().PadRight(100, ' ') +
                rr["middle_name"].ToString().PadRight(100, ' ')
            ;
        }

        /// <summary>
        /// Returns the JSON text unchanged. Unlike the List and ReferenceSheet string overloads, it
        /// neither parses nor reorders.
        /// </summary>
        static public String FixJsonContentForReferral(String json_content_to_print)
        {
            return json_content_to_print;
        }

        /// <summary>
        /// Parses, reorders through the dictionary overload, and serializes again. Spacing and
        /// escaping of the output follow the serializer, not the input text.
        /// </summary>
        static public String FixJsonContentForList(String json_content_to_print)
        {
            JavaScriptSerializer j = JsonHelper.CreateSerializer();
            var ojson = (Dictionary<String, Object>)j.DeserializeObject(json_content_to_print);
            FixJsonContentForList(ojson);
            return j.Serialize(ojson);
        }

        static public String FixJsonContentForReferenceSheet(String json_content_to_print)
        {
            JavaScriptSerializer j = JsonHelper.CreateSerializer();
            var ojson = (Dictionary<String, Object>)j.DeserializeObject(json_content_to_print);
            FixJsonContentForReferenceSheet(ojson);
            return j.Serialize(ojson);
        }

        private const int maxIssueWorkShortNameLength = 45;
        private const String IssueWorkShortNameLongPostfix = "...";

        /// <summary>
        /// Sets "short_name" on each entry from its "name", with dots stripped at both ends. Each
        /// entry needs a non-null "name". An existing short_name is overwritten.
        /// </summary>
        public static void FixIssueWorkNames(Object[] issues_works)
        {
            foreach (var iw in issues_works)
            {
                var iw2 = (Dictionary<String, Object>)iw;
                String name = iw2["name"].ToString().Trim(new char[] { '.' });
                // Names shorter than 45 characters are kept whole. At 45 or more, the first 42
                // characters plus "..." give exactly 45. For example, a 60-character name becomes
                // 42 characters followed by "...".
                if (name.Length < maxIssueWorkShortNameLength)
                {
                    iw2["short_name"] = name;
                }
                else
                {
                    String short_name = name.Substring(0, maxIssueWorkShortNameLength - IssueWorkShortNameLongPostfix.Length) + IssueWorkShortNameLongPostfix;
                    iw2["short_name"] = short_name;
                }
            }
        }

        #region Склонения
        private static Slepov.Russian.Morpher.Склонятель склонятель = new Slepov.Russian.Morpher.Склонятель();

        /// <summary>
        /// Wraps one case selector into a text function. If analysis yields null, the input text is
        /// returned unchanged. No grammatical features are passed.
        /// </summary>
        private static Func<String, String> Склонение(Func<IСклоняемое, String> склонение)
        {
            return txt =>
            {
                IСклоняемое склоняемый = склонятель.Проанализировать(txt, new Признак[0]);
                return ((null != склоняемый) ? склонение(склоняемый) : txt);
            };
        }

        /// <summary>
        /// Filled when Functions is first built. ApplyFunctions reads Functions before using this
        /// value, so it is never still 0 there.
        /// </summary>
        private static int MaxFuncNameLength = 0;

        private static IDictionary<String, Func<String, String>> m_Functions = null;

        /// <summary>
        /// Built lazily on first access. Both names are 16 characters long, so MaxFuncNameLength
        /// becomes 16.
        /// </summary>
        private static IDictionary<String, Func<String, String>> Functions
        {
            get
            {
                if (null == m_Functions)
                {
                    var functions = new Dictionary<String, Func<String, String>>();
                    functions.Add("ВинительныйПадеж", Склонение(склоняемое => склоняемое.Винительный));
                    functions.Add("РодительныйПадеж", Склонение(склоняемое => склоняемое.Родительный));

                    foreach (var name in functions.Keys)
                    {
                        int nameLength = name.Length;
                        if (nameLength > MaxFuncNameLength)
                        {
                            MaxFuncNameLength = nameLength;
                        }
                    }

                    m_Functions = functions;
                }
                return m_Functions;
            }
        }

        /// <summary>
        /// Replaces each #Name(text)# whose Name is a known function with the function's result,
        /// copying everything else as-is. Example: "Выдано #РодительныйПадеж(Иванов Иван)# ..."
        /// copies "Выдано ", appends the declined "Иванов Иван", and resumes after ")#". The first
        /// ")#" ends the argument, so arguments cannot contain it and markers do not nest.
        /// </summary>
        public static String ApplyFunctions(String content)
        {

            var result = new StringBuilder();
            var functions = Functions;
            int curInd = 0;

            while (true)
            {
                int firstHash = content.IndexOf('#', curInd);
                if (-1 == firstHash)
                {
                    result.Append(content.Substring(curInd, content.Length - curInd));
                    break;
                }
                // With names of at most 16 characters, '(' must appear within 17 characters after
                // '#'. Math.Min stops the search range from running past the end; a '#' in the
                // last position gives a count of 0 and -1.
                int firstParGood = content.IndexOf('(', firstHash + 1, Math.Min(MaxFuncNameLength + 1, content.Length - firstHash - 1));
                if (-1 == firstParGood)
                {
                    // On any failed match, the text up to and including this '#' is copied, and
                    // scanning resumes one character later. A later '#' can therefore still start
                    // a marker.
                    result.Append(content.Substring(curInd, firstHash - curInd + 1));
                    curInd = firstHash + 1;
                    continue;
                }

                var funcNameGoodPot = content.Substring(firstHash + 1, firstParGood - firstHash - 1);

                Func<String, String> func;
                if (!functions.TryGetValue(funcNameGoodPot, out func))
                {
                    result.Append(content.Substring(curInd, firstHash - curInd + 1));
                    curInd = firstHash + 1;
                    continue;
                }

                int lastParenInd = content.IndexOf(")#", firstParGood + 1);
                if (-1 == lastParenInd)
                {
                    result.Append(content.Substring(curInd, firstHash - curInd + 1));
                    curInd = firstHash + 1;
                    continue;
                }

                // The opening '#' is left out here, and curInd then skips both characters of ")#",
                // so no marker characters reach the output.
                result.Append(content.Substring(curInd, firstHash - curInd));

                var appliedVal = content.Substring(firstParGood + 1,
                    lastParenInd - firstParGood - 1);
                var evaluatedAppliedVal = func.Invoke(appliedVal);

                result.Append(evaluatedAppliedVal);
                curInd = lastParenInd + 2;
            }

            return result.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Template functions for the report Engine. Invoke dispatches on the three names listed in
    /// FunctionNames.
    /// </summary>
    class MeoFunctions : IFunctions, IMeoFunctions
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(MeoFunctions));

        private IList<string> _functionNames = new List<string>();

        public MeoFunctions()
        {
            _functionNames.Add("FormatExperience");
            _functionNames.Add("PrintIf");
            _functionNames.Add("TrimPoints");
        }

        /// <summary>
        /// A null argument array, an unknown name or too few arguments all give an empty string;
        /// the missing-argument cases are also logged at debug level. Extra arguments are ignored,
        /// and names match case-sensitively.
        /// </summary>
        public string Invoke(string name, params string[] arg)
        {
            string result = string.Empty;

            if (arg == null)
            {
                return result;
            }

            if ("TrimPoints".Equals(name))
            {
                if (arg.Length > 0)
                {
                    result = TrimPoints(arg[0]);
                }
                else
                {
                    log.Debug("Function `TrimPoints` has one parameter");
                }
            }
            else if ("FormatExperience".Equals(name))
            {
                if (arg.Length > 0)
                {
                    result = FormatExperience(arg[0]);
                }
                else
                {
                    log.Debug("Function `FormatExperience` has one parameter");
                }
            }
            else if ("PrintIf".Equals(name))
            {
                if (arg.Length >= 2)
                {
                    result = PrintIf(arg[0], arg[1]);
                }
                else
                {
                    log.Debug("Function `PrintIf` has 2 parameters");
                }
            }
            return result;
        }

        public IList<string> FunctionNames
        {
            get { return _functionNames; }
        }

        /// <summary>
        /// Strips dots from both ends only; inner dots stay. Null input throws.
        /// </summary>
        public string TrimPoints(string s)
        {
            return s.Trim(new char[] { '.' });
        }



        /// <summary>
        /// Months become years and months. For example, "27" gives "2 г.3 мес." with no space
        /// between the parts, "12" gives "1 г.", and "0" gives "". Non-numeric or empty text gives
        /// "". A negative count such as -5 also prints nothing, because neither part is above zero.
        /// </summary>
        public string FormatExperience(string experienceMonth)
        {
            if (String.IsNullOrEmpty(experienceMonth))
            {
                return String.Empty;
            }

            int iExperienceMonth;
            if (int.TryParse(experienceMonth, out iExperienceMonth))
            {
                int f = iExperienceMonth / 12;
                int m = iExperienceMonth - f * 12;

                StringBuilder result = new StringBuilder();
                if (f > 0)
                {
                    result.Append(f);
                    result.Append(" г.");
                }
                if (m > 0)
                {
                    result.Append(m);
                    result.Append(" мес.");
                }
                return result.ToString();
            }

            return String.Empty;
        }

        /// <summary>
        /// bool.Parse accepts "true" or "false" in any case, with surrounding spaces. Any other
        /// text throws FormatException, and null throws ArgumentNullException.
        /// </summary>
        public string PrintIf(string f, string text)
        {
            if (bool.Parse(f))
            {
                return text;
            }
            return "";
        }
    }


    /// <summary>
    /// Adds a shared logger for subclasses and re-declares Do as abstract, so each derived class
    /// must supply its own Do.
    /// </summary>
    public abstract class LongProcess : GALRIRIX.Common.LongProcess
    {
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(LongProcess));

        abstract public override void Do();
    }

}
