using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DeviceDiscovery;
using IcmpSockets;
using LicenseServer;
using Seldevel.Licensing;
using Xunit;

namespace PingPlotter.Tests
{
    [Collection("App")]
    public class LicenseServiceTests
    {
        internal class MemoryState : IStateHolder
        {
            LicenseToken state;
            public void SetState(LicenseToken token) => state = LicenseToken.Parse(token.ToText());
            public LicenseToken GetState() => state;
            public void Reset() => state = null;
            public IEnumerable<IPayload> GetItems() => null;
        }

        class FixedAnswer : IRemoteClient
        {
            public string Text;
            public Task<string> PostFormAsync(Dictionary<string, string> formValues) => Task.FromResult(Text);
            public Task<string> FetchTextAsync(string address, bool useCache) => Task.FromResult(Text);
            public Task SubmitAsync(string content) => Task.CompletedTask;
        }

        [Fact]
        public async Task KeyRefusedByServerLeavesFreeAndReportsRefusal()
        {
            using (var server = new RefusingLicenseServer())
            using (var service = new LicenseService(new MemoryState()))
            {
                ILicense license = await service.ValidateLicenseKey("abcd-1234-efgh", "user", "user@example.com", null);

                Assert.Equal(1, server.Refused);
                Assert.False(license.IsValid());
                Assert.True(license.ExceptionBundle.IsExceptionType<ServerRejectedException>());
                Assert.Equal(LicenseStatusMode.Free, service.CurrentMode);
                Assert.True(service.GetCurrent().IsFreeMode());
            }
        }

        [Fact]
        public async Task BundleWhoseSignatureDoesNotVerifyIsRejected()
        {
            using (RSA rsa = RSA.Create(2048))
            using (var service = new LicenseService(new MemoryState()))
            {
                byte[] signedText = Encoding.UTF8.GetBytes("Mode=1\n");
                byte[] sentText = Encoding.UTF8.GetBytes("Mode=3\n");
                string signature = Convert.ToBase64String(rsa.SignData(signedText, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                service.SetStaticToken(rsa.ExportSubjectPublicKeyInfoPem());
                service.SetTransport(new FixedAnswer { Text = "License=" + Convert.ToBase64String(sentText) + "\nSignature=" + signature });
                try
                {
                    ILicense license = await service.ValidateLicenseKey("ABCD-1234", "user", null, null);

                    Assert.Equal(EntitlementSource.Bundle, license.Source);
                    Assert.Equal(InvalidReason.InvalidSignature, license.InvalidReason);
                    Assert.Equal(LicenseStatusMode.Free, license.Mode);
                }
                finally
                {
                    service.SetStaticToken(null);
                }
            }
        }

        [Fact]
        public void TokenTextAndEncodingRoundTrip()
        {
            var token = new LicenseToken { Payload = "HEAD\nbGljZW5jZQ==\nBODY\nc2ln", ProductId = "pp5", ProductName = "PingPlotter", Hash = "user@example.com", StatusMode = LicenseStatusMode.Standard };
            var decoded = new LicenseToken { ProductId = "pp5" };
            decoded.LoadEncoded(token.Encode());

            Assert.Equal(token, LicenseToken.Parse(token.ToText()));
            Assert.Equal(token, token.Clone());
            Assert.Equal(token.Hash, decoded.Hash);
            Assert.Equal(token.StatusMode, decoded.StatusMode);
        }

        [Fact]
        public void UnlicensedServiceRunsFreeAndGivesNoOtherMode()
        {
            var state = new MemoryState();
            using (var service = new LicenseService(state))
            {
                Assert.True(service.GetCurrent().IsValid());
                Assert.True(service.GetCurrent().IsFreeMode());
                Assert.False(LicenseModeHelper.AllowsExport(service.CurrentMode));

                Assert.False(service.ChangeEffectiveMode(LicenseStatusMode.Professional).IsValid());
                Assert.False(service.GetCurrent().IsProMode());

                Assert.True(service.ChangeEffectiveMode(LicenseStatusMode.Free).IsFreeMode());
                Assert.Equal(LicenseStatusMode.Free, service.GetStoredEffectiveMode());
            }
        }
    }
}
