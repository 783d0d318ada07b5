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
