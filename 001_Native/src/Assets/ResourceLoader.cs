using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Foundation;
using AppKit;

using Resources;

namespace Assets
{
	/// <summary>
	/// Process-wide singleton with a private constructor. Each lookup tries the app bundle first,
	/// then ScreenResources, and the throw decision is made only here.
	/// </summary>
	public class ResourceLoader : IResourceProvider
	{
		public static ResourceLoader Instance = new ResourceLoader ();
		
		private ResourceLoader () { }

		#region byte[] resource method
		/// <summary>
		/// Gets the bytes for the specified resource name.
		/// </summary>
		/// <returns>Resource in byte[].</returns>
		/// <param name="name">Resource name.</param>
		public byte[] ReadBytes (string name)
		{
			return GetBytes (name, true);
		}

		/// <summary>
		/// Gets the bytes for the specified resource.
		/// </summary>
		/// <returns>Resource in byte[].</returns>
		/// <param name="name">Resource name.</param>
		/// <param name="throwOnMissingResource">If set to <c>true</c> throw if resource missing.</param>
		public byte[] GetBytes (string name, bool throwOnMissingResource)
		{
			// ScreenResources is asked with throw=false so a miss in both places reaches
			// ThrowIfResourceMissing below instead of failing inside the fallback.
			var resource = BundleResources.Provider.ReadBytes (name) ?? ScreenResources.Resources.GetBytes (name, false);
			ThrowIfResourceMissing (throwOnMissingResource, resource, name);
			return resource;
		}
		#endregion

		#region Stream resource method
		/// <summary>
		/// Gets the stream for the specified resource.
		/// </summary>
		/// <returns>Resource in Stream.</returns>
		/// <param name="name">Resource name.</param>
		public Stream OpenStream (string name)
		{
			return GetStream (name, true);
		}

		/// <summary>
		/// Gets the stream for the specified resource.
		/// </summary>
		/// <returns>Resource in Stream.</returns>
		/// <param name="name">Resource name.</param>
		/// <param name="throwOnMissingResource">If set to <c>true</c> throw if resource missing.</param>
		public Stream GetStream (string name, bool throwOnMissingResource)
		{
			// Same order as GetBytes. The caller owns the returned stream and must dispose it.
			var resource = BundleResources.Provider.OpenStream (name) ?? ScreenResources.Resources.GetStream (name, false);
			ThrowIfResourceMissing (throwOnMissingResource, resource, name);
			return resource;
		}
		#endregion

		#region string resource method
		/// <summary>
		/// Gets the string for the specified resource name.
		/// </summary>
		/// <returns>Resource in string.</returns>
		/// <param name="name">Resource name.</param>
		public string ReadString (string name)
		{
			return GetString (name, true);
		}

		/// <summary>
		/// Gets the string for the specified resource name.
		/// </summary>
		/// <returns>Resource in string.</returns>
		/// <param name="name">Resource name.</param>
		/// <param name="throwOnMissingResource">If set to <c>true</c> throw if resource missing.</param>
		public string GetString (string name, bool throwOnMissingResource)
		{
			var resource = BundleResources.Provider.ReadString (name) ?? ScreenResources.Resources.GetString (name, false);
			ThrowIfResourceMissing (throwOnMissingResource, resource, name);
			return resource;
		}
		#endregion

		/// <summary>
		/// A null resource counts as missing. An empty array or empty string is returned as found.
		/// </summary>
		void ThrowIfResourceMissing (bool throwOnMissingResource, object resource, string resourceName)
		{
			if (throwOnMissingResource && resource == null)
				throw new Exception (StringTable.GetText10 () + resourceName);
		}
	}

	/// <summary>
	/// Looks up files in the main bundle's resource folder through a case-insensitive catalog keyed
	/// by relative path.
	/// </summary>
	public class BundleResources : IResourceProvider
	{
		public static readonly IResourceProvider Provider = new BundleResources ();

		/// <summary>
		/// Built once, on the first lookup, by scanning the whole resource folder. Files added to
		/// the bundle afterwards are not seen.
		/// </summary>
		static Lazy<Dictionary<string, NSUrl>> AssetCatalog = new Lazy<Dictionary<string, NSUrl>> (BuildInventory);

		/// <summary>
		/// Initializes a new instance of the <see cref="BundleResources"/> class.
		/// </summary>
		private BundleResources () { }

		byte[] IResourceProvider.ReadBytes (string name)
		{
			return LoadBytes (name, false);
		}

		string IResourceProvider.ReadString (string name)
		{
			return ReadTextByPath (name, false);
		}

		Stream IResourceProvider.OpenStream (string name)
		{
			return OpenStreamByPath (name, false);
		}

		/// <summary>
		/// Return a dictionary of resources found in the bundle, with their relative path as key (lowercased), and their url as value.
		/// </summary>
		static Dictionary<string, NSUrl> BuildInventory ()
		{
			var assetDictionary = new Dictionary<string, NSUrl>();
			// Paths come back relative to ResourcePath, which is why the keys compare against
			// relative names such as "images/logo.png".
			var assetsInBundle = NSFileManager.DefaultManager.GetDirectoryContentRecursive (NSBundle.MainBundle.ResourcePath, out var error);
			foreach (var assetName in assetsInBundle) {
				// Percent-escaping lets names with spaces or other reserved characters form a
				// valid relative URL, resolved against ResourceUrl.
				var nsUrl = new NSUrl ((string)NSUrlUtilities_NSString.CreateStringByAddingPercentEscapes (new NSString (assetName), NSStringEncoding.UTF8), NSBundle.MainBundle.ResourceUrl);
				// Keys are lowercased so every lookup is case-insensitive. Two files whose paths
				// differ only in case produce the same key, and Add then throws.
				assetDictionary.Add (assetName.ToLowerInvariant (), nsUrl);
			}
			return assetDictionary;
		}

		public static string LocatePath (string name, string folder)
		{
			return FindUrl (folder, name, StringTable.GetText11 (), throwIfNotFound: true).Path;
		}

		public static string LocatePathInMain (string name)
		{
			return FindUrl (StringTable.GetText11 (), name, StringTable.GetText11 ()).Path;
		}

		/// <summary>
		/// Returns the given resource name (relative to the bundle root) as a filesystem path if it was in this bundle.
		/// Returns `null` otherwise, unless <paramref name="throwIfNotFound"/> is set.
		/// </summary>
		/// <param name="name">Name relative to the bundle root, case-insensitive</param>
		/// <returns>Resource Path</returns>
		public static string FindPath (string name, bool throwIfNotFound = true)
		{
			// The whole relative name is the key here, unlike FindUrl which assembles it from
			// folder, name and extension.
			if (AssetCatalog.Value.TryGetValue (name.ToLowerInvariant (), out var path))
				return path.Path;

			if (throwIfNotFound)
				throw new FileNotFoundException (StringTable.GetText12 () + name);

			return null;
		}

		/// <summary>
		/// Returns the url of the resource built from folder, name and extension (relative to the bundle root) if it was in this bundle.
		/// Returns `null` otherwise, unless <paramref name="throwIfNotFound"/> is set.
		/// </summary>
		/// <param name="name">Name without extension, case-insensitive</param>
		/// <returns>Resource NSUrl</returns>
		public static NSUrl FindUrl (string folder, string name, string extension, bool throwIfNotFound = true)
		{
			// Example: folder "Images", name "Logo", extension ".PNG" gives the key
			// "images/logo.png". An empty folder gives "logo.png".
			var key = Path.Combine (folder, name + extension).ToLowerInvariant ();
			if (AssetCatalog.Value.TryGetValue (key, out var resourceUrl)) return resourceUrl;
			if (throwIfNotFound) throw new FileNotFoundException (StringTable.GetText13 () + key);
			return null;
		}

		/// <summary>
		/// Return a file stream corresponding to the path built off the given parameters.
		/// </summary>
		/// <param name="name">Name without extension.</param>
		/// <param name="extension">Extension.</param>
		/// <param name="folder">Folder.</param>
		public static FileStream OpenStream (string folder, string name, string extension, bool throwIfNotFound = true)
		{
			// With throwIfNotFound false, a missing resource yields null instead of a stream.
			var path = FindUrl (folder, name, extension, throwIfNotFound)?.Path;
			if (path == null) return null;
			// Opens the file directly from disk. The caller owns the FileStream.
			return File.OpenRead (path);
		}

		/// <summary>
		/// Return a file stream corresponding to the path built off the given parameters.
		/// </summary>
		/// <param name="folder">Folder containing the resource</param>
		/// <param name="name">Name and extension</param>
		public static FileStream OpenStreamByName (string folder, string name, bool throwIfNotFound = true)
		{
			string nameWithoutExtension = Path.GetFileNameWithoutExtension (name);
			string extension = Path.GetExtension (name);
			return OpenStream (folder, nameWithoutExtension, extension, throwIfNotFound);
		}

		/// <summary>
		/// Return a file stream corresponding to the path built off the given parameters.
		/// </summary>
		/// <param name="path">Combined name with folder, name, and extension.</param>
		public static FileStream OpenStreamByPath (string path, bool throwIfNotFound = true)
		{
			// The leading slash is trimmed because catalog keys are relative. Example:
			// "/img/a.png" becomes folder "img", name "a", extension ".png", which looks up
			// "img/a.png". A bare "a.png" gives an empty folder.
			string folder = Path.GetDirectoryName (path).TrimStart ('/');
			string nameWithoutExtension = Path.GetFileNameWithoutExtension (path);
			string extension = Path.GetExtension (path);
			return OpenStream (folder, nameWithoutExtension, extension, throwIfNotFound);
		}

		/// <summary>
		/// Gets the image for the file at the specified path.
		/// </summary>
		/// <returns>NSImage</returns>
		/// <param name="path">Path.</param>
		/// <param name="throwIfNotFound">If set to <c>true</c> throw if not found.</param>
		public static NSImage LoadImage (string path, bool throwIfNotFound = true)
		{
			var folder = Path.GetDirectoryName (path).TrimStart ('/');
			var name = Path.GetFileNameWithoutExtension (path);
			var extension = Path.GetExtension (path);
			var nsUrl = FindUrl (folder, name, extension, throwIfNotFound);

			if (nsUrl == null)
				return null;

			// Reads the whole file into memory before decoding.
			return new NSImage (NSData.FromUrl (nsUrl));
		}

		/// <summary>
		/// Gets the bytes for the file at the specified path.
		/// </summary>
		/// <returns>The file bytes for the specified path.</returns>
		/// <param name="path">Path.</param>
		/// <param name="throwIfNotFound">If set to <c>true</c> throw if not found.</param>
		public static byte[] LoadBytes (string path, bool throwIfNotFound = true)
		{
			var folder = Path.GetDirectoryName (path).TrimStart ('/');
			var name = Path.GetFileNameWithoutExtension (path);
			var extension = Path.GetExtension (path);
			var nsUrl = FindUrl (folder, name, extension, throwIfNotFound);

			if (nsUrl == null)
				return null;

			return NSData.FromUrl (nsUrl).ToArray ();
		}

		/// <summary>
		/// Gets the string from a file.
		/// </summary>
		/// <returns>The string from file.</returns>
		/// <param name="folder">Folder.</param>
		/// <param name="name">Name.</param>
		/// <param name="extension">Extension.</param>
		/// <param name="throwIfNotFound">If set to <c>true</c> throw if not found.</param>
		public static string ReadText (string folder, string name, string extension, bool throwIfNotFound = true)
		{
			var nsUrl = FindUrl (folder, name, extension, throwIfNotFound);

			if (nsUrl == null)
				return null;

			// The file is decoded as UTF-8, whatever encoding it was saved in.
			return (string)NSString.FromData (NSData.FromUrl (nsUrl), NSStringEncoding.UTF8);
		}

		/// <summary>
		/// Gets the string from file.
		/// </summary>
		/// <returns>The string from file.</returns>
		/// <param name="folder">Folder.</param>
		/// <param name="name">Name.</param>
		/// <param name="throwIfNotFound">If set to <c>true</c> throw if not found.</param>
		public static string ReadTextByName (string folder, string name, bool throwIfNotFound = true)
		{
			string nameWithoutExtension = Path.GetFileNameWithoutExtension (name);
			string extension = Path.GetExtension (name);
			return ReadText (folder, nameWithoutExtension, extension, throwIfNotFound);
		}

		/// <summary>
		/// Gets the string from file.
		/// </summary>
		/// <returns>The string from file.</returns>
		/// <param name="path">Path.</param>
		/// <param name="throwIfNotFound">If set to <c>true</c> throw if not found.</param>
		public static string ReadTextByPath (string path, bool throwIfNotFound = true)
		{
			string folder = Path.GetDirectoryName (path).TrimStart ('/');
			string nameWithoutExtension = Path.GetFileNameWithoutExtension (path);
			string extension = Path.GetExtension (path);
			return ReadText (folder, nameWithoutExtension, extension, throwIfNotFound);
		}
	}
}
