/*
 * Extends TraceStatResult with a title, category, description and raw byte payload, all settable
 * without checks. The payload array is stored by reference, so the sender and receivers share it.
 */
using Remoting;


namespace IcmpSockets {
    [ConstructClass (ConstructType.CacheFromAnywhere)]
    public class TraceSampleEventArgs : ErrorReporting.TraceStatResult {
        private string title;
        private string category;
        private string description;
        private byte[] payload;
        public string Title { get { return title; } set { title = value; } }

        public string Category { get { return category; } set { category = value; } }

        public string Description { get { return description; } set { description = value; } }

        public byte[] Payload { get { return payload; } set { payload = value; } }
    }
}
