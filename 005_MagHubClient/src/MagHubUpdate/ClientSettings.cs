namespace MagHubClient.MagHubUpdate
{
	public static class ClientSettings
	{
		/// <summary>
		/// What a connection test answers when the client is connected to the hub.
		/// </summary>
		public const string CLIENT_CONNECTED_TO_MAGHUB = "Connected to PingPlotter Cloud";
	}
}
