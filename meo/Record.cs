/*
 * Extends the XML employee card with a link to an Inspection and a State, and converts it to and
 * from a MedicalRecord extra-table row, a JSON-style dictionary, and readable Russian text. ToRow
 * stores a few searchable columns and puts the whole card, serialized as XML, in Raw. FromRow
 * reads back only those columns and the inspection id, never Raw. The dictionary form branches on
 * orderVersion: "2" carries the hazards list under issues29, and any other value carries the
 * issues and works lists. FindDuplicates looks up records with the same full name within one
 * inspection and rebuilds each one through FromRow.
 */
namespace meo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using CPW.API;
    using CPW.Kernel.CustomFilter;
    using CPW.Extra;



    [System.Serializable]
    public class Record : meo.xml.employeeCard
    {
        public Record() { }

        /// <summary>
        /// Hands all copying to the employeeCard copy constructor; this constructor itself sets
        /// neither inspection nor State.
        /// </summary>
        public Record(Record r)
            :base(r)
        {
        }

        // Дополнительная информация, к которой привязывается запись (например, приказ и т.д.)
        [DefaultValue(null)]
        public Inspection inspection { get; set; }

        /// <summary>
        /// FromRow fills this from the State column, but ToRow always writes "a" and ignores it.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Full constructed text in readable format.
        /// </summary>
        public void BuildReadableText(StringBuilder txt)
        {
            // Writes issues and works whatever orderVersion is, but not hazards; the last line
            // uses Append, so the text has no trailing newline.
            txt.AppendLine(string.Format("Найден сотрудник: {0} {1} {2}", lastName, firstName, middleName));
            txt.AppendLine(string.Format("    пол: {0}", sex));
            txt.AppendLine(string.Format("    СНИЛС: {0}", snils));
            txt.AppendLine(string.Format("    номер телефона: {0}", phoneNumber));
            txt.AppendLine(string.Format("    специальность: {0}", speciality));
            txt.AppendLine(string.Format("    стаж: {0}", dutyPeriod));
            txt.AppendLine(string.Format("    номера вредностей: {0}", issues.ToCommaSeparatedString()));
            txt.AppendLine(string.Format("    номера работ: {0}", works.ToCommaSeparatedString()));
            txt.AppendLine(string.Format("    дата рождения: {0}", birthday));
            // The issue office and date are printed only when at least one of them is non-empty;
            // otherwise only series and number appear.
            if (string.IsNullOrEmpty(passport.office) && string.IsNullOrEmpty(passport.date))
            {
                txt.AppendLine(string.Format("    паспорт: {0} {1}", passport.series, passport.number));
            }
            else{
                txt.AppendLine(string.Format("    паспорт: {0} {1} выдан {2} {3}", passport.series, passport.number, passport.office, passport.date));
            }
            txt.AppendLine(string.Format("    адрес: {0}", address));
            txt.AppendLine(string.Format("    арес фактический: {0}", addressFact));
            txt.AppendLine(string.Format("    должность: {0}", appointment));
            txt.AppendLine(string.Format("    подразделение: {0}", department));
            txt.AppendLine(string.Format("    полис ОМС: {0} {1}", insurancePolicyNumber, insuranceCompany));
            txt.AppendLine(string.Format("    инвалидность: {0}", disability));
            txt.AppendLine(string.Format("    ЛПУ: {0}", domiciliaryHospital));
            txt.Append(string.Format("    примечание: {0}", comment));
        }
        public string ToReadableText()
        {
            StringBuilder txt = new StringBuilder();
            // Wraps BuildReadableText for callers that need the text as a string.
            BuildReadableText(txt);
            return txt.ToString();
        }

        static public string TableName = "MedicalRecord";

        /// <summary>
        /// Both DateStart and StartDate get the same time_provider moment as short date plus short
        /// time, and State and ExaminationType always get "a" and "p".
        /// </summary>
        public Row ToRow()
        {
            Row row = CreateRow(TableName);
            FieldSet fs = row.Fields;

            DateTime now = time_provider.Now;
            String date_now = String.Format("{0} {1}", now.ToShortDateString(), now.ToShortTimeString());

            fs.Add("SNILS", this.snils);
            fs.Add("LastName", this.lastName);
            fs.Add("FirstName", this.firstName);
            fs.Add("MiddleName", this.middleName);
            fs.Add("Sex", this.sex);
            fs.Add("BirthDate", this.birthday);
            fs.Add("DateStart", date_now);
            fs.Add("StartDate", date_now);
            fs.Add("State",  "a");
            fs.Add("ExaminationType",  "p");

            // The inspection column is written only after the inspection has an id, as set by
            // Inspection.Insert, so unsaved inspections leave the record unlinked.
            if (inspection != null && !String.IsNullOrEmpty(inspection.id_Inspection))
            {
                fs.Add("id_MedicalInspection", inspection.id_Inspection);
            }
            // A plain employeeCard copy is serialized, so Raw holds only the base card, without
            // inspection or State.
            string raw = (new meo.xml.employeeCard(this)).ToXmlString();
            fs.Add("Raw", raw);
            return row;
        }

        /// <summary>
        /// Restores only the name, SNILS, State, sex, birthday and creation columns; passport,
        /// issues and other card data are not rebuilt, because Raw is never read.
        /// </summary>
        public void FromRow(IRow row)
        {
            IFieldSet fs = row.Fields;
            this.id = row.id_Row;
            this.firstName = fs.StringField("FirstName");
            this.middleName = fs.StringField("MiddleName");
            this.lastName = fs.StringField("LastName");
            this.snils = fs.StringField("SNILS");
            this.State = fs.StringField("State");
            this.sex = fs.StringField("Sex");
            this.birthday = fs.StringField("BirthDate");
            this.createdAt = fs.StringField("DateStart");

            // Keeps an existing Inspection object and overwrites only its id; a new one carries
            // nothing but that id.
            if (inspection == null)
            {
                inspection = new Inspection();
            }
            inspection.id_Inspection = fs.StringField("id_MedicalInspection");
        }

        /// <summary>
        /// Adds an element even for DBNull, leaving it empty and returning false; null gives an
        /// empty element and returns true.
        /// </summary>
        static bool AddElement(string name, object value, XmlDocument doc, XmlNode xmlNode)
        {
            bool isNotNull = !(value is System.DBNull);
            XmlElement elem = doc.CreateElement(name);
            if (isNotNull)
            {
                elem.InnerXml = value == null ? "" : value.ToString();
            }
            xmlNode.AppendChild(elem);
            return isNotNull;
        }

        public String FIO
        {
            get {
                // Joins the parts with single spaces; a null part becomes empty, which leaves a
                // doubled or trailing space.
                return (String.Format("{0} {1} {2}", lastName, firstName, middleName));
            }
        }

        public void FixComment(int index)
        {
            StringBuilder b = new StringBuilder();
            
            // Puts an import stamp with the local long date and time ahead of the text; any
            // earlier comment follows after a "С примечанием:" line, so each call adds a further
            // stamp.
            b.Append("Запись импортирована ");
            DateTime dt = DateTime.Now;
            b.Append(dt.ToLongDateString());
            b.Append(" ");
            b.Append(dt.ToLongTimeString());
            if (!String.IsNullOrEmpty(this.comment))
            {
                b.AppendLine();
                b.AppendLine("С примечанием:");
                b.Append(this.comment);
            }
            this.comment = b.ToString();
        }

        /// <summary>
        /// Serialize instance into Dictionary that can be passed to json conversion library.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Object> ToStaffJson()
        {
            // Keys match those read by CreateFromStaffJson, and passport must be non-null because
            // its members are read directly.
            var d = new Dictionary<String, Object>();
            d.Add("ID", this.id);
            d.Add("snils", this.snils);
            d.Add("last_name", this.lastName);
            d.Add("first_name", this.firstName);
            d.Add("middle_name", this.middleName);
            d.Add("sex", this.sex);

            d.Add("birthday", this.birthday);

            d.Add("passport_series", this.passport.series);
            d.Add("passport_number", this.passport.number);
            d.Add("passport_date", this.passport.date);
            d.Add("passport_office", this.passport.office);

            d.Add("experience", this.dutyPeriod);

            d.Add("speciality", this.speciality);
            d.Add("appointment", this.appointment);
            d.Add("department", this.department);

            d.Add("insurance_number", this.insurancePolicyNumber);
            d.Add("insurance_company", this.insuranceCompany);
            d.Add("phone", this.phoneNumber);
            d.Add("address", this.address);
            d.Add("address_fact", this.addressFact);
            d.Add("domiciliary_hospital", this.domiciliaryHospital);
            d.Add("disability", this.disability);
            d.Add("comment", this.comment);

            // Only the exact string "2" chooses issues29; null, "1" or any other value writes
            // issues and works instead.
            if ("2" == orderVersion)
            {
                d.Add("issues29", this.hazards.ToStaffJson());
            }
            else
            {
                d.Add("issues", this.issues.ToStaffJson());
                d.Add("works", this.works.ToStaffJson());
            }
            return d;
        }

        /// <summary>
        /// The id comes from the argument, and any "ID" key in the dictionary is ignored; passport
        /// is always rebuilt from the four passport keys.
        /// </summary>
        public static Record CreateFromStaffJson(string id, Dictionary<string, Object> d)
        {
            Record r = new Record();
            r.id = id;
            r.snils = SafeGetDictionaryField(d, "snils");
            r.lastName = SafeGetDictionaryField(d, "last_name");
            r.firstName = SafeGetDictionaryField(d, "first_name");
            r.middleName = SafeGetDictionaryField(d, "middle_name");
            r.sex = SafeGetDictionaryField(d, "sex");

            r.birthday = SafeGetDictionaryField(d, "birthday");

            r.passport = new meo.xml.passport();

            r.passport.series = SafeGetDictionaryField(d, "passport_series");
            r.passport.number = SafeGetDictionaryField(d, "passport_number");
            r.passport.date = SafeGetDictionaryField(d, "passport_date");
            r.passport.office = SafeGetDictionaryField(d, "passport_office");

            r.dutyPeriod = SafeGetDictionaryField(d, "experience");

            r.speciality = SafeGetDictionaryField(d, "speciality");
            r.appointment = SafeGetDictionaryField(d, "appointment");
            r.department = SafeGetDictionaryField(d, "department");

            r.insurancePolicyNumber = SafeGetDictionaryField(d, "insurance_number");
            r.insuranceCompany = SafeGetDictionaryField(d, "insurance_company");
            r.phoneNumber = SafeGetDictionaryField(d, "phone");
            r.address = SafeGetDictionaryField(d, "address");
            r.addressFact = SafeGetDictionaryField(d, "address_fact");
            r.domiciliaryHospital = SafeGetDictionaryField(d, "domiciliary_hospital");
            r.disability = SafeGetDictionaryField(d, "disability");
            r.comment = SafeGetDictionaryField(d, "comment");
            Object o;
            // When issues29 is present, orderVersion becomes "2", and hazards is built with the
            // issues parser; otherwise, orderVersion becomes "1".
            if (d.TryGetValue("issues29", out o))
            {
                r.hazards = meo.xml.issues.CreateFromStaffJson((Object[])o);
                r.orderVersion = "2";
            }
            else
            {
                // These keys are read with the indexer, so a dictionary with none of issues29,
                // issues or works throws KeyNotFoundException; the values must be object arrays or
                // the cast throws.
                r.issues = meo.xml.issues.CreateFromStaffJson((Object[])d["issues"]);
                r.works = meo.xml.works.CreateFromStaffJson((Object[])d["works"]);
                r.orderVersion = "1";
            }
            return r;
        }

        /// <summary>
        /// Matches exact first, middle and last names within the given inspection's id; returns
        /// null, not an empty list, when nothing matches.
        /// </summary>
        public static List<Record> FindDuplicates(Connection connection, Record r, Inspection inspection)
        {
            IRowSet rows = connection.GetExtraRows(connection.CreateExtraRowConditions(meo.Record.TableName, new CPW.Kernel.CustomFilter.Condition[]
                {
                    Condition.CreateEqual("FirstName", r.firstName),
                    Condition.CreateEqual("MiddleName", r.middleName),
                    Condition.CreateEqual("LastName", r.lastName),
                    Condition.CreateEqual("id_MedicalInspection", inspection.id_Inspection)
                }
                ));

            if (rows == null || rows.Count == 0)
            {
                return null;
            }
            var ret = new List<Record>();
            ret.Capacity = rows.Count;
            foreach (IRow dbrow in rows)
            {
                Record r2 = new Record();
                // Each match holds only the columns FromRow reads, not the full card from Raw.
                r2.FromRow(dbrow);
                ret.Add(r2);
            }
            return ret;
        }

    }
}
