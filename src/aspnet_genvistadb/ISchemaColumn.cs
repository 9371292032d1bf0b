/*
 * Exposes one column's settings (name, type, length, nullability, identity seed and step as
 * strings, default expression) with calls that add the column to a table design, test or alter an
 * existing design, and replace the identity seed.
 */
using System;
using VistaDB;
using VistaDB.DDA;

namespace aspnet_genvistadb
{
    /// <summary>
    /// A column of the built-in schema.
    /// </summary>
    public interface ISchemaColumn
    {
        string Name { get; }
        VistaDBType Type { get; }
        string Description { get; }
        int MaxLength { get; }
        bool AllowNull { get; }
        bool IsIdentity { get; }
        string IdentityStep { get; }
        string IdentitySeed { get; }
        bool HasDefault { get; }
        string DefaultExpression { get; }
        bool UseDefaultInUpdate { get; }

        IVistaDBColumnAttributes CreateColumn(IVistaDBTableSchema tableSchema);
        bool HasValidSchema(IVistaDBTableSchema schema);
        void AlterColumn(IVistaDBTableSchema schema, bool includeConstraints);
        void UpdateIdentitySeed(string newSeed);
    }
}
