using System.Net;
using Seldevel.Persistence;

namespace B
{
    public static class Br
    {
        /// <summary>
        /// The session's target as the session manager shows it; dynamic DNS applies (is offered) when the target was given
        /// by name rather than by address.
        /// </summary>
        public static string A(ISessionSnapshot session, out bool dynamicDnsEnabled)
        {
            string target = session.TargetName ?? string.Empty;
            dynamicDnsEnabled = target.Length > 0 && Caching.TargetResolver.A(target, false).StaticIPAddress.Equals(IPAddress.None);
            return target;
        }
    }
}
