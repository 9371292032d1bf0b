using System;
using System.Collections.Generic;
using VistaDB.DDA;

namespace aspnet_genvistadb
{
    /// <summary>
    /// A foreign key of the built-in schema, from a table's columns to its primary table.
    /// </summary>
    public interface ISchemaRelationship
    {
        string Name { get; }
        string Description { get; }
        ISchemaTable PrimaryTable { get; }
        List<string> Columns { get; }

        void CreateRelationship(IVistaDBTable table);
    }
}
