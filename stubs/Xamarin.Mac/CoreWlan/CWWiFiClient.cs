// Stand-in for the macOS CoreWLAN framework: no Wi-Fi interface is reported.
using System;
using Foundation;

namespace CoreWlan
{
    public class CWWiFiClient : NSObject
    {
        public static CWWiFiClient SharedWiFiClient { get; } = new CWWiFiClient();

        public CWInterface[] Interfaces => new CWInterface[0];
    }

    public class CWInterface : NSObject
    {
        public string Name { get; set; }

        public string Ssid { get; set; }

        public bool DeviceAttached { get; set; }

        public nint RssiValue { get; set; }

        public nint NoiseMeasurement { get; set; }
    }
}
