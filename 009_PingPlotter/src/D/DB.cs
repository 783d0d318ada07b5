using System.IO;
using System.IO.Compression;

namespace D
{
	/// <summary>The files of a signed package's archive.</summary>
	public static class DB
	{
		/// <summary>The bytes of the file at the path in the archive, or null when it has none.</summary>
		public static byte[] A(ZipArchive archive, string path)
		{
			lock (archive)
			{
				ZipArchiveEntry entry = archive.GetEntry(path.Replace('\\', '/'));
				if (entry == null)
					return null;
				using (Stream stream = entry.Open())
				using (var bytes = new MemoryStream())
				{
					stream.CopyTo(bytes);
					return bytes.ToArray();
				}
			}
		}
	}
}
