using System;
using System.Reflection;

namespace SharedWebAPI.Services
{
    /// <summary>
    /// Hands the web server's background exceptions to the program's exception handler.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public interface IExceptionHandlerService
    {
        void HandleException(Exception ex);
    }
}
