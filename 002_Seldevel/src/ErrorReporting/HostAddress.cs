/*
 * Holds one host entry as a mutable label, IP address and one-byte priority. The parameterless
 * constructor leaves them null, null and zero for callers that set them later.
 */
using System.Net;


namespace ErrorReporting {
    public class HostAddress {
        private string label;
        private IPAddress address;
        private byte priority;
        public string Label { get { return label; } set { label = value; } }

        public IPAddress Address { get { return address; } set { address = value; } }

        public byte Priority { get { return priority; } set { priority = value; } }

        public HostAddress() {}

        public HostAddress(string label, IPAddress address, byte priority) {
            this.Label = label;
            this.Address = address;
            this.Priority = priority;
        }
    }
}
