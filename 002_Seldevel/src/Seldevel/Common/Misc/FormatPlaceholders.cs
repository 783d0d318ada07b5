namespace Seldevel.Common.Misc
{
    // The placeholders of the ping command line and the pieces of the system ping's output (Linux iputils, -n).
    public static class FormatPlaceholders
    {
        public const string ICMP_HOP = "{hop}";
        public const string ICMP_SECONDS = "{timeout}";
        public const string ICMP_TARGET_ADDR = "{target}";
        public const string ICMP_PACKET_SIZE = "{size}";
        public const string ICMP_RESULT_SUCCESS = "Time to live exceeded";
        public const string ICMP_FROM1 = "From ";
        public const string ICMP_COLON = " icmp_seq=";
        public const string ICMP_RESULT_LATENCY = "time=";
        public const string ICMP_MS = " ms";
    }
}
