using System;
using VistaDB.DDA;

namespace aspnet_genvistadb
{
    /// <summary>
    /// A primary, unique or plain index of the built-in schema.
    /// </summary>
    public interface ISchemaIndex
    {
        string Name { get; }
        string Expression { get; }
        bool IsPrimary { get; }
        bool IsUnique { get; }

        IVistaDBIndexInformation CreateIndex(IVistaDBTableSchema tableSchema);
    }
}
