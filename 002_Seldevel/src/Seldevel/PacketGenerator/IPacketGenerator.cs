/*
 * Declares packet generation: a GenericPacketType enum with lowercase Display names, the
 * IPacketGenerator interface that sends requests and reports each one through PacketCompleted, and
 * a remoted network interface record.
 */
using System.ComponentModel.DataAnnotations;
using Remoting;

namespace Seldevel.PacketGenerator
{
	public enum GenericPacketType
    {
        [Display(Name = "icmp")]ICMP,
        [Display(Name = "udp")]UDP,
        [Display(Name = "tcp")]TCP,
        [Display(Name = "unsupported")]Unsupported,
    }

	public interface IPacketGenerator
	{
		// A packet's result: its reply, or its timeout
		event System.EventHandler<PacketInformation> PacketCompleted;

		/// <summary>
		/// Because the parameter is params, callers can pass one request, several, or an array;
		/// with none, the method receives an empty array.
		/// </summary>
		void SendPackets(params PacketInformation[] packetRequests);
		void Start();
		void EnsureStarted();
		void Stop();
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface INetworkInterfaceData
	{
		[Member(1)]
		string ID { get; set; }
		[Member(2)]
		string DisplayName { get; set; }
	}
}
