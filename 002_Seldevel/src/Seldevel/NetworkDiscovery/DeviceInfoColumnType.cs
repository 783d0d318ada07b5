/*
 * Lists the columns of a device table, each with a Display name. Values are implicit, from IP at 0
 * to Descriptions at 6 in declaration order, so reordering the members changes their numbers.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace Seldevel.NetworkDiscovery
{
    public enum DeviceInfoColumnType
    {
        [Display(Name = "IP")] IP,
        [Display(Name = "MAC Address")]MacAddr,
        [Display(Name = "MAC Vendor")]MacVender,
        [Display(Name = "Hostname")]Hostname,
        [Display(Name = "Ping")]PingLatency,
        [Display(Name = "Protocols")]Protocols,
        [Display(Name = "Description")]Descriptions
    }
}
