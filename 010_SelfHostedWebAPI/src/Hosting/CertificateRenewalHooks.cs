/*
 * Adapts the certificate renewal lifecycle hook interface to two plain delegates: a successful
 * renewal invokes the renewed callback, an exception is handed to the exception callback, and
 * start and stop do nothing. Each callback runs synchronously, and the returned task is already
 * complete when the method returns.
 */
using FluffySpoon.AspNet.LetsEncrypt;
using System;
using System.Threading.Tasks;

namespace Hosting
{
    internal class CertificateRenewalHooks : ICertificateRenewalLifecycleHook
    {
        private readonly Action<Exception> exceptionCallback;
        private readonly Action certificateRenewedCallback;

        public CertificateRenewalHooks(
            Action<Exception> exceptionCallback,
            Action certificateRenewedCallback)
        {
            this.exceptionCallback = exceptionCallback;
            this.certificateRenewedCallback = certificateRenewedCallback;
        }

        public Task OnStartAsync()
        {
            return Task.CompletedTask;
        }

        public Task OnStopAsync()
        {
            return Task.CompletedTask;
        }

        public Task OnRenewalSucceededAsync()
        {
            this.certificateRenewedCallback();
            return Task.CompletedTask;
        }

        public Task OnExceptionAsync(Exception exception)
        {
            // Because the method is not async, anything the callback throws leaves this call
            // directly rather than through a faulted task.
            this.exceptionCallback(exception);
            return Task.CompletedTask;
        }
    }
}
