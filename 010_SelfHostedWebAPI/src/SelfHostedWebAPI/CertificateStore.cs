using System;
using System.Security.Cryptography.X509Certificates;

namespace SelfHostedWebAPI
{
    /// <summary>
    /// Installs a certificate file into a certificate store, so that the machine trusts the web server's own certificate.
    /// </summary>
    public static class CertificateStore
    {
        public static void Install(string certificatePath, string password, StoreName storeName, StoreLocation storeLocation)
        {
            using var certificate = X509CertificateLoader.LoadPkcs12FromFile(certificatePath, password);
            // Linux keeps its machine stores read-only: there the service user's own store takes the certificate
            using var store = new X509Store(storeName, OperatingSystem.IsLinux() ? StoreLocation.CurrentUser : storeLocation);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
        }
    }
}
