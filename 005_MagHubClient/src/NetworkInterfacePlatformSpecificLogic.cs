using System.Collections.Generic;

namespace MagHubClient
{
	/// <summary>
	/// What only the host platform can tell about its network interfaces (the Mac program sets one up);
	/// without it <see cref="SentinelNetworkInterfaceHelper"/> reports what .NET's NetworkInterface gives.
	/// </summary>
	public interface NetworkInterfacePlatformSpecificLogic
	{
		string GetIdForInterfaceUsedForTarget(string target);
		Dictionary<string, string> GetRegisteredNameForInterface();
		Dictionary<string, string> GetInterfaceTypeForInterfaceMap();
		List<WirelessNetworkInterfaceSignalInformation> GetWirelessNetworkInterfaceSignalQuality();
		List<string> InterfaceNamesInOrder();
	}
}
