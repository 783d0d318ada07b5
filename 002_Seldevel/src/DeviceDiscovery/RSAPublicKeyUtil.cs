using System;
using System.Security.Cryptography;

namespace DeviceDiscovery
{
	public static class RSAPublicKeyUtil
	{
		/// <summary>
		/// Whether the signature is the data's, signed with the private half of the PEM public key (PKCS#1, SHA-256 unless
		/// another hash is named). No key, or one that cannot be read, verifies nothing.
		/// </summary>
		public static bool Verify (byte[] data, byte[] signature, string publicKey, string hashAlgorithm)
		{
			if (string.IsNullOrEmpty (publicKey)) {
				return false;
			}
			try {
				using (RSA rsa = RSA.Create ()) {
					rsa.ImportFromPem (publicKey);
					return rsa.VerifyData (data, signature, new HashAlgorithmName (hashAlgorithm ?? HashAlgorithmName.SHA256.Name), RSASignaturePadding.Pkcs1);
				}
			} catch (Exception err) when (err is CryptographicException || err is ArgumentException) {
				return false;
			}
		}
	}
}
