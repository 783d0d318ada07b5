/*
 * Builds the list of network interfaces reported to the hub. It enriches .NET's interface data
 * with optional platform-specific hooks for display names, types, wireless signal and interface
 * ordering. Each hook call is isolated: a failure or missing hook is logged when a logger is given
 * and an empty fallback is used. Only Ethernet, loopback, Wi-Fi, tunnel and unknown interfaces
 * with an IPv4 gateway are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace MagHubClient
{
	public class WirelessNetworkInterfaceSignalInformation
	{
		public string Identifier;
		public int Signal;
		public int Noise;

		public WirelessNetworkInterfaceSignalInformation()
		{
		}

		public WirelessNetworkInterfaceSignalInformation(string networkInterfaceName, int signal, int noise)
		{
			Identifier = networkInterfaceName;
			Signal = signal;
			Noise = noise;
		}
	}

	public class SentinelNetworkInterfaceHelper
	{
		/// <summary>
		/// When unset, every platform lookup yields null or an empty collection, so only .NET's own
		/// interface data is used.
		/// </summary>
		public static NetworkInterfacePlatformSpecificLogic PlatformSpecificLogic { get; set; }

		public static string GetIdForInterfaceUsedForTarget(string target)
		{
			return PlatformSpecificLogic?.GetIdForInterfaceUsedForTarget(target);
		}

		public static SentinelNetworkInterfaceData[] GetNetworkInterfaces(Action<Exception, string> logger = null)
		{
			Dictionary<string, string> interfaceNameMap = new Dictionary<string, string>();
			try
			{
				interfaceNameMap = PlatformSpecificLogic?.GetRegisteredNameForInterface() ?? new Dictionary<string, string>();
			}
			catch (Exception e)
			{
				logger?.Invoke(e, "Error getting network interface name map");
			}

			Dictionary<string, string> interfaceTypeMap = new Dictionary<string, string>();
			try
			{
				interfaceTypeMap = PlatformSpecificLogic?.GetInterfaceTypeForInterfaceMap() ?? new Dictionary<string, string>();
			}
			catch (Exception e)
			{
				logger?.Invoke(e, "Error getting network interface type map");
			}

			List<WirelessNetworkInterfaceSignalInformation> wirelessSignalQualityIndices = new List<WirelessNetworkInterfaceSignalInformation>();
			try
			{
				wirelessSignalQualityIndices = PlatformSpecificLogic?.GetWirelessNetworkInterfaceSignalQuality() ?? new List<WirelessNetworkInterfaceSignalInformation>();
			}
			catch (Exception e)
			{
				logger?.Invoke(e, "Error getting wireless network interface signal quality");
			}

			List<string> networkInterfaceOrder = new List<string>();
			try
			{
				networkInterfaceOrder = PlatformSpecificLogic?.InterfaceNamesInOrder() ?? new List<string>();
			}
			catch (Exception e)
			{
				logger?.Invoke(e, "Error getting interface names in order");
			}

			List<SentinelNetworkInterfaceData> nicData = new List<SentinelNetworkInterfaceData>();
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				string interfaceName = networkInterface.Name;
				// A mapped name replaces the system name only when it is non-empty; RawName keeps
				// the original either way.
				if (interfaceNameMap.TryGetValue(interfaceName, out string name))
				{
					if (!string.IsNullOrEmpty(name))
						interfaceName = name;
				}

				if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet
				    && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback
				    && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211
				    && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel
				    && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Unknown)
					continue;

				SentinelNetworkInterfaceData interfaceData = new SentinelNetworkInterfaceData
				{
					Name = interfaceName,
					RawName = networkInterface.Name,
					Type = networkInterface.NetworkInterfaceType.ToString(),
					IP = GetGatewayIPForInterface(networkInterface),
					Status = networkInterface.OperationalStatus.ToString(),
					Description = networkInterface.Description,
					Id = networkInterface.Id
				};

				// Interfaces without an IPv4 gateway are left out of the result entirely.
				if (interfaceData.IP != "Not available")
				{
					string type = networkInterface.NetworkInterfaceType.ToString();
					if (interfaceTypeMap.TryGetValue(networkInterface.Name, out string networkInterfaceType))
						type = networkInterfaceType;
					if (interfaceTypeMap.TryGetValue(networkInterface.Name, out string interfaceType))
						type = interfaceType;

					interfaceData.Type = type;

					// The signal entry is matched by system name first, then the mapped display
					// name, then the interface ID.
					WirelessNetworkInterfaceSignalInformation match =
						wirelessSignalQualityIndices.FirstOrDefault(r => r.Identifier == networkInterface.Name)
						?? wirelessSignalQualityIndices.FirstOrDefault(r => r.Identifier == interfaceName)
						?? wirelessSignalQualityIndices.FirstOrDefault(r => r.Identifier == networkInterface.Id);
					if (match != null)
					{
						interfaceData.SignalPercentage = match.Signal;
						interfaceData.NoisePercentage = match.Noise;
					}
					else
					{
						// A value of -1 marks an interface with no wireless signal data.
						interfaceData.SignalPercentage = -1;
						interfaceData.NoisePercentage = -1;
					}

					// Priorities fall back to the IP properties index; interfaces that cannot
					// supply it keep the default value.
					try
					{
						interfaceData.Ipv4Priority = networkInterface.GetIPProperties().GetIPv4Properties().Index;
					}
					catch (NetworkInformationException) { }
					catch (NotImplementedException) { }

					try
					{
						interfaceData.Ipv6Priority = networkInterface.GetIPProperties().GetIPv6Properties().Index;
					}
					catch (NetworkInformationException) { }
					catch (NotImplementedException) { }
					
					// A non-empty platform order overrides both priorities with the list position.
					// The name, ID or a display-name prefix can match. For order ["eth", "wlan"],
					// the display name "wlan0" gets 1, and an unmatched interface gets -1.
					if (networkInterfaceOrder.Any())
					{
						var orderIndex = networkInterfaceOrder.FindIndex(orderedInterface => networkInterface.Name == orderedInterface || networkInterface.Id == orderedInterface || interfaceName.StartsWith(orderedInterface));
						interfaceData.Ipv4Priority = orderIndex;
						interfaceData.Ipv6Priority = orderIndex;
					}
					
					nicData.Add(interfaceData);
				}
			}

			return nicData.ToArray();
		}

		private static string GetGatewayIPForInterface(NetworkInterface networkInterface)
		{
			// Uses the first IPv4 gateway; IPv6 gateways are ignored.
			string gateway = networkInterface.GetIPProperties().GatewayAddresses
				.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString();
			if (!string.IsNullOrEmpty(gateway))
				return gateway;

			return "Not available";
		}
	}
}
