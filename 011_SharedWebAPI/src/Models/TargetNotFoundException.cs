/*
 * Narrows NotFoundException to a missing target. Its three constructors pass message and inner
 * exception straight to the base and add no state of their own.
 */
using System;
using Seldevel.ExceptionManagement;

namespace SharedWebAPI.Models
{
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TargetNotFoundException : NotFoundException
    {
        public TargetNotFoundException()
        {
        }

        public TargetNotFoundException(string message) : base(message)
        {
        }

        public TargetNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
