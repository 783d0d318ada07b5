/*
 * Declares a callback taking a CachedDatabase, and a data reader that is also enumerable and
 * reports when it is exhausted.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.IO.Compression;

namespace DataAccess
{
    public delegate void RecordHandler(CachedDatabase database);

    public interface IRecordReader : IDataReader, System.Collections.IEnumerable
    {
        bool IsExhausted { get; }
    }
}
