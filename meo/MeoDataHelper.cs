/*
 * Reads and edits the meo JSON document, in which a top-level "data" object holds "Staff" (records
 * keyed by string ids) and "MedicalCustomer" (of which only the first entry is used). Each string
 * entry point parses with JsonHelper's serializer into nested dictionaries, works on them and
 * serializes back. .mee files are OPC packages: one part carries the JSON, the other carries its
 * MD5 hex digest encrypted with TripleDES. WriteMee writes that digest and ReadMee recomputes and
 * compares it. MEC file handling is passed to MecDataHelper.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Packaging;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using meo.xml;

namespace meo
{
  public class MeoDataHelper
  {
    protected static ILog log = LogManager.GetLogger(typeof(MeoDataHelper));

    /// <summary>
    /// Overwrites each record's id with the lowest free key before serializing it, so ids never
    /// collide with existing Staff entries.
    /// </summary>
    public static void InsertRecordsToStaff(List<Record> records, Dictionary<string, object> Staff)
    {
      foreach (var rec in records)
      {
        rec.id = NextKeyId(Staff);
        var json = rec.ToStaffJson();
        Staff.Add(rec.id, json);
      }
    }

    /// <summary>
    /// Returns the nested object under name and creates an empty one when it is absent, so
    /// InsertMec also works on a document with no "data", "Staff" or "MedicalCustomer" yet.
    /// </summary>
    private static Dictionary<string, object> SafeGetField(Dictionary<string, object> dict, string name)
    {
      object field;
      if (dict.TryGetValue(name, out field))
        return (Dictionary<string, object>)field;
      var d = new Dictionary<string, object>();
      dict.Add(name, d);
      return d;
    }

    /// <summary>
    /// With no customer present, one is created with ID "1"; otherwise the first customer is
    /// overwritten by the organization's values. Each employee gets a fresh Record with empty
    /// passport, issues and works, so SaveTo never fills a null sub-object.
    /// </summary>
    public static void InsertMec(СписокКонтингента mec, Dictionary<string, object> meo_ojson)
    {
      var data = SafeGetField(meo_ojson, "data");
      var Staff = SafeGetField(data, "Staff");
      var MedicalCustomers = SafeGetField(data, "MedicalCustomer");
      Dictionary<string, object> Customer = null;
      if (MedicalCustomers.Count == 0)
      {
        Customer = new Dictionary<string, object>();
        Customer.Add("ID", "1");
        MedicalCustomers.Add("1", Customer);
      }
      else
        Customer = (Dictionary<string, object>)MedicalCustomers.First().Value;
      mec.Организация.SaveTo(Customer);
      foreach (var сотрудник in mec.Сотрудники)
      {
        var record = new Record();
        record.passport = new passport();
        record.issues = new issues();
        record.works = new works();
        record.id = NextKeyId(Staff);
        сотрудник.SaveTo(record);
        var json = record.ToStaffJson();
        Staff.Add(record.id, json);
      }
    }

    public static void InsertRecords(List<Record> records, Dictionary<string, object> meo_ojson)
    {
      // Unlike InsertMec, this indexes directly, so a document without "data" or "Staff" throws
      // KeyNotFoundException.
      var data = (Dictionary<string, object>)meo_ojson["data"];
      var Staff = (Dictionary<string, object>)data["Staff"];
      InsertRecordsToStaff(records, Staff);
    }

    public static string InsertRecords(List<Record> records, string meo_content)
    {
      var serializer = JsonHelper.CreateSerializer();
      var meo_ojson = (Dictionary<string, object>)serializer.DeserializeObject(meo_content);
      InsertRecords(records, meo_ojson);
      return serializer.Serialize(meo_ojson);
    }

    /// <summary>
    /// Discards the existing Staff entirely, so the new records are numbered from "1".
    /// </summary>
    public static string ReplaceRecords(List<Record> records, string meo_content)
    {
      var serializer = JsonHelper.CreateSerializer();
      var meo_ojson = (Dictionary<string, object>)serializer.DeserializeObject(meo_content);
      var staff = new Dictionary<string, object>();
      InsertRecordsToStaff(records, staff);
      var data = (Dictionary<string, object>)meo_ojson["data"];
      data["Staff"] = staff;
      return serializer.Serialize(meo_ojson);
    }

    /// <summary>
    /// Returns the smallest positive integer key not yet used; e.g. keys "1","2","4" give "3". The
    /// loop tries Count+9 candidates, more than the Count keys present, so it always finds one and
    /// never reaches the null return.
    /// </summary>
    private static string NextKeyId(Dictionary<String, object> d)
    {
      for (int i = 1; i < d.Count + 10; i++)
      {
        var key = i.ToString();
        if (!d.ContainsKey(key))
          return key;
      }
      return null;
    }

    /// <summary>
    /// Order follows dictionary enumeration, and each record receives its Staff key as its id.
    /// </summary>
    public static List<Record> GetRecords(Dictionary<string, object> Staff)
    {
      var result = new List<Record>();
      foreach (var staffpair in Staff)
      {
        result.Add(Record.CreateFromStaffJson(staffpair.Key, (Dictionary<string, object>)staffpair.Value));
      }
      return result;
    }

    public static List<Record> GetRecordsFromStaff(string staff_content)
    {
      var serializer = JsonHelper.CreateSerializer();
      var Staff = (Dictionary<string, object>)serializer.DeserializeObject(staff_content);
      return GetRecords(Staff);
    }

    public static Customer GetCustomer(string meo_content)
    {
      var serializer = JsonHelper.CreateSerializer();
      var meo_ojson = (Dictionary<string, object>)serializer.DeserializeObject(meo_content);
      var meo_data = (Dictionary<string, object>)meo_ojson["data"];
      var customers = (Dictionary<string, object>)meo_data["MedicalCustomer"];
      if (customers.Count == 0)
        return null;

      return Customer.CreateFromStaffJson((Dictionary<string, object>)customers.First().Value);
    }

    /// <summary>
    /// Records are read first, but the whole portion is dropped and null returned when there is no
    /// customer; the inspection is built from the first customer's JSON.
    /// </summary>
    public static UploadPortion GetToUpload(string meo_content)
    {
      var result = new UploadPortion();
      var serializer = JsonHelper.CreateSerializer();
      var meo_ojson = (Dictionary<string, object>)serializer.DeserializeObject(meo_content);
      var meo_data = (Dictionary<string, object>)meo_ojson["data"];
      var Staff = (Dictionary<string, object>)meo_data["Staff"];
      result.records = GetRecords(Staff);
      var customers = (Dictionary<string, object>)meo_data["MedicalCustomer"];
      if (customers.Count == 0)
        return null;
      var first_customer = customers.First();
      var customer_json = (Dictionary<string, object>)first_customer.Value;
      result.inspection = Inspection.CreateFromStaffJson(customer_json);
      return result;
    }

    public static List<Record> GetRecords(string meo_content)
    {
      var serializer = JsonHelper.CreateSerializer();
      var meo_ojson = (Dictionary<string, object>)serializer.DeserializeObject(meo_content);
      var meo_data = (Dictionary<string, object>)meo_ojson["data"];
      var Staff = (Dictionary<string, object>)meo_data["Staff"];
      return GetRecords(Staff);
    }

    /// <summary>
    /// Cover and UnCover share this provider and the same key and IV bytes, so a checksum written
    /// by WriteMee can only be read back with this same pair.
    /// </summary>
    private static TripleDESCryptoServiceProvider m_TripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
    static byte[] m_Veil_key = ASCIIEncoding.ASCII.GetBytes("PLACEHOLDER_KEY_24_BYTES");
    static byte[] m_Veil_iv = ASCIIEncoding.ASCII.GetBytes("IV_PLCHD");

    /// <summary>
    /// Null passes through as null. The text is encoded with code page 1251, run through the
    /// transform, and the output bytes are turned back into a string with the same code page.
    /// </summary>
    private static string Transform(string text, ICryptoTransform transform)
    {
      if (text == null) return null;
      using (var stream = new MemoryStream())
        using (var cs = new CryptoStream(stream, transform, CryptoStreamMode.Write))
        {
          byte[] input = Encoding.GetEncoding(1251).GetBytes(text);
          cs.Write(input, 0, input.Length);
          cs.FlushFinalBlock();
          return Encoding.GetEncoding(1251).GetString(stream.ToArray());
        }
    }

    private static string Cover(string txt)
    {
      return Transform(txt, m_TripleDESCryptoServiceProvider.CreateEncryptor(m_Veil_key, m_Veil_iv));
    }

    internal static string UnCover(string covert_txt)
    {
      return Transform(covert_txt, m_TripleDESCryptoServiceProvider.CreateDecryptor(m_Veil_key, m_Veil_iv));
    }

    private static string PrepareCheckSumm(string content)
    {
      using (System.Security.Cryptography.MD5 md5_hash = MD5.Create())
      {
        // BitConverter gives uppercase pairs like "AB-CD", so removing dashes leaves a
        // 32-character uppercase hex string.
        return BitConverter.ToString(md5_hash.ComputeHash(Encoding.GetEncoding(1251).GetBytes(content))).Replace("-", String.Empty);
      }
    }

    /// <summary>
    /// FileMode.Create replaces any existing file. The checksum is taken over the same string that
    /// is written, so ReadMee's recomputation over the text it reads back is comparable.
    /// </summary>
    public static void WriteMee(string meo_content, string filename)
    {
      using (Package package = Package.Open(filename, System.IO.FileMode.Create))
      {
        //Define the Part to hold the xml(JSON) content.
        Uri text_uri = PackUriHelper.CreatePartUri(new Uri(@"content.meo", UriKind.Relative));
        using (Stream partStream = package.CreatePart(text_uri, "text/json").GetStream())
          using (TextWriter sw = new StreamWriter(partStream))
          {
            sw.Write(meo_content);
          }

        Uri check_uri = PackUriHelper.CreatePartUri(new Uri(@"content.checksum.txt", UriKind.Relative));
        using (Stream partStream = package.CreatePart(check_uri, "text/plain").GetStream())
          using (TextWriter sw = new StreamWriter(partStream))
          {
            sw.Write(Cover(PrepareCheckSumm(meo_content)));
          }
      }
    }

    public static void WriteMec(String mec_content, String filename)
    {
      MecDataHelper.WriteMec(mec_content, filename);
    }

    public static string ReadMec(String filename)
    {
      return MecDataHelper.ReadMecText(filename);
    }

    /// <summary>
    /// A missing content part throws to the caller; any failure reading or decrypting the checksum
    /// part is logged and reported only through CheckSumOk = false, and the content is still
    /// returned.
    /// </summary>
    public static string ReadMee(string filename, ref bool CheckSumOk)
    {
      using (Package package = Package.Open(filename, FileMode.Open))
      {
        Uri text_uri = PackUriHelper.CreatePartUri(new Uri(@"content.meo", UriKind.Relative));
        string result;
        using (Stream partStream = package.GetPart(text_uri).GetStream())
          using (TextReader sr = new StreamReader(partStream))
          {
            result = sr.ReadToEnd();
          }
        try
        {
          string new_checksum = PrepareCheckSumm(result);

          Uri check_uri = PackUriHelper.CreatePartUri(new Uri(@"content.checksum.txt", UriKind.Relative));
          string old_checksum;
          using (Stream partStream = package.GetPart(check_uri).GetStream())
            using (TextReader sr = new StreamReader(partStream))
            {
              var text = sr.ReadToEnd();
              old_checksum = UnCover(text);
            }
          CheckSumOk = (old_checksum == new_checksum);
        }
        catch (Exception ex)
        {
          log.Error("can not check content checksum", ex);
          CheckSumOk = false;
        }
        return result;
      }
    }
  }
}
