/*
 * Three result states; Unknown comes first, so it is the default zero value.
 */
using System.IO.Compression;

namespace DataAccess
{
    public enum ResultKind
    {
        Unknown,
        Found,
        Missing,
    }
}
