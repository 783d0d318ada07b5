using Seldevel.Settings.Server;

namespace SharedWebAPI.Services
{
	// The web server's settings for its services; changes that need no restart are handed in through UpdateSettings.
	[System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
	public class WebServerSettingsProvider
	{
		public WebServerSettings Settings { get; private set; }

		public WebServerSettingsProvider(WebServerSettings settings)
		{
			Settings = settings;
		}

		public void UpdateSettings(WebServerSettings settings)
		{
			Settings = settings;
		}
	}
}
