/*
 * Holds the employee card model, which XmlSerializer reads and writes, and the Tables302 reference
 * lists, which are loaded from JSON. A card can be copied field by field, read from an XML file,
 * or written to a writer, a string or a file. The issue and work lists convert to and from
 * comma-separated number strings and arrays of dictionaries. FixFieldsByNumber then fills each
 * entry's id by matching its number against a loaded Tables302.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace meo.xml
{
	[System.Serializable]
    public class employeeCard : Base
    {
		public string id { get; set; }
		public string userId { get; set; }
		public string medicalExaminationId { get; set; }
		public string createdAt { get; set; }
		public string updatedAt { get; set; }
		public string deleted { get; set; }
		public string snils { get; set; }
		public string sex { get; set; }
		public string lastName { get; set; }
		public string firstName { get; set; }
		public string middleName { get; set; }
		public string birthday { get; set; }
		public passport passport { get; set; }
		public string phoneNumber { get; set; }
		public string address { get; set; }
		public string addressFact { get; set; }
		public string appointment { get; set; }
		public string speciality { get; set; }
		public string department { get; set; }
		public string dutyPeriod { get; set; }
		public string insurancePolicyNumber { get; set; }
		public string insuranceCompany { get; set; }
		public string disability { get; set; }
		public string domiciliaryHospital { get; set; }
		public string comment { get; set; }
		public issues issues { get; set; }
		public works works { get; set; }
		public issues hazards { get; set; }
		public string orderVersion { get; set; }

		public employeeCard() { }

		/// <summary>
		/// The copy gets its own passport, but issues, works and hazards still point to the same
		/// list objects as ec.
		/// </summary>
		public employeeCard(employeeCard ec)
		{
			CopyFromTo(ec, this);
		}

		/// <summary>
		/// Both arguments must be non-null. The lists are assigned by reference, so adding to
		/// to.works later also changes from.works. Only the passport is copied by value.
		/// </summary>
		static public void CopyFromTo(employeeCard from, employeeCard to)
		{
			to.id = from.id;
			to.userId = from.userId;
			to.medicalExaminationId = from.medicalExaminationId;
			to.createdAt = from.createdAt;
			to.updatedAt = from.updatedAt;
			to.deleted = from.deleted;
			to.snils = from.snils ;
			to.sex = from.sex;
			to.lastName = from.lastName;
			to.firstName = from.firstName;
			to.middleName = from.middleName;
			to.birthday = from.birthday;
			// When the source has no passport, the target's is cleared. When the target has none,
			// a new copy is made. Otherwise the target's existing passport object is overwritten,
			// which keeps any outside references to it valid.
			if (from.passport == null)
			{
				to.passport = null;
			}
			else if (to.passport == null)
			{
				to.passport = new passport(from.passport);
			}
			else
			{
				passport.CopyFromTo(from.passport, to.passport);
			}

			to.phoneNumber = from.phoneNumber;
			to.address = from.address;
			to.addressFact = from.addressFact;
			to.appointment = from.appointment;
			to.speciality = from.speciality;
			to.department = from.department;
			to.dutyPeriod = from.dutyPeriod;
			to.insurancePolicyNumber = from.insurancePolicyNumber;
			to.insuranceCompany = from.insuranceCompany;
			to.disability = from.disability;
			to.domiciliaryHospital = from.domiciliaryHospital;
			to.comment = from.comment;
			to.issues = from.issues;
			to.works = from.works;
			to.hazards = from.hazards;
			to.orderVersion = from.orderVersion;
		}

		/// <summary>
		/// FileMode.Open throws if the file does not exist. The stream is closed once
		/// deserialization returns.
		/// </summary>
		static public employeeCard ReadFromXmlFile(string xml_file_name)
		{
			using (var reader = new FileStream(xml_file_name, FileMode.Open))
			{
				var serializer = new XmlSerializer(typeof(employeeCard));
				return (employeeCard)serializer.Deserialize(reader);
			}
		}

		/// <summary>
		/// The serializer is built from the runtime type, so a derived card is written with its own
		/// members. Flush pushes buffered text to the underlying stream or string before the caller
		/// reads it.
		/// </summary>
		public void WriteXmlToTextWriter(TextWriter writer)
		{
			System.Xml.Serialization.XmlSerializer serializer =
				new System.Xml.Serialization.XmlSerializer(this.GetType());
			serializer.Serialize(writer, this);
			writer.Flush();
		}

		/// <summary>
		/// A StringWriter reports UTF-16 as its encoding, so the XML declaration in the returned
		/// string says utf-16.
		/// </summary>
		public string ToXmlString()
		{
			using (StringWriter writer = new StringWriter())
			{
				WriteXmlToTextWriter(writer);
				return writer.ToString();
			}
		}

		/// <summary>
		/// StreamWriter creates or overwrites the file, and disposing it closes the file after the
		/// write.
		/// </summary>
		public void WriteToXmlFile(string xml_file_name)
		{
			using (TextWriter writer = new StreamWriter(xml_file_name))
			{
				WriteXmlToTextWriter(writer);
			}
		}
	}

	[System.Serializable]
	public class passport
	{
		public string series { get; set; }
		public string number { get; set; }
		public string date { get; set; }
		public string office { get; set; }

		static public void CopyFromTo(passport from, passport to)
		{
			to.series = from.series;
			to.number = from.number;
			to.date= from.date;
			to.office = from.office;
		}

		public passport() { }

		public passport(passport p)
		{
			CopyFromTo(p, this);
		}
	}

	[SerializableAttribute]
    public class work
    {
        public string id { get; set; }
        public string number { get; set; }

        /// <summary>
        /// Takes the id of the first table entry whose number equals this one exactly. If nothing
        /// matches, id is left unchanged. A null works list in the table makes FirstOrDefault
        /// throw.
        /// </summary>
        public void FixFieldsByNumber(Tables302 tables302)
        {
            var item = tables302.works.FirstOrDefault(i => i.number == number);
            if (item != null)
            {
                this.id = item.id;
            }
        }
    }

	[SerializableAttribute]
    public class works : List<work>
	{
		/// <summary>
		/// Joins the numbers with commas and no spaces, so numbers 1 and 2.3 give "1,2.3". An empty
		/// list gives "". A comma is added only after the builder holds text, so a leading null or
		/// empty number adds neither text nor a comma.
		/// </summary>
		public string ToCommaSeparatedString()
		{
			var sb = new System.Text.StringBuilder();
			foreach (var work in this)
			{
				if (sb.Length != 0) { sb.Append(","); }
				sb.Append(work.number);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Splits only on commas. Each piece goes through Base.FixIssueWorkNumber, and pieces whose
		/// result is null or empty are dropped. The ids stay null until FixFieldsByNumber runs. A
		/// null s throws.
		/// </summary>
		public static works CreateFromCommaSeparatedString(string s)
		{
			works ws = new works();
			string[] numbers = s.Split(',');
			foreach (string number in numbers)
			{
                string fixedNumber = Base.FixIssueWorkNumber(number);
                if (!string.IsNullOrEmpty(fixedNumber))
                {
                    ws.Add(new work() { number = fixedNumber });
                }
			}
			return ws;
		}

        /// <summary>
        /// Each entry becomes a dictionary with keys "id" and "number". This is the same shape that
        /// CreateFromStaffJson reads back.
        /// </summary>
        public object[] ToStaffJson()
        {
            var os = new System.Collections.ArrayList();
            foreach (var child in this)
            {
                System.Collections.Generic.Dictionary<string, object> o = new System.Collections.Generic.Dictionary<string, object> {
                    { "id", child.id }, { "number", child.number}
                };
                os.Add(o);
            }

            return os.ToArray();
        }

        public static works CreateFromStaffJson(object[] os)
        {
            works ws = new works();
            // The foreach casts each element, so an element that is not an IDictionary<string,
            // object> throws InvalidCastException.
            foreach(System.Collections.Generic.IDictionary<string, object> o in os)
            {
                work w = new work();
                object obj = null;
                // A missing key leaves the property null. A non-string value is stored as its
                // ToString text.
                if (o.TryGetValue("id", out obj))
                {
                    w.id = (obj == null) ? null : obj.ToString();
                }

                if (o.TryGetValue("number", out obj))
                {
                    w.number = (obj == null) ? null : obj.ToString();
                }

                ws.Add(w);
            }
            return ws;
        }

        /// <summary>
        /// Every work is matched independently, so unmatched works keep whatever id they already
        /// had.
        /// </summary>
        public void FixFieldsByNumber(Tables302 tables302)
        {
            foreach(work work in this)
            {
                work.FixFieldsByNumber(tables302);
            }
        }
    }

	[SerializableAttribute]
    public class issue
    {
        public string id { get; set; }
        public string number { get; set; }

        public void FixFieldsByNumber(Tables302 tables302)
        {
            // Behaves like the work version but searches tables302.issues. Only the first match is
            // used, and a miss leaves the id unchanged.
            var item = tables302.issues.FirstOrDefault(i => i.number == number);
            if (item != null)
            {
                this.id = item.id;
            }
        }
    }

	[SerializableAttribute]
    public class issues : List<issue>
	{
		/// <summary>
		/// Produces the same comma-joined form as works, so an empty list gives "".
		/// </summary>
		public string ToCommaSeparatedString()
		{
			var sb = new System.Text.StringBuilder();
			foreach (var issue in this)
			{
				if (sb.Length != 0) { sb.Append(","); }
				sb.Append(issue.number);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Parsed the same way as works: Base.FixIssueWorkNumber normalizes each piece, and empty
		/// results are skipped.
		/// </summary>
		public static issues CreateFromCommaSeparatedString(string s)
		{
			issues _issues = new issues();
			string[] numbers = s.Split(',');
			foreach (string number in numbers)
			{
                string fixedNumber = Base.FixIssueWorkNumber(number);
                if (!string.IsNullOrEmpty(fixedNumber))
                {
                    _issues.Add(new issue() { number = fixedNumber });
                }
			}
			return _issues;
		}

        /// <summary>
        /// Its output uses the "id" and "number" keys that CreateFromStaffJson expects.
        /// </summary>
        public object[] ToStaffJson()
        {
            var os = new System.Collections.ArrayList();
            foreach (var child in this)
            {
                System.Collections.Generic.Dictionary<string, object> o = new System.Collections.Generic.Dictionary<string, object> {
                    { "id", child.id }, { "number", child.number}
                };
                os.Add(o);
            }

            return os.ToArray();
        }

        /// <summary>
        /// Any element that is not a string-keyed dictionary throws when cast. A missing key leaves
        /// the property null.
        /// </summary>
        public static issues CreateFromStaffJson(object[] os)
        {
            issues _issues = new issues();
            foreach (System.Collections.Generic.IDictionary<string, object> o in os)
            {
                issue issue = new issue();
                object obj = null;
                if (o.TryGetValue("id", out obj))
                {
                    issue.id = (obj == null) ? null : obj.ToString();
                }

                if (o.TryGetValue("number", out obj))
                {
                    issue.number = (obj == null) ? null : obj.ToString();
                }

                _issues.Add(issue);
            }
            return _issues;
        }

        /// <summary>
        /// Each issue looks up its own number. Call this only after the table is loaded, or the id
        /// lookups fail.
        /// </summary>
        public void FixFieldsByNumber(Tables302 tables302)
        {
            foreach (issue issue in this)
            {
                issue.FixFieldsByNumber(tables302);
            }
        }
    }

    /// <summary>
    /// The reference table that FixFieldsByNumber uses to give ids to work and issue numbers. Its
    /// property names are the JSON keys the serializer fills.
    /// </summary>
    public class Tables302
    {
        public List<work> works { get; set; }
        public List<issue> issues { get; set; }

        public static Tables302 ReadFromJsonText(string json_text)
        {
            // Uses the serializer set up by JsonHelper. Keys missing from the JSON leave the
            // matching list null.
            System.Web.Script.Serialization.JavaScriptSerializer serializer = JsonHelper.CreateSerializer();
            return serializer.Deserialize<Tables302>(json_text);
        }

        public static Tables302 ReadFromJsonFile(string filename)
        {
            // Reads the whole file as text before parsing.
            return ReadFromJsonText(System.IO.File.ReadAllText(filename));
        }
    }
}
