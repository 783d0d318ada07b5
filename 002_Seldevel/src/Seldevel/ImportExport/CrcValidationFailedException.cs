/*
 * Exception whose message and read-only HasCrc flag are both set from the one constructor
 * argument. The static helper picks the message text, so the flag and the message always agree.
 */
using System;

using System.Reflection;

namespace Seldevel.ImportExport {
    [ObfuscationAttribute(ApplyToMembers = true)]
    public class CrcValidationFailedException : Exception {

        private bool hasCrc;

        public bool HasCrc {
            get { return this.hasCrc; }
            private set { this.hasCrc = value; }
        }

        public CrcValidationFailedException(bool hasCrc)
            : base(ToCrcExceptionMessage(hasCrc)) {
            this.HasCrc = hasCrc;
        }

        /// <summary>
        /// Returns the GetWrongCrcMessage text when hasCrc is true and the GetNoCrcMessage text
        /// when it is false.
        /// </summary>
        public static string ToCrcExceptionMessage(bool hasCrc) {
            return hasCrc ? aka.Messages2.GetWrongCrcMessage() : aka.Messages2.GetNoCrcMessage();
        }

    }
}
