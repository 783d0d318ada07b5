/*
 * Carries a host's ID, alias and host name for name resolution. One constructor copies these from
 * an IHost, and the other leaves them unset for later assignment. DisplayName is filled by neither
 * constructor and stays null until set.
 */
using System.Runtime.CompilerServices;
using Remoting;
using Seldevel.Model;


namespace IcmpSockets {
    [ConstructClass (ConstructType.CacheFromAnywhere)]
    public class HostNameResolutionArgs : IHostNameResolutionArgs {
        private string displayName;
        private int hostId;
        private string aliasName;
        private string hostName;
        public string DisplayName { get { return this.displayName; } set { displayName = value; } }

        public int HostID { get { return hostId; } set { hostId = value; } }

        public string AliasName { get { return aliasName; } set { aliasName = value; } }

        public string HostName { get { return hostName; } set { hostName = value; } }

        /// <summary>
        /// The host is dereferenced at once, so it must not be null.
        /// </summary>
        public HostNameResolutionArgs(IHost host) {
            this.HostID = host.HostID;
            this.AliasName = host.AliasName;
            this.HostName = host.HostName;
        }

        public HostNameResolutionArgs() {}
    }
}
