using System.Reflection;
using System.Threading.Tasks;
using ErrorReporting;
using Remoting;
using ScreenService;
using Seldevel.Alerts;
using Seldevel.Licensing;

namespace Seldevel.Controller
{
    /// <summary>
    /// The services of one engine that the web interface uses (the transport is null when the engine runs in this
    /// process): ping server, licence service and screen server, and the host statistics the engine offers.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public partial class ServerConnection
    {
        public IPingServer PingServer { get; private set; }

        public ILicenseService LicenseService { get; private set; }

        public IScreenService ScreenService { get; private set; }

        public StatDefinitionList AllStatDefs { get; private set; }

        public IAlertSystem AlertSystem { get; private set; }

        public ILicense License => LicenseService.GetCurrent();

        public static Task<ServerConnection> Create(IClientTransport transport, IPingServer pingServer, ILicenseService licenseService, IAlertSystem alertSystem, IScreenService screenService)
        {
            return Task.Run(() => new ServerConnection
            {
                PingServer = pingServer,
                LicenseService = licenseService,
                ScreenService = screenService,
                AlertSystem = alertSystem,
                AllStatDefs = new StatDefinitionList(pingServer.GetAllHostStatDefs())
            });
        }
    }
}
