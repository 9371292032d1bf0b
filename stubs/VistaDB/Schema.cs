// Stand-in for the database engine: the stored design of a table. A TableData handed out as a
// schema is a detached copy; nothing changes in the database until CreateTable or AlterTable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using VistaDB.Diagnostic;

namespace VistaDB.DDA
{
    [Serializable]
    public abstract class NamedInfo
    {
        public string Name { get; internal set; }
    }

    [Serializable]
    public class ColumnInfo : NamedInfo, IVistaDBColumnAttributes
    {
        public VistaDBType Type { get; internal set; }
        public int MaxLength { get; internal set; }
        public bool AllowNull { get; internal set; }
        public bool ReadOnly { get; internal set; }
        public bool Encrypted { get; internal set; }
        public bool Packed { get; internal set; }
        public string Caption { get; internal set; }
        public string Description { get; internal set; }
        public string DefaultExpression { get; internal set; }
    }

    [Serializable]
    public class IdentityInfo : NamedInfo
    {
        public string SeedExpression { get; internal set; }
        public string StepExpression { get; internal set; }
    }

    [Serializable]
    public class IndexInfo : NamedInfo, IVistaDBIndexInformation
    {
        public string Expression { get; internal set; }
        public bool Primary { get; internal set; }
        public bool Unique { get; internal set; }
        public bool FKConstraint { get; internal set; }

        internal string[] Columns
        {
            get { return Expression.Split(';'); }
        }
    }

    [Serializable]
    public class ForeignKeyInfo : NamedInfo
    {
        public string Columns { get; internal set; }
        public string PrimaryTable { get; internal set; }
        public string Description { get; internal set; }
    }

    /// <summary>
    /// A list of named items, looked up by name without regard to case; a name that is absent
    /// gives null.
    /// </summary>
    public class InfoCollection<T> : IEnumerable<T> where T : NamedInfo
    {
        private List<T> _items;

        internal InfoCollection(List<T> items)
        {
            _items = items;
        }

        public T this[string name]
        {
            get { return _items.Find(delegate(T item) { return Same(item.Name, name); }); }
        }

        public IEnumerable<T> Values
        {
            get { return _items; }
        }

        internal void Add(T item)
        {
            if (this[item.Name] != null)
                throw new VistaDBException(302, "The name " + item.Name + " is already in use.");
            _items.Add(item);
        }

        internal T Remove(string name)
        {
            T item = this[name];
            if (item == null)
                throw new VistaDBException(303, name + " does not exist.");
            _items.Remove(item);
            return item;
        }

        internal static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    [Serializable]
    internal class TableData : NamedInfo, IVistaDBTableSchema
    {
        internal List<ColumnInfo> ColumnList = new List<ColumnInfo>();
        internal List<IdentityInfo> IdentityList = new List<IdentityInfo>();
        internal List<IndexInfo> IndexList = new List<IndexInfo>();
        internal List<ForeignKeyInfo> ForeignKeyList = new List<ForeignKeyInfo>();
        internal List<object[]> Rows = new List<object[]>();

        internal TableData(string name)
        {
            Name = name;
        }

        public IVistaDBColumnAttributes this[string columnName]
        {
            get { return Columns[columnName]; }
        }

        internal InfoCollection<ColumnInfo> Columns
        {
            get { return new InfoCollection<ColumnInfo>(ColumnList); }
        }

        public InfoCollection<IdentityInfo> Identities
        {
            get { return new InfoCollection<IdentityInfo>(IdentityList); }
        }

        internal InfoCollection<IndexInfo> Indexes
        {
            get { return new InfoCollection<IndexInfo>(IndexList); }
        }

        public InfoCollection<ForeignKeyInfo> ForeignKeys
        {
            get { return new InfoCollection<ForeignKeyInfo>(ForeignKeyList); }
        }

        public IVistaDBColumnAttributes AddColumn(string columnName, VistaDBType type, int maxLength)
        {
            var column = new ColumnInfo { Name = columnName, Type = type, MaxLength = maxLength, AllowNull = true };
            Columns.Add(column);
            return column;
        }

        public IVistaDBColumnAttributes DefineColumnAttributes(string columnName, bool allowNull, bool readOnly, bool encrypted, bool packed, string caption, string description)
        {
            ColumnInfo column = GetColumn(columnName);
            column.AllowNull = allowNull;
            column.ReadOnly = readOnly;
            column.Encrypted = encrypted;
            column.Packed = packed;
            column.Caption = caption;
            column.Description = description;
            return column;
        }

        public void DefineIdentity(string columnName, string seedExpression, string stepExpression)
        {
            GetColumn(columnName);
            IdentityList.RemoveAll(delegate(IdentityInfo i) { return InfoCollection<IdentityInfo>.Same(i.Name, columnName); });
            IdentityList.Add(new IdentityInfo { Name = columnName, SeedExpression = seedExpression, StepExpression = stepExpression });
        }

        /// <summary>
        /// useInUpdate and description are dropped in this stub, while the real engine keeps them
        /// with the column's default.
        /// </summary>
        public void DefineDefaultValue(string columnName, string expression, bool useInUpdate, string description)
        {
            GetColumn(columnName).DefaultExpression = expression;
        }

        public void AlterColumnOrder(string columnName, int order)
        {
            ColumnInfo column = GetColumn(columnName);
            ColumnList.Remove(column);
            ColumnList.Insert(order, column);
        }

        /// <summary>
        /// codePage is ignored here, while the real engine uses it for the column's character data.
        /// </summary>
        public IVistaDBColumnAttributes AlterColumnType(string columnName, VistaDBType type, int maxLength, int codePage)
        {
            ColumnInfo column = GetColumn(columnName);
            column.Type = type;
            column.MaxLength = maxLength;
            return column;
        }

        public IVistaDBIndexInformation DefineIndex(string indexName, string expression, bool primary, bool unique)
        {
            var index = new IndexInfo { Name = indexName, Expression = expression, Primary = primary, Unique = unique };
            foreach (string column in index.Columns)
                GetColumn(column);
            Indexes.Add(index);
            return index;
        }

        public void DropColumn(string columnName)
        {
            ColumnList.Remove(GetColumn(columnName));
            IdentityList.RemoveAll(delegate(IdentityInfo i) { return InfoCollection<IdentityInfo>.Same(i.Name, columnName); });
        }

        public void Dispose()
        {
        }

        internal ColumnInfo GetColumn(string columnName)
        {
            ColumnInfo column = Columns[columnName];
            if (column == null)
                throw new VistaDBException(304, "Column " + columnName + " does not exist in " + Name + ".");
            return column;
        }

        /// <summary>
        /// A deep copy of the design alone, without rows.
        /// </summary>
        internal TableData CopyDesign()
        {
            List<object[]> rows = Rows;
            Rows = new List<object[]>();
            try
            {
                return Copy(this);
            }
            finally
            {
                Rows = rows;
            }
        }

        internal static T Copy<T>(T value)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Stores a value as the column type's CLR type; null stays null.
        /// </summary>
        internal static object ToColumnType(VistaDBType type, object value)
        {
            if (value == null || value is DBNull)
                return null;
            switch (type)
            {
                case VistaDBType.UniqueIdentifier:
                    return value is Guid ? value : new Guid(value.ToString());
                case VistaDBType.Image:
                    return (byte[])value;
                case VistaDBType.Int:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case VistaDBType.Bit:
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case VistaDBType.DateTime:
                    return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                // Any other type ends up a string in this stub, while the real engine keeps each
                // type's values as that type's own CLR type, numbers included.
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Refuses a null in a NOT NULL column, and a key that another row of a primary or unique
        /// index already holds. The row at skipRow is the one being replaced.
        /// </summary>
        internal void Check(object[] values, int skipRow)
        {
            for (int i = 0; i < ColumnList.Count; i++)
            {
                if (values[i] == null && !ColumnList[i].AllowNull)
                    throw new VistaDBException(305, "Column " + ColumnList[i].Name + " of " + Name + " does not allow nulls.");
            }
            foreach (IndexInfo index in IndexList)
            {
                if (!index.Primary && !index.Unique)
                    continue;
                for (int r = 0; r < Rows.Count; r++)
                {
                    if (r != skipRow && SameKey(index.Columns, values, Rows[r]))
                        throw new VistaDBException(306, "Duplicate key in index " + index.Name + " of " + Name + ".");
                }
            }
        }

        internal void CheckAllRows()
        {
            for (int r = 0; r < Rows.Count; r++)
                Check(Rows[r], r);
        }

        internal bool SameKey(string[] columns, object[] a, object[] b)
        {
            foreach (string column in columns)
            {
                int i = ColumnList.IndexOf(GetColumn(column));
                if (!Equals(a[i], b[i]))
                    return false;
            }
            return true;
        }
    }
}
