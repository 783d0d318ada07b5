using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.NetworkDiscovery;

namespace DeviceDiscovery
{
	/// <summary>
	/// Finds the devices a lookup by special name asks for: those a scan of the local network finds within the scan time.
	/// </summary>
	public class DeviceDiscovery2
	{
		private static readonly TimeSpan ScanTime = TimeSpan.FromSeconds(10);

		private readonly Func<NetworkScanner> scannerFactory;

		public DeviceDiscovery2(Func<NetworkScanner> scannerFactory)
		{
			this.scannerFactory = scannerFactory;
		}

		public async Task<IEnumerable<DiscoveredDeviceInfoDTO>> DiscoverAsync(string specialName)
		{
			using (NetworkScanner scanner = scannerFactory())
			{
				scanner.Start();
				await Task.Delay(ScanTime);
				return scanner.GetDevices().Select(device => new DiscoveredDeviceInfoDTO(device)).ToArray();
			}
		}
	}
}
