/*
 * Signals a timed-out lock wait, optionally appending the operation name to the message.
 */
using System;


namespace ErrorReporting {
    public class LockTimeoutException : Exception {
        public LockTimeoutException() : base (aka.Messages2.eC ()) { }
        public LockTimeoutException(string operation) : base (aka.Messages2.ec () + operation) { }
    }
}
