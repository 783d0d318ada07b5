/*
 * Passes each exception to the delegate given at construction, so the host decides how exceptions
 * are handled.
 */
using SharedWebAPI.Services;
using System;
using System.Reflection;

namespace SelfHostedWebAPI.Services
{
	[Obfuscation(ApplyToMembers = true)]
    public class ExceptionHandlerService : IExceptionHandlerService
    {
        private Action<Exception> _exHandler = null;

        public ExceptionHandlerService(Action<Exception> exHandler)
        {
            _exHandler = exHandler;
        }

        public void HandleException(Exception ex)
        {
            _exHandler(ex);
        }
    }
}
