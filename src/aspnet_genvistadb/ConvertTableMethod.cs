using System;
using VistaDB.DDA;

namespace aspnet_genvistadb
{
    /// <summary>
    /// Converts the data of an existing table; returns the number of rows it changed.
    /// </summary>
    public delegate int ConvertTableMethod(ISchemaTable table, IVistaDBDatabase database);

    /// <summary>
    /// Tells whether an existing table needs to be converted.
    /// </summary>
    public delegate bool ConvertTableTestMethod(ISchemaTable table, IVistaDBDatabase database);
}
