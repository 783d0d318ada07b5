/*
 * Parses a Stream in the context of a CollectorSession and completes asynchronously with a string.
 */
using System.IO;
using System.Threading.Tasks;
using Annotations;

namespace App.Metrics
{
    public interface IStreamParser
    {
        Task<string> ParseStreamAsync(Stream stream, CollectorSession session);
    }
}
