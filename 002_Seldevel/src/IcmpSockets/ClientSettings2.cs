using System;

namespace IcmpSockets
{
	// The licence service's own settings: it hands in its handler for unexpected errors (A) and shows them in its debug info (B).
	public class ClientSettings2 : Seldevel.Settings.SettingsBase
	{
		Action<Exception> errorOccurred;

		public void A (Action<Exception> handler)
		{
			errorOccurred = handler;
		}

		public string B ()
		{
			return Serialize ();
		}
	}
}
