using System;

namespace IcmpSockets
{
	// The licence server could not be reached or did not accept a request.
	public class ServerRejectedException : Exception
	{
		public ServerRejectedException (Exception inner) : base ("The licence server did not accept the request: " + inner.Message, inner)
		{
		}
	}
}
