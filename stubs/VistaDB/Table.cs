// Stand-in for the database engine: an open table, walked in the order its rows were inserted,
// and the rows and columns that it hands out. CurrentRow is a copy; setting it and calling Post
// writes it back.
using System;
using System.Collections.Generic;
using VistaDB.Diagnostic;

namespace VistaDB.DDA
{
    internal class Table : IVistaDBTable
    {
        private Database _database;
        private string _name;
        private int _position;
        private bool _inserting;
        private object[] _pending;
        private List<IndexInfo> _temporaryIndexes = new List<IndexInfo>();

        public Table(Database database, TableData table)
        {
            _database = database;
            _name = table.Name;
        }

        private TableData Data
        {
            get { return _database.GetTable(_name); }
        }

        public void First()
        {
            _position = 0;
            _inserting = false;
            _pending = null;
        }

        public void Next()
        {
            _position++;
            _pending = null;
        }

        public bool EndOfTable
        {
            get { return _position >= Data.Rows.Count; }
        }

        public IVistaDBRow CurrentRow
        {
            get
            {
                TableData data = Data;
                object[] values = _pending ?? (EndOfTable ? new object[data.ColumnList.Count] : data.Rows[_position]);
                return new Row(data.ColumnList, (object[])values.Clone());
            }
            set { _pending = (object[])((Row)value).Values.Clone(); }
        }

        /// <summary>
        /// Only nulls and primary or unique keys are checked on post in this stub. Foreign keys are
        /// tested only when CreateForeignKey runs, while the real engine enforces them on every
        /// insert and update.
        /// </summary>
        public void Post()
        {
            if (_pending == null)
                return;
            TableData data = Data;
            data.Check(_pending, _inserting ? -1 : _position);
            if (_inserting)
            {
                data.Rows.Add(_pending);
                _position = data.Rows.Count - 1;
                _inserting = false;
            }
            else
            {
                data.Rows[_position] = _pending;
            }
            _pending = null;
        }

        /// <summary>
        /// The new row starts with every column null: no identity value and no column default is
        /// filled in, as the real engine would do.
        /// </summary>
        public void Insert()
        {
            _inserting = true;
            _pending = new object[Data.ColumnList.Count];
        }

        public InfoCollection<IndexInfo> RegularIndexes
        {
            get { return Data.Indexes; }
        }

        public void DropIndex(string indexName)
        {
            Data.Indexes.Remove(indexName);
        }

        /// <summary>
        /// Makes the columns refer to the primary table's primary key, backed by a regular index
        /// of the same name; a non-null key that the primary table lacks is refused.
        /// </summary>
        public void CreateForeignKey(string constraintName, string foreignKey, string primaryTable, VistaDBReferentialIntegrity updateIntegrity, VistaDBReferentialIntegrity deleteIntegrity, string description)
        {
            TableData data = Data;
            TableData primary = _database.GetTable(primaryTable);
            IndexInfo primaryKey = primary.IndexList.Find(delegate(IndexInfo i) { return i.Primary; });
            string[] columns = foreignKey.Split(';');
            if (primaryKey == null || primaryKey.Columns.Length != columns.Length)
                throw new VistaDBException(308, "Foreign key " + constraintName + " does not match the primary key of " + primaryTable + ".");
            foreach (object[] row in data.Rows)
            {
                var key = new object[primary.ColumnList.Count];
                bool hasNull = false;
                for (int i = 0; i < columns.Length; i++)
                {
                    object value = row[data.ColumnList.IndexOf(data.GetColumn(columns[i]))];
                    key[primary.ColumnList.IndexOf(primary.GetColumn(primaryKey.Columns[i]))] = value;
                    hasNull |= value == null;
                }
                if (!hasNull && primary.Rows.FindIndex(delegate(object[] p) { return primary.SameKey(primaryKey.Columns, key, p); }) < 0)
                    throw new VistaDBException(309, "Foreign key " + constraintName + " refers to a row that " + primaryTable + " lacks.");
            }
            data.Indexes.Add(new IndexInfo { Name = constraintName, Expression = foreignKey, FKConstraint = true });
            data.ForeignKeys.Add(new ForeignKeyInfo { Name = constraintName, Columns = foreignKey, PrimaryTable = primary.Name, Description = description });
        }

        public void DropForeignKey(string constraintName)
        {
            Data.ForeignKeys.Remove(constraintName);
            Data.Indexes.Remove(constraintName);
        }

        public InfoCollection<IndexInfo> TemporaryIndexes
        {
            get { return new InfoCollection<IndexInfo>(_temporaryIndexes); }
        }

        public void CreateTemporaryIndex(string indexName, string expression, bool unique)
        {
            TemporaryIndexes.Add(new IndexInfo { Name = indexName, Expression = expression, Unique = unique });
        }

        /// <summary>
        /// Setting it only picks the columns that CurrentKey returns. First and Next still follow
        /// insertion order, whereas the real engine walks the rows in the active index's order.
        /// </summary>
        public string ActiveIndex { get; set; }

        /// <summary>
        /// The active index's columns, holding the current row's values.
        /// </summary>
        public IVistaDBRow CurrentKey
        {
            get
            {
                var row = (Row)CurrentRow;
                List<ColumnInfo> columns = new List<ColumnInfo>();
                foreach (string column in GetIndex(ActiveIndex).Columns)
                    columns.Add(Data.GetColumn(column));
                return new Row(columns, columns.ConvertAll(delegate(ColumnInfo c) { return row[c.Name].Value; }).ToArray());
            }
        }

        /// <summary>
        /// Moves to the first row whose index columns equal the key's values.
        /// </summary>
        public bool Find(IVistaDBRow key, string indexName, bool partialMatching, bool softPosition)
        {
            // partialMatching and softPosition are ignored here, so every index column must match
            // exactly, while the real engine takes both into account.
            TableData data = Data;
            var keyRow = (Row)key;
            var values = new object[data.ColumnList.Count];
            for (int i = 0; i < values.Length; i++)
            {
                IVistaDBColumn column = keyRow[data.ColumnList[i].Name];
                values[i] = column == null ? null : column.Value;
            }
            int found = data.Rows.FindIndex(delegate(object[] r) { return data.SameKey(GetIndex(indexName).Columns, values, r); });
            _pending = null;
            _inserting = false;
            _position = found < 0 ? data.Rows.Count : found;
            return found >= 0;
        }

        private IndexInfo GetIndex(string indexName)
        {
            IndexInfo index = TemporaryIndexes[indexName] ?? Data.Indexes[indexName];
            if (index == null)
                throw new VistaDBException(303, indexName + " does not exist.");
            return index;
        }

        public bool IsClosed { get; private set; }

        public void Close()
        {
            IsClosed = true;
        }

        public void Dispose()
        {
            Close();
        }
    }

    internal class Row : IVistaDBRow
    {
        internal readonly List<ColumnInfo> Columns;
        internal readonly object[] Values;

        public Row(List<ColumnInfo> columns, object[] values)
        {
            Columns = columns;
            Values = values;
        }

        public IVistaDBColumn this[string columnName]
        {
            get
            {
                int index = Columns.FindIndex(delegate(ColumnInfo c) { return InfoCollection<ColumnInfo>.Same(c.Name, columnName); });
                return index < 0 ? null : this[index];
            }
        }

        public IVistaDBColumn this[int index]
        {
            get { return new Field(this, index); }
        }

        public int Count
        {
            get { return Values.Length; }
        }

        public void InitTop()
        {
            Array.Clear(Values, 0, Values.Length);
        }

        private class Field : IVistaDBColumn
        {
            private Row _row;
            private int _index;

            public Field(Row row, int index)
            {
                _row = row;
                _index = index;
            }

            public string Name
            {
                get { return _row.Columns[_index].Name; }
            }

            public object Value
            {
                get { return _row.Values[_index]; }
                set { _row.Values[_index] = TableData.ToColumnType(_row.Columns[_index].Type, value); }
            }

            public bool IsNull
            {
                get { return _row.Values[_index] == null; }
            }
        }
    }
}
