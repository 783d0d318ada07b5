/*
 * Declares an assembly-internal exception with the three usual constructors, each passing its
 * message and inner exception straight to Exception.
 */
using System;
using System.Reflection;

namespace Seldevel.Settings
{
    [Obfuscation(ApplyToMembers = true)]
    class SettingsNotFoundException : Exception
    {
        public SettingsNotFoundException() : base()
        {
        }

        public SettingsNotFoundException(string message) : base(message)
        {
        }

        public SettingsNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
