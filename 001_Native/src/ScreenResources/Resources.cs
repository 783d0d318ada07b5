using System;
using System.IO;
using System.Reflection;

namespace ScreenResources {
	// The screens' files embedded in the program under "ScreenResources.<path with dots>"; used where the bundle has no such file.
	public static class Resources {
		static readonly Assembly Assembly = typeof (Resources).Assembly;

		public static Stream GetStream (string name, bool throwOnMissingResource)
		{
			var resourceName = "ScreenResources." + name.TrimStart ('/').Replace ('/', '.').Replace ('\\', '.');
			var stream = Assembly.GetManifestResourceStream (resourceName);
			if (stream == null && throwOnMissingResource)
				throw new FileNotFoundException ("Resource not found: " + name, resourceName);
			return stream;
		}

		public static byte[] GetBytes (string name, bool throwOnMissingResource)
		{
			using (var stream = GetStream (name, throwOnMissingResource)) {
				if (stream == null)
					return null;
				using (var buffer = new MemoryStream ()) {
					stream.CopyTo (buffer);
					return buffer.ToArray ();
				}
			}
		}

		public static string GetString (string name, bool throwOnMissingResource)
		{
			using (var stream = GetStream (name, throwOnMissingResource)) {
				if (stream == null)
					return null;
				using (var reader = new StreamReader (stream))
					return reader.ReadToEnd ();
			}
		}
	}
}
