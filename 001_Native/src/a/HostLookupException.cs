using System;

namespace a {
	public class HostLookupException : Exception {
		public HostLookupException (string message) : base (message)
		{
		}
	}
}
