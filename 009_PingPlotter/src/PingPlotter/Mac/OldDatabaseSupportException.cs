/*
 * An exception carrying the old-database notice, sent with support bundles from the migration
 * prompt.
 */
using System;
using System.Reflection;

namespace PingPlotter.Mac
{
    [Obfuscation(ApplyToMembers = true)]
    public class OldDatabaseSupportException : Exception
    {
        public OldDatabaseSupportException() : base(Utils.Strings.OldDatabaseSupportNotice)
        {
        }

        /// <summary>
        /// Throwing and catching itself fills in the stack trace, then returns the same instance.
        /// </summary>
        public OldDatabaseSupportException WithStack()
        {
            try
            {
                throw this;
            }
            catch
            {
            }

            return this;
        }
    }
}
