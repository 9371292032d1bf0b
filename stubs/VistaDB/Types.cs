// Stand-in for the database engine: the enums, callback and error type that the wizard names.
using System;

namespace VistaDB
{
    public enum VistaDBType
    {
        Int,
        UniqueIdentifier,
        NVarChar,
        Bit,
        DateTime,
        NText,
        Text,
        Image
    }

    /// <summary>
    /// Real VistaDB also defines other open modes, such as NonexclusiveReadWrite; this stub has
    /// only ExclusiveReadWrite.
    /// </summary>
    public enum VistaDBDatabaseOpenMode
    {
        ExclusiveReadWrite
    }

    public enum VistaDBReferentialIntegrity
    {
        Cascade
    }

    public interface IVistaDBOperationCallbackStatus
    {
        int Progress { get; }
    }

    public delegate void OperationCallbackDelegate(IVistaDBOperationCallbackStatus status);
}

namespace VistaDB.Diagnostic
{
    public class VistaDBException : Exception
    {
        private int _errorId;

        public VistaDBException(int errorId, string message, Exception innerException = null)
            : base(message, innerException)
        {
            _errorId = errorId;
        }

        public int ErrorId
        {
            get { return _errorId; }
        }
    }
}
