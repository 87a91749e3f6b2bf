// Stands in for the КриптоВеб client library (CPW): rows of the server's extra tables as the client
// builds and receives them, and the filter conditions the server matches them against.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CPW.Extra
{
    /// <summary>
    /// Names a table of the server.
    /// </summary>
    public class TableIdentity
    {
        public string Name { get; set; }
    }

    public interface IFieldSet
    {
        /// <summary>
        /// The value as text; null when the field is absent or holds no value.
        /// </summary>
        string StringField(string name);

        /// <summary>
        /// The value; null when the row has no such field, DBNull.Value when the field holds no value.
        /// </summary>
        object Field(string name);
    }

    public class FieldSet : IFieldSet, IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> fields = new List<KeyValuePair<string, object>>();

        public void Add(string name, object value)
        {
            fields.Add(new KeyValuePair<string, object>(name, value));
        }

        public object Field(string name)
        {
            foreach (KeyValuePair<string, object> f in fields)
            {
                if (f.Key == name)
                    return f.Value ?? DBNull.Value;
            }
            return null;
        }

        public string StringField(string name)
        {
            object value = Field(name);
            if (value == null || value is DBNull)
                return null;
            return value.ToString();
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public interface IRow
    {
        string id_Row { get; }
        IFieldSet Fields { get; }
    }

    public class Row : IRow
    {
        public string id_Row { get; set; }
        /// <summary>
        /// True for a row a batch process inserts, false for one it updates by id_Row.
        /// </summary>
        public bool isNew { get; set; }
        public TableIdentity Table { get; set; }
        public FieldSet Fields { get; set; }

        IFieldSet IRow.Fields
        {
            get { return Fields; }
        }
    }

    public interface IRowSet : IEnumerable<IRow>
    {
        int Count { get; }
    }

    public class RowSet : List<Row>, IRowSet
    {
        IEnumerator<IRow> IEnumerable<IRow>.GetEnumerator()
        {
            foreach (Row row in this)
                yield return row;
        }
    }

    /// <summary>
    /// A query on one table: rows that meet every condition.
    /// </summary>
    public class ExtraRowConditions
    {
        internal string TableName;
        internal CPW.Kernel.CustomFilter.Condition[] Conditions;
    }
}

namespace CPW.Kernel.CustomFilter
{
    /// <summary>
    /// A field meets the condition when one of the comparisions holds for it.
    /// </summary>
    public class Condition
    {
        internal readonly string FieldName;
        internal readonly Comparision[] Comparisions;

        public Condition(string fieldName, Comparision[] comparisions)
        {
            FieldName = fieldName;
            Comparisions = comparisions;
        }

        public static Condition CreateEqual(string fieldName, string value)
        {
            return new Condition(fieldName, new Comparision[] { new Comparision("Equal", new string[] { value }) });
        }
    }

    /// <summary>
    /// An operator by name with its values; the server knows "Equal" (the field equals one of the
    /// values; a null value matches a field without value).
    /// </summary>
    public class Comparision
    {
        internal readonly string Operator;
        internal readonly string[] Values;

        public Comparision(string op, string[] values)
        {
            Operator = op;
            Values = values;
        }
    }
}
