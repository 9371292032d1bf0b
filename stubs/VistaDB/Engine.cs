// Stand-in for the database engine: the entry point, and a database file. An open database is
// held in memory while its file stays open and locked; changes reach the file at a commit, or at
// Dispose when no transaction is open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using VistaDB.Diagnostic;

namespace VistaDB.DDA
{
    public static class VistaDBEngine
    {
        private static EngineConnections _connections = new EngineConnections();

        public static EngineConnections Connections
        {
            get { return _connections; }
        }
    }

    public class EngineConnections
    {
        public DDA OpenDDA()
        {
            return new DDA();
        }
    }

    public class DDA : IDisposable
    {
        /// <summary>
        /// The mode argument is ignored here: the file is always opened read-write and locked for
        /// this database alone, while the real engine opens it shared or read-only as the mode
        /// asks.
        /// </summary>
        public IVistaDBDatabase OpenDatabase(string fileName, VistaDBDatabaseOpenMode mode, string encryptionKey)
        {
            return Database.Open(fileName, encryptionKey);
        }

        /// <summary>
        /// stayExclusive, pageSize, lcid and caseSensitive are ignored in this stub, while the real
        /// engine uses them to set up the new file.
        /// </summary>
        public IVistaDBDatabase CreateDatabase(string fileName, bool stayExclusive, string encryptionKey, int pageSize, int lcid, bool caseSensitive)
        {
            var database = new Database(Database.Lock(fileName, FileMode.CreateNew), new DatabaseData { Key = encryptionKey ?? string.Empty });
            database.Save();
            return database;
        }

        /// <summary>
        /// Rewrites the closed file, reporting its progress table by table; with backup the old
        /// file is kept beside it as fileName.bak.
        /// </summary>
        public void PackDatabase(string fileName, string encryptionKey, bool backup, OperationCallbackDelegate callback)
        {
            using (Database database = Database.Open(fileName, encryptionKey))
            {
                if (backup)
                    File.WriteAllBytes(fileName + ".bak", database.ReadFile());
                List<TableData> tables = database.Data.Tables;
                for (int i = 0; i < tables.Count; i++)
                {
                    tables[i].Rows.TrimExcess();
                    callback(new PackStatus((i + 1) * 100 / tables.Count));
                }
                if (tables.Count == 0)
                    callback(new PackStatus(100));
            }
        }

        public void Dispose()
        {
        }

        private class PackStatus : IVistaDBOperationCallbackStatus
        {
            private int _progress;

            public PackStatus(int progress)
            {
                _progress = progress;
            }

            public int Progress
            {
                get { return _progress; }
            }
        }
    }

    [Serializable]
    internal class DatabaseData
    {
        public string Key;
        public List<TableData> Tables = new List<TableData>();
    }

    internal class Database : IVistaDBDatabase
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("DDA-STANDIN-1\n");

        private FileStream _file;
        private bool _inTransaction;

        internal Database(FileStream file, DatabaseData data)
        {
            _file = file;
            Data = data;
        }

        internal DatabaseData Data { get; private set; }

        /// <summary>
        /// Opens and locks the file: 117 when another process or database holds it, 116 for a
        /// wrong key, and an error whose inner error is 455 when it is no database.
        /// </summary>
        internal static Database Open(string fileName, string encryptionKey)
        {
            FileStream file = Lock(fileName, FileMode.Open);
            DatabaseData data;
            try
            {
                var header = new byte[Magic.Length];
                int read = file.Read(header, 0, header.Length);
                if (read != Magic.Length || Encoding.ASCII.GetString(header) != Encoding.ASCII.GetString(Magic))
                    throw new InvalidDataException("The file has no database header.");
                data = (DatabaseData)new BinaryFormatter().Deserialize(file);
            }
            catch (Exception e)
            {
                file.Dispose();
                throw new VistaDBException(100, "Cannot read database " + fileName + ".", new VistaDBException(455, "Database file is corrupt: " + e.Message, e));
            }
            if (data.Key != (encryptionKey ?? string.Empty))
            {
                file.Dispose();
                throw new VistaDBException(116, "Database " + fileName + " is encrypted with another password.");
            }
            return new Database(file, data);
        }

        /// <summary>
        /// Opens the file for this database alone: FileShare.None keeps out this process, and
        /// FileStream.Lock the others. A sharing or lock violation is error 117; any other failure
        /// goes on as it is.
        /// </summary>
        internal static FileStream Lock(string fileName, FileMode mode)
        {
            try
            {
                var file = new FileStream(fileName, mode, FileAccess.ReadWrite, FileShare.None);
                try
                {
                    file.Lock(0, long.MaxValue);
                }
                catch
                {
                    file.Dispose();
                    throw;
                }
                return file;
            }
            catch (IOException e) when (e.HResult == unchecked((int)0x80070020) || e.HResult == unchecked((int)0x80070021))
            {
                throw new VistaDBException(117, "Database " + fileName + " can't be opened exclusively: " + e.Message, e);
            }
        }

        internal byte[] ReadFile()
        {
            var bytes = new byte[_file.Length];
            _file.Position = 0;
            _file.Read(bytes, 0, bytes.Length);
            return bytes;
        }

        internal void Save()
        {
            _file.SetLength(0);
            _file.Write(Magic, 0, Magic.Length);
            new BinaryFormatter().Serialize(_file, Data);
            _file.Flush(true);
        }

        internal TableData GetTable(string tableName)
        {
            TableData table = new InfoCollection<TableData>(Data.Tables)[tableName];
            if (table == null)
                throw new VistaDBException(307, "Table " + tableName + " does not exist.");
            return table;
        }

        /// <summary>
        /// Only a flag is set here and nothing can be rolled back. Every change since the last save
        /// stays in memory until a commit, or a Dispose with no transaction open, including changes
        /// made before this call. The real engine writes changes made outside a transaction at
        /// once.
        /// </summary>
        public void BeginTransaction()
        {
            _inTransaction = true;
        }

        public void CommitTransaction()
        {
            _inTransaction = false;
            Save();
        }

        public List<string> GetTableNames()
        {
            return Data.Tables.ConvertAll(delegate(TableData t) { return t.Name; });
        }

        public IVistaDBTableSchema TableSchema(string tableName)
        {
            return GetTable(tableName).CopyDesign();
        }

        public IVistaDBTableSchema NewTable(string tableName)
        {
            return new TableData(tableName);
        }

        public IVistaDBTable CreateTable(IVistaDBTableSchema schema, bool exclusive, bool readOnly)
        {
            TableData table = ((TableData)schema).CopyDesign();
            new InfoCollection<TableData>(Data.Tables).Add(table);
            return new Table(this, table);
        }

        /// <summary>
        /// Replaces the table's design, keeping each row's values by column name: added columns
        /// get null, retyped values are converted, and every row must pass the new design.
        /// </summary>
        public void AlterTable(string tableName, IVistaDBTableSchema schema)
        {
            TableData old = GetTable(tableName);
            TableData table = ((TableData)schema).CopyDesign();
            List<int> oldIndexes = table.ColumnList.ConvertAll(delegate(ColumnInfo c) { return old.ColumnList.IndexOf(old.Columns[c.Name]); });
            foreach (object[] oldRow in old.Rows)
            {
                var row = new object[table.ColumnList.Count];
                for (int i = 0; i < row.Length; i++)
                {
                    if (oldIndexes[i] >= 0)
                        row[i] = TableData.ToColumnType(table.ColumnList[i].Type, oldRow[oldIndexes[i]]);
                }
                table.Rows.Add(row);
            }
            table.CheckAllRows();
            Data.Tables[Data.Tables.IndexOf(old)] = table;
        }

        /// <summary>
        /// exclusive and readOnly are ignored here, so a table opened read-only still accepts
        /// changes, unlike in the real engine.
        /// </summary>
        public IVistaDBTable OpenTable(string tableName, bool exclusive, bool readOnly)
        {
            return new Table(this, GetTable(tableName));
        }

        public void Dispose()
        {
            if (_file == null)
                return;
            if (!_inTransaction)
                Save();
            _file.Dispose();
            _file = null;
        }
    }
}
