// Stands in for the КриптоВеб server: signs a user in by certificate, keeps the extra tables (in
// the XML file the service address names), answers queries, inserts and updates rows and runs
// long processes a portion per request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using CPW.API.Domain.Base;
using CPW.Extra;
using CPW.Kernel.CustomFilter;

namespace CPW.WEB
{
    internal class Server
    {
        /// <summary>
        /// The table of users who have signed in, by certificate thumbprint.
        /// </summary>
        private const string UsersTable = "CPW_User";

        internal readonly string StorePath;

        private bool caching;
        private Store cache;
        private User user;
        private readonly List<byte[]> challenges = new List<byte[]>();
        private readonly Dictionary<string, Process> processes = new Dictionary<string, Process>();

        public Server(string storePath)
        {
            StorePath = storePath;
        }

        /// <summary>
        /// The tables as the file holds them; while caching is on they are read once and kept.
        /// </summary>
        private Store Load()
        {
            if (cache != null)
                return cache;
            Store store = Store.Read(StorePath);
            if (caching)
                cache = store;
            return store;
        }

        private User Session()
        {
            if (user == null)
                throw new InsufficientRightsException("Запрос без входа по сертификату отклонён");
            return user;
        }

        public byte[] GetChallenge()
        {
            Load();
            byte[] challenge = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(challenge);
            challenges.Add(challenge);
            return challenge;
        }

        /// <summary>
        /// Accepts a certificate within its validity whose key signed a challenge this server gave.
        /// The user is found (or registered) by the certificate's thumbprint; his name is the
        /// subject's CN, the client's name its O (the CN when there is no O).
        /// </summary>
        public User Authenticate(byte[] rawCertificate, byte[] challenge, byte[] signature)
        {
            int i = challenges.FindIndex(c => c.SequenceEqual(challenge));
            if (i < 0)
                throw new SecurityException("Строка для подписи не выдавалась сервером");
            challenges.RemoveAt(i);

            X509Certificate2 cert = new X509Certificate2(rawCertificate);
            DateTime now = DateTime.Now;
            if (now < cert.NotBefore || now > cert.NotAfter)
                throw new SecurityException(string.Format("Сертификат действителен с {0} по {1}", cert.NotBefore, cert.NotAfter));
            RSA key = cert.GetRSAPublicKey();
            if (key == null || !key.VerifyData(challenge, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                throw new SecurityException("Подпись не подтверждается сертификатом");

            string name = SubjectPart(cert, "CN") ?? cert.Subject;
            string client = SubjectPart(cert, "O") ?? name;

            Store store = Load();
            StoreTable users = store.Table(UsersTable);
            FieldSet fields = new FieldSet();
            fields.Add("Thumbprint", cert.Thumbprint);
            fields.Add("Name", name);
            fields.Add("Client", client);
            List<long> found = users.Find(new Condition[] { Condition.CreateEqual("Thumbprint", cert.Thumbprint) });
            string id_User;
            if (found.Count == 0)
            {
                id_User = users.Insert(fields);
            }
            else
            {
                id_User = found[0].ToString(CultureInfo.InvariantCulture);
                users.Update(id_User, fields);
            }
            store.Write(StorePath);

            user = new User { id_User = id_User, Name = name, Client = new Client { Name = client } };
            return WhereAmI();
        }

        private static string SubjectPart(X509Certificate2 cert, string key)
        {
            string prefix = key + "=";
            foreach (string line in cert.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines).Split('\r', '\n'))
            {
                string part = line.Trim();
                if (part.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    string value = part.Substring(prefix.Length);
                    if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                        value = value.Substring(1, value.Length - 2).Replace("\"\"", "\"");
                    return value;
                }
            }
            return null;
        }

        public User WhereAmI()
        {
            User u = Session();
            return new User { id_User = u.id_User, Name = u.Name, Client = new Client { Name = u.Client.Name } };
        }

        public bool SetCaching(bool on)
        {
            caching = on;
            if (!on)
                cache = null;
            return on;
        }

        public TableIdentity OpenTable(string name)
        {
            Session();
            Store store = Load();
            if (!store.Tables.ContainsKey(name))
            {
                store.Table(name);
                store.Write(StorePath);
            }
            return new TableIdentity { Name = name };
        }

        public RowSet GetRows(string tableName, Condition[] conditions)
        {
            Session();
            RowSet rows = new RowSet();
            StoreTable t;
            if (Load().Tables.TryGetValue(tableName, out t))
            {
                foreach (long id in t.Find(conditions))
                    rows.Add(t.ToRow(id));
            }
            return rows;
        }

        public string Insert(Row row)
        {
            Session();
            Store store = Load();
            string id = store.Table(row.Table.Name).Insert(row.Fields);
            store.Write(StorePath);
            return id;
        }

        public bool Update(Row row)
        {
            Session();
            Store store = Load();
            bool updated = store.Table(row.Table.Name).Update(row.id_Row, row.Fields);
            if (updated)
                store.Write(StorePath);
            return updated;
        }

        public ProcessInfo StartProcess(Process process)
        {
            Session();
            Store store = Load();
            List<LogItem> log = new List<LogItem>();
            process.Begin(store, log);
            store.Write(StorePath);
            string id = Guid.NewGuid().ToString("N");
            processes.Add(id, process);
            return Info(id, process, log);
        }

        public ProcessInfo PerformPortion(string id_Process)
        {
            Session();
            Process process;
            if (!processes.TryGetValue(id_Process, out process))
                throw new ArgumentException("Нет процесса " + id_Process);
            List<LogItem> log = new List<LogItem>();
            if (!process.Finished)
            {
                Store store = Load();
                process.Step(store, log);
                store.Write(StorePath);
            }
            return Info(id_Process, process, log);
        }

        public bool DisposeProcess(string id_Process)
        {
            return processes.Remove(id_Process);
        }

        private static ProcessInfo Info(string id, Process process, List<LogItem> log)
        {
            return new ProcessInfo
            {
                id_Process = id,
                IsFinished = process.Finished,
                CurrentMilestounNumber = process.Current,
                FinalMilestounNumber = process.Final,
                Log = log
            };
        }
    }

    /// <summary>
    /// The server's tables, kept in one XML file:
    /// &lt;store&gt;&lt;table name next_id&gt;&lt;row id&gt;&lt;field name [null="1"]&gt;text&lt;/field&gt;...&lt;/row&gt;
    /// &lt;index column&gt;&lt;key value ids="1 2"/&gt;&lt;/index&gt;&lt;/table&gt;&lt;/store&gt;.
    /// </summary>
    internal class Store
    {
        public readonly Dictionary<string, StoreTable> Tables = new Dictionary<string, StoreTable>();

        public StoreTable Table(string name)
        {
            StoreTable t;
            if (!Tables.TryGetValue(name, out t))
            {
                t = new StoreTable(name);
                Tables.Add(name, t);
            }
            return t;
        }

        /// <summary>
        /// Reads the file; a missing file is created empty.
        /// </summary>
        public static Store Read(string path)
        {
            Store store = new Store();
            if (!File.Exists(path))
            {
                store.Write(path);
                return store;
            }
            XElement root = XDocument.Load(path).Root;
            foreach (XElement xt in root.Elements("table"))
            {
                StoreTable t = store.Table((string)xt.Attribute("name"));
                t.NextId = (long)xt.Attribute("next_id");
                foreach (XElement xr in xt.Elements("row"))
                {
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    foreach (XElement xf in xr.Elements("field"))
                        values[(string)xf.Attribute("name")] = (xf.Attribute("null") != null) ? null : xf.Value;
                    t.Rows.Add((long)xr.Attribute("id"), values);
                }
                foreach (XElement xi in xt.Elements("index"))
                {
                    Dictionary<string, SortedSet<long>> index = new Dictionary<string, SortedSet<long>>();
                    foreach (XElement xk in xi.Elements("key"))
                    {
                        index.Add((string)xk.Attribute("value"), new SortedSet<long>(
                            ((string)xk.Attribute("ids")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(s => long.Parse(s, CultureInfo.InvariantCulture))));
                    }
                    t.Indexes.Add((string)xi.Attribute("column"), index);
                }
            }
            return store;
        }

        public void Write(string path)
        {
            XElement root = new XElement("store");
            foreach (StoreTable t in Tables.Values)
            {
                XElement xt = new XElement("table", new XAttribute("name", t.Name), new XAttribute("next_id", t.NextId));
                foreach (KeyValuePair<long, Dictionary<string, string>> r in t.Rows)
                {
                    xt.Add(new XElement("row", new XAttribute("id", r.Key),
                        r.Value.Select(f => (f.Value == null)
                            ? new XElement("field", new XAttribute("name", f.Key), new XAttribute("null", "1"))
                            : new XElement("field", new XAttribute("name", f.Key), f.Value))));
                }
                foreach (KeyValuePair<string, Dictionary<string, SortedSet<long>>> i in t.Indexes)
                {
                    xt.Add(new XElement("index", new XAttribute("column", i.Key),
                        i.Value.Select(k => new XElement("key", new XAttribute("value", k.Key),
                            new XAttribute("ids", string.Join(" ", k.Value))))));
                }
                root.Add(xt);
            }
            new XDocument(root).Save(path);
        }
    }

    internal class StoreTable
    {
        public readonly string Name;
        public long NextId = 1;
        public readonly SortedDictionary<long, Dictionary<string, string>> Rows = new SortedDictionary<long, Dictionary<string, string>>();
        /// <summary>
        /// Search indexes by column: value → ids of the rows holding it (null values are not indexed).
        /// </summary>
        public readonly Dictionary<string, Dictionary<string, SortedSet<long>>> Indexes = new Dictionary<string, Dictionary<string, SortedSet<long>>>();

        public StoreTable(string name)
        {
            Name = name;
        }

        public string Insert(FieldSet fields)
        {
            long id = NextId++;
            Rows.Add(id, new Dictionary<string, string>());
            Put(id, fields);
            return id.ToString(CultureInfo.InvariantCulture);
        }

        public bool Update(string id_Row, FieldSet fields)
        {
            long id;
            if (!long.TryParse(id_Row, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) || !Rows.ContainsKey(id))
                return false;
            Put(id, fields);
            return true;
        }

        /// <summary>
        /// Sets the given fields of a row (the others keep their values) and keeps the indexes.
        /// </summary>
        private void Put(long id, FieldSet fields)
        {
            Dictionary<string, string> values = Rows[id];
            foreach (KeyValuePair<string, object> f in fields)
            {
                Dictionary<string, SortedSet<long>> index;
                if (Indexes.TryGetValue(f.Key, out index))
                {
                    string old;
                    SortedSet<long> ids;
                    if (values.TryGetValue(f.Key, out old) && old != null && index.TryGetValue(old, out ids))
                    {
                        ids.Remove(id);
                        if (ids.Count == 0)
                            index.Remove(old);
                    }
                }
                values[f.Key] = ToText(f.Value);
                if (index != null)
                    AddToIndex(index, values, f.Key, id);
            }
        }

        public static void AddToIndex(Dictionary<string, SortedSet<long>> index, Dictionary<string, string> values, string column, long id)
        {
            string value;
            if (!values.TryGetValue(column, out value) || value == null)
                return;
            SortedSet<long> ids;
            if (!index.TryGetValue(value, out ids))
            {
                ids = new SortedSet<long>();
                index.Add(value, ids);
            }
            ids.Add(id);
        }

        /// <summary>
        /// The stored text of a value: bool as 1/0, dates sortable, numbers invariant.
        /// </summary>
        private static string ToText(object value)
        {
            if (value == null || value is DBNull)
                return null;
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is DateTime)
                return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
            IFormattable formattable = value as IFormattable;
            if (formattable != null)
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        /// <summary>
        /// Ids of the rows meeting every condition. Indexed columns narrow the rows to look at.
        /// </summary>
        public List<long> Find(Condition[] conditions)
        {
            foreach (Condition c in conditions)
                foreach (Comparision cmp in c.Comparisions)
                    if (cmp.Operator != "Equal")
                        throw new NotSupportedException("Сравнение " + cmp.Operator + " не поддерживается");

            IEnumerable<long> candidates = Rows.Keys;
            foreach (Condition c in conditions)
            {
                Dictionary<string, SortedSet<long>> index;
                List<string> values = c.Comparisions.SelectMany(cmp => cmp.Values).ToList();
                if (Indexes.TryGetValue(c.FieldName, out index) && values.All(v => v != null))
                {
                    HashSet<long> ids = new HashSet<long>();
                    foreach (string v in values)
                    {
                        SortedSet<long> found;
                        if (index.TryGetValue(v, out found))
                            ids.UnionWith(found);
                    }
                    candidates = candidates.Where(ids.Contains).ToList();
                }
            }
            return candidates.Where(id => conditions.All(c => Matches(c, Rows[id]))).ToList();
        }

        private static bool Matches(Condition c, Dictionary<string, string> values)
        {
            string value;
            values.TryGetValue(c.FieldName, out value);
            return c.Comparisions.Any(cmp => cmp.Values.Contains(value));
        }

        public Row ToRow(long id)
        {
            Row row = new Row();
            row.id_Row = id.ToString(CultureInfo.InvariantCulture);
            row.Table = new TableIdentity { Name = Name };
            row.Fields = new FieldSet();
            foreach (KeyValuePair<string, string> f in Rows[id])
                row.Fields.Add(f.Key, (f.Value == null) ? (object)DBNull.Value : f.Value);
            return row;
        }
    }
}
