// Stand-in for FluffySpoon.AspNet.LetsEncrypt (not served): no certificate can be had. The renewal service tells its
// lifecycle hooks so when the host starts; it holds no certificate; there are no challenges to approve.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Certes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace FluffySpoon.AspNet.LetsEncrypt
{
    public interface ICertificateRenewalLifecycleHook
    {
        Task OnStartAsync();
        Task OnStopAsync();
        Task OnRenewalSucceededAsync();
        Task OnExceptionAsync(Exception exception);
    }

    public class LetsEncryptOptions
    {
        public string Email { get; set; }
        public IEnumerable<string> Domains { get; set; }
        public bool UseStaging { get; set; }
        public TimeSpan? TimeUntilExpiryBeforeRenewal { get; set; }
        public TimeSpan? TimeAfterIssueDateBeforeRenewal { get; set; }
        public CsrInfo CertificateSigningRequest { get; set; }
    }

    public class LetsEncryptRenewalService : IHostedService
    {
        private readonly IEnumerable<ICertificateRenewalLifecycleHook> _hooks;

        public LetsEncryptRenewalService(IEnumerable<ICertificateRenewalLifecycleHook> hooks)
        {
            _hooks = hooks;
        }

        public static X509Certificate2 Certificate => null;

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            foreach (var hook in _hooks)
            {
                await hook.OnStartAsync();
                await hook.OnExceptionAsync(new InvalidOperationException("No Let's Encrypt certificate can be had."));
            }
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            foreach (var hook in _hooks)
                await hook.OnStopAsync();
        }
    }

    public static class LetsEncryptExtensions
    {
        public static IServiceCollection AddFluffySpoonLetsEncryptRenewalService(this IServiceCollection services, LetsEncryptOptions options)
        {
            services.AddSingleton(options);
            return services.AddHostedService<LetsEncryptRenewalService>();
        }

        public static IServiceCollection AddFluffySpoonLetsEncryptFileChallengePersistence(this IServiceCollection services, string relativeFilePath) => services;

        public static IServiceCollection AddFluffySpoonLetsEncryptMemoryChallengePersistence(this IServiceCollection services) => services;

        public static IApplicationBuilder UseFluffySpoonLetsEncryptChallengeApprovalMiddleware(this IApplicationBuilder app) => app;
    }
}
