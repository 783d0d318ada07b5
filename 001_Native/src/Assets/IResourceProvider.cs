/*
 * Reads named resources as raw bytes, as text or as a stream.
 */
using System.IO;

namespace Assets
{
    public interface IResourceProvider
    {
        byte[] ReadBytes(string name);

        string ReadString(string name);

        Stream OpenStream(string name);
    }
}
