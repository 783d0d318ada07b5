/*
 * Declares a single event, StrandedServerException, that raises ErrorReporting exception
 * notifications to subscribers.
 */
using System.Reflection;

namespace Seldevel.ExceptionManagement
{
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public interface IBoundaryExceptionService
    {
        event ErrorReporting.ExceptionHandler StrandedServerException;
    }
}
