using System.Reflection;

namespace MagHubClient
{
	[Obfuscation(ApplyToMembers = true)]
	public enum MagHubClientConnectionState
	{
		Disconnected = 0,
		AttemptingConnection = 1,
		ConnectionEstablished = 2
	}
}
