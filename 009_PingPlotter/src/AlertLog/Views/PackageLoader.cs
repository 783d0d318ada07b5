using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlertLog.Views
{
	/// <summary>
	/// The packages of the program's Packages folder. A folder with its manifest is a package of the user's own (unsigned:
	/// only Professional uses it); a zip file is a package of the program's maker, signed: its signature (RSA, SHA-256, of
	/// the whole file, in Base64) beside it as "&lt;file&gt;.sig", verified with <see cref="PublicKey"/>. A zip without a
	/// valid signature is refused. A signed package is unpacked into a folder of its own for the files read from its
	/// folder. The manifest's "type" is the package's kind (a parser, a custom column, an alert action).
	/// </summary>
	public static partial class PackageLoader
	{
		private const string ManifestName = "manifest.json";
		private const string SignatureExtension = ".sig";

		private static IEnumerable<UpdatePackage> LoadPackages()
		{
			var packages = new List<UpdatePackage>();
			foreach (string folder in Directory.GetDirectories(PackageDirectory))
			{
				string manifest = Path.Combine(folder, ManifestName);
				if (File.Exists(manifest))
				{
					try
					{
						packages.Add(CreatePackage(JObject.Parse(File.ReadAllText(manifest)), folder, null));
					}
					catch (JsonReaderException)
					{
						// A package with a malformed manifest is skipped.
					}
				}
			}
			foreach (string file in Directory.GetFiles(PackageDirectory, "*.zip"))
			{
				byte[] bytes = File.ReadAllBytes(file);
				if (!IsSigned(bytes, file + SignatureExtension))
					continue;
				var archive = new ZipArchive(new MemoryStream(bytes));
				ZipArchiveEntry manifest = archive.GetEntry(ManifestName);
				if (manifest == null)
					continue;
				string folder = Path.Combine(Path.GetTempPath(), "PingPlotter Packages", Path.GetFileNameWithoutExtension(file));
				archive.ExtractToDirectory(folder, true);
				packages.Add(CreatePackage(JObject.Parse(File.ReadAllText(Path.Combine(folder, ManifestName))), folder, archive));
			}
			return packages;
		}

		private static UpdatePackage CreatePackage(JObject manifest, string folder, ZipArchive archive)
		{
			return new UpdatePackage { Manifest = manifest, Name = folder, Version = manifest.Value<string>("type"), Archive = archive };
		}

		private static bool IsSigned(byte[] package, string signaturePath)
		{
			if (!File.Exists(signaturePath))
				return false;
			try
			{
				using (RSA rsa = RSA.Create())
				{
					rsa.ImportFromPem(PublicKey);
					return rsa.VerifyData(package, Convert.FromBase64String(File.ReadAllText(signaturePath).Trim()), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				}
			}
			catch (FormatException)
			{
				return false;
			}
		}
	}
}
