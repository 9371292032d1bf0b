using System;
using System.Collections.Generic;
using VistaDB.DDA;

namespace aspnet_genvistadb
{
    /// <summary>
    /// A table of the built-in schema, with its columns, indexes and relationships.
    /// </summary>
    public interface ISchemaTable
    {
        string Name { get; }
        List<ISchemaColumn> Columns { get; }
        List<ISchemaIndex> Indexes { get; }
        List<ISchemaRelationship> Relationships { get; }

        IVistaDBTableSchema GenerateNewTable(IVistaDBDatabase database);
        IVistaDBTable CreateRelationships(IVistaDBDatabase database);
        bool HasValidSchema(IVistaDBDatabase database);
        void AlterTable(IVistaDBDatabase database, bool includeConstraints);
    }
}
