/*
 * Models a medical inspection linked to a Customer and moves it between three shapes: a row of the
 * MedicalInspection extra table, a JSON-style dictionary, and a placeholder made for file import.
 * ToRow writes the customer's id as id_MedicalCustomer, so Customer must be set before Insert.
 * FindRowsForCustomer searches on that same column. FromRow always reads the core fields, but it
 * reads the address, contact and headcount fields only when the row has an AddressCity field. The
 * headcount values are public int fields rather than properties, so they can be passed as out and
 * ref arguments to the parsing helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CPW.API;
using CPW.Extra;
using CPW.Kernel.CustomFilter;

namespace meo
{
    /// <summary>
    /// CreateRow, SafeGetDictionaryField and SafeGetDictionaryIntField are called unqualified and
    /// come from the Base class.
    /// </summary>
    [Serializable]
    public class Inspection : Base
    {
        /// <summary>
        /// Row id filled by Insert or FromRow; Record.ToRow only links a record to an inspection
        /// when this is non-empty.
        /// </summary>
        public string id_Inspection { get; set; }
        /// <summary>
        /// ToRow reads Customer.id_Customer, so this must be non-null before ToRow or Insert is
        /// called.
        /// </summary>
        public Customer Customer { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Дата загрузки в БД
        /// </summary>
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Плановая дата медосмотра
        /// </summary>
        public DateTime PlanDate { get; set; }
        /// <summary>
        /// The import initialisers set "n"; FromRow copies whatever text the row holds.
        /// </summary>
        public string Status { get; set; }
        public string Description { get; set; }

        public string AddressCity { get; set; }
        public string AddressProvince { get; set; }
        public string AddressText { get; set; }
        public string ContactFIO { get; set; }
        public string ContactPosition { get; set; }
        public string EMail { get; set; }
        public string EmployerFIO { get; set; }
        public string EmployerPosition { get; set; }
        public string HeadFIO { get; set; }
        public string HeadPosition { get; set; }
        public string OKVED { get; set; }
        public string Phone { get; set; }
        public string RepresentativeFIO { get; set; }
        public string RepresentativePosition { get; set; }

        /// <summary>
        /// Headcounts are plain fields so that Int32.TryParse and SafeGetDictionaryIntField can
        /// write into them directly; each one is 0 until it is set.
        /// </summary>
        public Int32 nums_all_child; //          Численность работающих мальчиков до 18 лет
        public Int32 nums_all_invalid; //        Численность инвалидов
        public Int32 nums_all_total; //          Всего работающих
        public Int32 nums_all_woman; //          Численность работающих женщин

        public Int32 nums_hazard_child; //       Численность работающих мальчиков до 18 лет, занятых во вредных или опасных условиях
        public Int32 nums_hazard_invalid; //     Численность инвалидов, занятых во вредных или опасных условиях
        public Int32 nums_hazard_total; //       Численность работающих, занятых во вредных или опасных условиях
        public Int32 nums_hazard_woman; //       Численность женщин, занятых во вредных или опасных условиях

        public Int32 nums_patholog_child; //     Численность работающих мальчиков до 18 лет с выявленными профессиональными патологиями
        public Int32 nums_patholog_invalid;  //  Численность инвалидов с выявленными профессиональными патологиями
        public Int32 nums_patholog_total; //     Численность работающих с выявленными профессиональными патологиями
        public Int32 nums_patholog_woman; //     Численность работающих женщин с выявленными профессиональными патологиями

        public Int32 nums_periodic_child; //     Численность работающих мальчиков до 18 лет, подлежащих периодическим медосмотром
        public Int32 nums_periodic_invalid; //   Численность инвалидов, подлежащих периодическим медосмотром
        public Int32 nums_periodic_total; //     Численность работающих, подлежащих периодическим медосмотром
        public Int32 nums_periodic_woman; //     Численность работающих женщин, подлежащих периодическим медосмотром


        /// <summary>
        /// Copies the customer, id, name, dates, description and status only; address, contact and
        /// headcount values on this instance are left unchanged.
        /// </summary>
        public void CopyFromSelected(Inspection from)
        {
            Customer = from.Customer;
            id_Inspection = from.id_Inspection;
            Name = from.Name;
            CreatedAt = from.CreatedAt;
            PlanDate = from.PlanDate;
            Description = from.Description;
            Status = from.Status;
        }
        /// <summary>
        /// Builds a MedicalInspection row from every stored value except id_Inspection, which comes
        /// back from InsertExtraRow instead.
        /// </summary>
        public Row ToRow()
        {
            Row row = CreateRow(TableName);
            FieldSet fs = row.Fields;
            // The customer link uses the column id_MedicalCustomer, the same column
            // FindRowsForCustomer filters on.
            fs.Add("id_MedicalCustomer", Customer.id_Customer);  
            fs.Add("Name", Name);
            fs.Add("CreatedAt", CreatedAt);
            fs.Add("PlanDate", PlanDate);
            fs.Add("Status", Status);
            fs.Add("Description", Description);
            fs.Add("AddressCity", AddressCity);
            fs.Add("AddressProvince", AddressProvince);
            fs.Add("AddressText", AddressText);
            fs.Add("ContactFIO", ContactFIO);
            fs.Add("ContactPosition", ContactPosition);
            fs.Add("EMail", EMail);
            fs.Add("EmployerFIO", EmployerFIO);
            fs.Add("EmployerPosition", EmployerPosition);
            fs.Add("HeadFIO", HeadFIO);
            fs.Add("HeadPosition", HeadPosition);
            fs.Add("OKVED", OKVED);
            fs.Add("Phone", Phone);
            fs.Add("RepresentativeFIO", RepresentativeFIO);
            fs.Add("RepresentativePosition", RepresentativePosition);

            fs.Add("nums_all_child", nums_all_child);
            fs.Add("nums_all_invalid", nums_all_invalid);
            fs.Add("nums_all_total", nums_all_total);
            fs.Add("nums_all_woman", nums_all_woman);

            fs.Add("nums_hazard_child", nums_hazard_child);
            fs.Add("nums_hazard_invalid", nums_hazard_invalid);
            fs.Add("nums_hazard_total", nums_hazard_total);
            fs.Add("nums_hazard_woman", nums_hazard_woman);

            fs.Add("nums_patholog_child", nums_patholog_child);
            fs.Add("nums_patholog_invalid", nums_patholog_invalid);
            fs.Add("nums_patholog_total", nums_patholog_total);
            fs.Add("nums_patholog_woman", nums_patholog_woman);

            fs.Add("nums_periodic_child", nums_periodic_child);
            fs.Add("nums_periodic_invalid", nums_periodic_invalid);
            fs.Add("nums_periodic_total", nums_periodic_total);
            fs.Add("nums_periodic_woman", nums_periodic_woman);
            return row;
        }

        /// <summary>
        /// Fills this instance from a database row; Customer is not set here, and the two dates are
        /// parsed with DateTime.Parse, which throws on empty or unparseable text.
        /// </summary>
        public void FromRow(IRow row)
        {
            IFieldSet fs = row.Fields;
            id_Inspection = row.id_Row;
            Name = fs.StringField("Name");
            CreatedAt = DateTime.Parse(fs.StringField("CreatedAt"));
            PlanDate   = DateTime.Parse(fs.StringField("PlanDate"));
            Status = fs.StringField("Status");
            Description = fs.StringField("Description");
            // The AddressCity field is checked once and taken as a sign that the whole extended
            // column set is present; without it, those fields keep their current values.
            if (fs.Field("AddressCity") != null) 
            {
                AddressCity = fs.StringField("AddressCity");
                AddressProvince = fs.StringField("AddressProvince");
                AddressText = fs.StringField("AddressText");
                ContactFIO = fs.StringField("ContactFIO");
                ContactPosition = fs.StringField("ContactPosition");
                EMail = fs.StringField("EMail");
                EmployerFIO = fs.StringField("EmployerFIO");
                EmployerPosition = fs.StringField("EmployerPosition");
                HeadFIO = fs.StringField("HeadFIO");
                HeadPosition = fs.StringField("HeadPosition");
                OKVED = fs.StringField("OKVED");
                Phone = fs.StringField("Phone");
                RepresentativeFIO = fs.StringField("RepresentativeFIO");
                RepresentativePosition = fs.StringField("RepresentativePosition");

                // TryParse sets its out value to 0 on failure, so an empty or non-numeric column
                // gives 0 rather than an exception.
                Int32.TryParse(fs.StringField("nums_all_child"), out nums_all_child);
                Int32.TryParse(fs.StringField("nums_all_invalid"), out nums_all_invalid);
                Int32.TryParse(fs.StringField("nums_all_total"), out nums_all_total);
                Int32.TryParse(fs.StringField("nums_all_woman"), out nums_all_woman);

                Int32.TryParse(fs.StringField("nums_hazard_child"), out nums_hazard_child);
                Int32.TryParse(fs.StringField("nums_hazard_invalid"), out nums_hazard_invalid);
                Int32.TryParse(fs.StringField("nums_hazard_total"), out nums_hazard_total);
                Int32.TryParse(fs.StringField("nums_hazard_woman"), out nums_hazard_woman);

                Int32.TryParse(fs.StringField("nums_patholog_child"), out nums_patholog_child);
                Int32.TryParse(fs.StringField("nums_patholog_invalid"), out nums_patholog_invalid);
                Int32.TryParse(fs.StringField("nums_patholog_total"), out nums_patholog_total);
                Int32.TryParse(fs.StringField("nums_patholog_woman"), out nums_patholog_woman);

                Int32.TryParse(fs.StringField("nums_periodic_child"), out nums_periodic_child);
                Int32.TryParse(fs.StringField("nums_periodic_invalid"), out nums_periodic_invalid);
                Int32.TryParse(fs.StringField("nums_periodic_total"), out nums_periodic_total);
                Int32.TryParse(fs.StringField("nums_periodic_woman"), out nums_periodic_woman);
            }
        }

        /// <summary>
        /// Создает объект, заполняя его из строки, полученной из БД.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public static Inspection CreateFromRow(IRow row)
        {
            // Returns a fresh instance so values from an earlier row cannot leak into the result.
            Inspection r = new Inspection();
            r.FromRow(row);
            return r;
        }

        /// <summary>
        /// Writes a new row and keeps the returned id on this instance, so records inserted
        /// afterwards can refer to it.
        /// </summary>
        public string Insert(Connection connection)
        {
            Row row = ToRow();

            id_Inspection = connection.InsertExtraRow(row);
            
            return id_Inspection;
        }

        /// <summary>
        /// Sets a generated name and description from the current local time, uses that same moment
        /// for CreatedAt and PlanDate, and sets status "n"; address and headcount fields are not
        /// touched.
        /// </summary>
        public void InitFieldsForImport()
        {
            DateTime now = DateTime.Now;

            var sdtm = now.ToString();
            Name = string.Format("Импортированный {0}", sdtm);
            CreatedAt = now;
            PlanDate = now;
            Description = string.Format("{0} {1} Импортировано из файла", now.ToShortDateString(), now.ToShortTimeString());
            Status = "n";
        }

        /// <summary>
        /// Replaces any existing Customer with a fresh one that is prepared the same way for
        /// import.
        /// </summary>
        public void InitForImport()
        {
            InitFieldsForImport();
            Customer = new Customer();
            Customer.InitFieldsForImport();
        }

        public static Inspection CreateForImport()
        {
            Inspection i = new Inspection();

            i.InitForImport();
            return i;
        }

        /// <summary>
        /// Returns the raw rows whose id_MedicalCustomer equals the given id; callers turn each one
        /// into an object with CreateFromRow.
        /// </summary>
        public static IRowSet FindRowsForCustomer(Connection connection, string id_Customer)
        {
            ExtraRowConditions conditions = connection.CreateExtraRowConditions(TableName, new CPW.Kernel.CustomFilter.Condition[]
                {
                    new Condition("id_MedicalCustomer", new Comparision[] { new Comparision("Equal", new string[] { id_Customer }) })
                }
                );
            IRowSet rows = connection.GetExtraRows(conditions);
            return rows;
        }

        /// <summary>
        /// Builds an inspection and its Customer from one dictionary; CreatedAt, PlanDate, Status
        /// and Description are not set, so the dates stay DateTime.MinValue.
        /// </summary>
        public static Inspection CreateFromStaffJson(Dictionary<string, Object> d)
        {
            Inspection i = new Inspection();
            // The customer is read from the same dictionary as the inspection fields, not from a
            // nested object.
            i.Customer = Customer.CreateFromStaffJson(d);
            
            i.Name =  SafeGetDictionaryField(d, "title");
            i.OKVED =  SafeGetDictionaryField(d, "okved");
            i.AddressText = SafeGetDictionaryField(d, "address");
            i.AddressCity =  SafeGetDictionaryField(d, "address_city");
            i.AddressProvince =  SafeGetDictionaryField(d, "address_province");
            i.EmployerFIO =  SafeGetDictionaryField(d, "employer_name");
            i.EmployerPosition =  SafeGetDictionaryField(d, "employer_position");
            i.RepresentativeFIO =  SafeGetDictionaryField(d, "agent_name");
            i.RepresentativePosition =  SafeGetDictionaryField(d, "agent_position");
            i.HeadFIO =  SafeGetDictionaryField(d, "head_name");
            i.HeadPosition =  SafeGetDictionaryField(d, "head_position");
            i.ContactFIO =  SafeGetDictionaryField(d, "contact_name");
            i.ContactPosition = SafeGetDictionaryField(d, "contact_position");
            i.Phone =  SafeGetDictionaryField(d, "phone");
            i.EMail =  SafeGetDictionaryField(d, "email");

            // Dictionary keys for the counts match the database column names one for one, and each
            // value is written straight into the field through ref.
            SafeGetDictionaryIntField(d, "nums_all_total", ref i.nums_all_total);
            SafeGetDictionaryIntField(d, "nums_all_woman", ref i.nums_all_woman);
            SafeGetDictionaryIntField(d, "nums_all_child", ref i.nums_all_child);
            SafeGetDictionaryIntField(d, "nums_all_invalid", ref i.nums_all_invalid);

            SafeGetDictionaryIntField(d, "nums_hazard_total", ref i.nums_hazard_total);
            SafeGetDictionaryIntField(d, "nums_hazard_woman", ref i.nums_hazard_woman);
            SafeGetDictionaryIntField(d, "nums_hazard_child", ref i.nums_hazard_child);
            SafeGetDictionaryIntField(d, "nums_hazard_invalid", ref i.nums_hazard_invalid);

            SafeGetDictionaryIntField(d, "nums_periodic_total", ref i.nums_periodic_total);
            SafeGetDictionaryIntField(d, "nums_periodic_woman", ref i.nums_periodic_woman);
            SafeGetDictionaryIntField(d, "nums_periodic_child", ref i.nums_periodic_child);
            SafeGetDictionaryIntField(d, "nums_periodic_invalid", ref i.nums_periodic_invalid);

            SafeGetDictionaryIntField(d, "nums_patholog_total", ref i.nums_patholog_total);
            SafeGetDictionaryIntField(d, "nums_patholog_woman", ref i.nums_patholog_woman);
            SafeGetDictionaryIntField(d, "nums_patholog_child", ref i.nums_patholog_child);
            SafeGetDictionaryIntField(d, "nums_patholog_invalid", ref i.nums_patholog_invalid);
            return i;
        }

        /// <summary>
        /// A mutable static shared by ToRow and FindRowsForCustomer; reassigning it changes the
        /// table used by both.
        /// </summary>
        static public String TableName = "MedicalInspection";
    }

}
