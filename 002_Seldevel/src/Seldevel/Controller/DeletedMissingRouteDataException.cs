/*
 * Exception type that passes a message and an inner exception straight to System.Exception and
 * adds nothing else.
 */
namespace Seldevel.Controller
{
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public class DeletedMissingRouteDataException : System.Exception
    {
        public DeletedMissingRouteDataException(string msg, System.Exception inner) : base(msg, inner)
        {
        }
    }
}
