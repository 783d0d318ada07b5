using System.IO;
using DeviceDiscovery;

namespace FileWatch
{
    // A package of files (a zip). A signed one ends with the RSA signature (PKCS#1, SHA-256) of what comes before it,
    // made with the private half of the public key given; one that does not verify is refused. A package read from a
    // folder on this machine (DirectoryMonitor) carries none.
    public class SignedPackage
    {
        private const int SignatureLength = 256;

        public string Name { get; }

        public byte[] Data { get; }

        public SignedPackage(string name, byte[] data, bool signed, string publicKey = null)
        {
            Name = name;
            Data = data;
            if (signed)
            {
                if (data.Length < SignatureLength || !RSAPublicKeyUtil.Verify(data[..^SignatureLength], data[^SignatureLength..], publicKey, null))
                {
                    throw new InvalidDataException("The package " + name + " does not carry its maker's signature.");
                }
                Data = data[..^SignatureLength];
            }
        }
    }
}
