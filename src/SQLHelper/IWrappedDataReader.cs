using System.Data;

namespace SQLHelper
{
    /// <summary>
    /// A data reader that also exposes its underlying reader and command.
    /// </summary>
    public interface IWrappedDataReader : IDataReader, IDataRecord
    {
        IDataReader Reader { get; }
        IDbCommand Command { get; }
    }
}
