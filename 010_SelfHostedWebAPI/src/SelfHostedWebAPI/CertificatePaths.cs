using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Strings;

namespace SelfHostedWebAPI
{
    /// <summary>
    /// Where the web server's HTTPS certificate is kept when the settings name none: a file in the data folder holding
    /// the self-signed "pingplotter-self-signed" certificate, made anew under the given password each time it is asked for.
    /// </summary>
    public static class CertificatePaths
    {
        // password: the one VerifyHTTPSSettings stores with the path
        public static string Combine(string dataFolder, string fileName, string password)
        {
            var path = Path.Combine(dataFolder, fileName);
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + StringDecoder.GetString003(), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddDnsName(Environment.MachineName);
            request.CertificateExtensions.Add(names.Build());
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
            File.WriteAllBytes(path, certificate.Export(X509ContentType.Pfx, password));
            return path;
        }
    }
}
