using System.Reflection;
using ScreenService;
using Seldevel.Alerts;
using Seldevel.Licensing;

namespace Seldevel.Controller
{
	/// <summary>
	/// The engine's services as a client of them (the web interface) holds them: the ping server, the licence service
	/// with its licence now, the alert system and the screen service.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	public class ServerConnection
	{
		public ServerConnection(IPingServer pingServer, ILicenseService licenseService, IAlertSystem alertSystem, IScreenService screenService)
		{
			PingServer = pingServer;
			LicenseService = licenseService;
			AlertSystem = alertSystem;
			ScreenService = screenService;
		}

		public IPingServer PingServer { get; }

		public ILicenseService LicenseService { get; }

		public IAlertSystem AlertSystem { get; }

		public IScreenService ScreenService { get; }

		public ILicense License => LicenseService.GetCurrent();
	}
}
