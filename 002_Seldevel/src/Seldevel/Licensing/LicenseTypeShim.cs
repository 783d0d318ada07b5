/*
 * Defines integer values named after license types and subscription states as public fields.
 * Terminated has no initializer and stays 0.
 */
using System.Reflection;

namespace Seldevel.Licensing
{    
    [Obfuscation(ApplyToMembers = true)]
    public class LicenseTypeShim
    {
        public int Free = 100;
        public int Standard = 1;
        public int Professional = 3;
        public int Sidekick = 112;
    }

    [Obfuscation(ApplyToMembers = true)]
    public class SubscriptionStatusShim
    {
        public int Terminated;
        public int Active = 1;
        public int Failed = 3;
        public int Cancelled = 2;
        public int ExpiredNoServer = 4;
    }
}
