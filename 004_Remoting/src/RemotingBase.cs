using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Remoting
{
    public static class Globals
    {
        //version 2 add the lowest supported version with a hard requirement/fail on app start since it wont know
        public const int RemotingVersion = 1; 

        /// <summary>
        /// Shared static setting that any code can change at run time.
        /// </summary>
        public static TimeSpan Timeout = TimeSpan.FromSeconds(10);
    }

    public class APIInfo
    {
        public string AppVersion;
        public string Description;
        public int APIVersion;
        public int LowestAPIVersion;

        /// <summary>
        /// Description starts empty rather than null and is sent as PeerDescription in the
        /// handshake.
        /// </summary>
        public APIInfo(string appVersion, int apiVersion, int lowestAPIVersion)
        {
            AppVersion = appVersion;
            APIVersion = apiVersion;
            LowestAPIVersion = lowestAPIVersion;
            Description = string.Empty;
        }


    }
}
