// Stand-in for the database engine: the interfaces that the wizard calls, with only the members it uses.
using System;
using System.Collections.Generic;

namespace VistaDB.DDA
{
    public interface IVistaDBDatabase : IDisposable
    {
        void BeginTransaction();
        void CommitTransaction();
        List<string> GetTableNames();
        IVistaDBTableSchema TableSchema(string tableName);
        IVistaDBTableSchema NewTable(string tableName);
        IVistaDBTable CreateTable(IVistaDBTableSchema schema, bool exclusive, bool readOnly);
        void AlterTable(string tableName, IVistaDBTableSchema schema);
        IVistaDBTable OpenTable(string tableName, bool exclusive, bool readOnly);
    }

    public interface IVistaDBTableSchema : IDisposable
    {
        IVistaDBColumnAttributes this[string columnName] { get; }
        InfoCollection<IdentityInfo> Identities { get; }
        InfoCollection<ForeignKeyInfo> ForeignKeys { get; }
        IVistaDBColumnAttributes AddColumn(string columnName, VistaDBType type, int maxLength);
        IVistaDBColumnAttributes DefineColumnAttributes(string columnName, bool allowNull, bool readOnly, bool encrypted, bool packed, string caption, string description);
        void DefineIdentity(string columnName, string seedExpression, string stepExpression);
        void DefineDefaultValue(string columnName, string expression, bool useInUpdate, string description);
        void AlterColumnOrder(string columnName, int order);
        IVistaDBColumnAttributes AlterColumnType(string columnName, VistaDBType type, int maxLength, int codePage);
        IVistaDBIndexInformation DefineIndex(string indexName, string expression, bool primary, bool unique);
        void DropColumn(string columnName);
    }

    public interface IVistaDBColumnAttributes
    {
        bool AllowNull { get; }
        VistaDBType Type { get; }
        int MaxLength { get; }
        bool ReadOnly { get; }
        bool Encrypted { get; }
        bool Packed { get; }
        string Caption { get; }
        string Description { get; }
    }

    public interface IVistaDBIndexInformation
    {
        string Name { get; }
        bool FKConstraint { get; }
    }

    public interface IVistaDBTable : IDisposable
    {
        void First();
        void Next();
        bool EndOfTable { get; }
        IVistaDBRow CurrentRow { get; set; }
        void Post();
        void Insert();
        InfoCollection<IndexInfo> RegularIndexes { get; }
        void DropIndex(string indexName);
        void CreateForeignKey(string constraintName, string foreignKey, string primaryTable, VistaDBReferentialIntegrity updateIntegrity, VistaDBReferentialIntegrity deleteIntegrity, string description);
        void DropForeignKey(string constraintName);
        InfoCollection<IndexInfo> TemporaryIndexes { get; }
        void CreateTemporaryIndex(string indexName, string expression, bool unique);
        string ActiveIndex { get; set; }
        IVistaDBRow CurrentKey { get; }
        bool Find(IVistaDBRow key, string indexName, bool partialMatching, bool softPosition);
        bool IsClosed { get; }
        void Close();
    }

    public interface IVistaDBRow
    {
        IVistaDBColumn this[string columnName] { get; }
        IVistaDBColumn this[int index] { get; }
        int Count { get; }
        void InitTop();
    }

    public interface IVistaDBColumn
    {
        string Name { get; }
        object Value { get; set; }
        bool IsNull { get; }
    }
}
