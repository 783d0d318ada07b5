/*
 * Holds what is known about one network device, identified by its IP address, and notifies
 * listeners when any detail changes. Each Set method stores a new value only when it differs from
 * the current one. It then rebuilds any joined display string and raises the matching event. The
 * event accessors add and remove handlers with a compare-and-swap loop, so subscribers on
 * different threads do not overwrite each other. GetColumnValue, GetColumnTexts and ToString all
 * read the same fields, so their text follows whatever the last Set call stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using aka;
using Seldevel.NetworkDiscovery;

namespace DeviceDiscovery
{
    public class DeviceInfo
    {
        /// <summary>
        /// The address text is built once here; with a null address both fields stay null, because
        /// the null-conditional skips ToString.
        /// </summary>
        public DeviceInfo(IPAddress ipaddr)
        {
            ip = ipaddr;
            ipstr = ipaddr?.ToString();
        }

        readonly IPAddress ip;
        readonly string ipstr;
        /// <summary>
        /// Text fields start empty rather than null, so GetColumnTexts can call Replace on them
        /// before any Set method has run.
        /// </summary>
        string vendor = string.Empty;
        string hostname = string.Empty;
        string macaddr = string.Empty;
        /// <summary>
        /// Stays null until SetMacAddress receives a non-null address; macaddr holds its formatted
        /// text.
        /// </summary>
        PhysicalAddress physaddr;
        /// <summary>
        /// NaN means no latency has been recorded; GetColumnTexts shows it as Messages2.F() instead
        /// of a number.
        /// </summary>
        float ping = float.NaN;
        /// <summary>
        /// The arrays start null; protocalstr and descriptions hold their joined forms and are
        /// rebuilt only inside the matching Set method.
        /// </summary>
        string[] protocols;
        string protocalstr = string.Empty;
        string[] descriptionsarr;
        string descriptions = string.Empty;

        /// <summary>
        /// Backing delegates for the public events; each is invoked on the thread that calls the
        /// matching Set method, after the new value is stored.
        /// </summary>
        Action macchanged;
        Action vendChanged;
        Action pingchanged;
        Action protochanged;
        Action descriptChanged;
        Action hostnamechanged;

        /// <summary>
        /// Returns one comparable value per column: strings for the text columns and the boxed
        /// float for latency. Any other column type falls through to
        /// FileWatch.AddressComparer.ToNumber applied to the address.
        /// </summary>
        public IComparable GetColumnValue(DeviceInfoColumnType colname) => colname switch
        {
            DeviceInfoColumnType.Descriptions => Descriptions,
            DeviceInfoColumnType.Hostname => Hostname,
            DeviceInfoColumnType.MacAddr => MacAddressText,
            DeviceInfoColumnType.MacVender => Vendor,
            DeviceInfoColumnType.PingLatency => PingLatency,
            DeviceInfoColumnType.Protocols => Protocols,
            _ => (IComparable)FileWatch.AddressComparer.ToNumber(IPAddress),
        };

        public IPAddress IPAddress => ip;

        public string IPAddressText => ipstr;

        public string Vendor => vendor;

        /// <summary>
        /// Uses ordinal string equality, so setting the same text again raises no event.
        /// </summary>
        public void SetVendor(string name)
        {
            if (vendor != name)
            {
                vendor = name;
                vendChanged?.Invoke();
            }
        }

        /// <summary>
        /// Snapshots the delegate, builds the combined list and swaps it in only if the field still
        /// holds the snapshot. If another thread changed the field in the meantime, CompareExchange
        /// returns the newer value and the loop retries with it, so no handler is lost.
        /// </summary>
        public event Action VendorChanged
        {
            add
            {
                Action handler = vendChanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref vendChanged, value2, handler2);
                }
                while (handler != handler2);
            }
            // Same retry loop using Delegate.Remove; removing a handler that was never added
            // leaves the list unchanged.
            remove
            {
                Action handler = vendChanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref vendChanged, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        public string MacAddressText => macaddr;

        /// <summary>
        /// Same compare-and-swap accessors as VendorChanged, applied to macchanged.
        /// </summary>
        public event Action MacAddressChanged
        {
            add
            {
                Action handler = macchanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref macchanged, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                Action handler = macchanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref macchanged, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        public PhysicalAddress MacAddress => physaddr;
        /// <summary>
        /// A null argument is ignored, so the MAC can be set but never cleared.
        /// PhysicalAddress.Equals compares bytes, so an equal address in a new object raises no
        /// event.
        /// </summary>
        public void SetMacAddress(PhysicalAddress pAddr)
        {
            if (physaddr == null || !physaddr.Equals(pAddr))
            {
                if (pAddr != null)
                {
                    physaddr = pAddr;
                    // Each byte is formatted with the Messages2.iF() format and the parts are
                    // joined with the Messages2.BE() separator, so a six-byte address yields six
                    // parts.
                    macaddr = string.Join(Messages2.BE(),
                        physaddr.GetAddressBytes().Select(b => b.ToString(Messages2.iF())));
                    macchanged?.Invoke();
                }
            }
        }

        public string Hostname => hostname;

        /// <summary>
        /// The early return keeps a repeated name from raising HostnameChanged.
        /// </summary>
        public void SetHostname(string name)
        {
            if (hostname == name)
                return;

            hostname = name;
            hostnamechanged?.Invoke();
        }

        public event Action HostnameChanged
        {
            add
            {
                Action handler = hostnamechanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref hostnamechanged, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                Action handler = hostnamechanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref hostnamechanged, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        public float PingLatency => ping;

        /// <summary>
        /// NaN never equals itself, so passing NaN again counts as a change and raises the event;
        /// any other repeated value does not.
        /// </summary>
        public void SetPingLatency(float miliseconds)
        {
            if (ping != miliseconds)
            {
                ping = miliseconds;
                pingchanged?.Invoke();
            }
        }

        public event Action PingLatencyChanged
        {
            add
            {
                Action handler = pingchanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref pingchanged, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                Action handler = pingchanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref pingchanged, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        public string[] ProtocolList => protocols;

        /// <summary>
        /// Compares array references, not contents. A new array with the same entries still
        /// rebuilds protocalstr and raises ProtocolsChanged, while editing the stored array in
        /// place changes nothing here.
        /// </summary>
        public void SetProtocolList(string[] allProtos)
        {
            if (protocols != allProtos)
            {
                protocols = allProtos;
                protocalstr = string.Join(Messages2.cV(), protocols);
                protochanged?.Invoke();
            }
        }

        public string Protocols => protocalstr;

        public event Action ProtocolsChanged
        {
            add
            {
                Action handler = protochanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref protochanged, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                Action handler = protochanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref protochanged, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        public string[] DescriptionList => descriptionsarr;

        public void SetDescriptionList(string[] allTheDescription)
        {
            // A null argument is skipped, so descriptions can be replaced but not cleared; as with
            // protocols, equality is checked by reference.
            if (descriptionsarr != allTheDescription && allTheDescription != null)
            {
                descriptionsarr = allTheDescription;
                // Joins with Messages2.cv(), which is a different call from the Messages2.cV()
                // used for protocols; the two names differ only in case.
                descriptions = string.Join(Messages2.cv(), descriptionsarr);
                descriptChanged?.Invoke();
            }
        }

        public string Descriptions => descriptions;

        public event Action DescriptionsChanged
        {
            add
            {
                Action handler = descriptChanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref descriptChanged, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                Action handler = descriptChanged;
                Action handler2;
                do
                {
                    handler2 = handler;
                    Action value2 = (Action)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref descriptChanged, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Builds one row of display text in a fixed order: IP, MAC, vendor, protocols,
        /// descriptions, hostname, latency. Every text column has each Messages2.i() occurrence
        /// replaced by Messages2.F().
        /// </summary>
        public IEnumerable<string> GetColumnTexts()
        {
            var row = new List<string>();

            row.Add(IPAddressText.Replace(Messages2.i(), Messages2.F()));
            row.Add(MacAddressText.Replace(Messages2.i(), Messages2.F()));
            row.Add(Vendor.Replace(Messages2.i(), Messages2.F()));
            row.Add(Protocols.Replace(Messages2.i(), Messages2.F()));
            row.Add(Descriptions.Replace(Messages2.i(), Messages2.F()));
            row.Add(Hostname.Replace(Messages2.i(), Messages2.F()));

            // Latency is formatted with the invariant culture, so 12.5f becomes "12.5" on every
            // locale; NaN gives Messages2.F() instead.
            string pstr = (float.IsNaN(PingLatency) ? Messages2.F() : PingLatency.ToString(CultureInfo.InvariantCulture));
            row.Add(pstr);

            return row;
        }

        /// <summary>
        /// Passes seven values to the Messages2.cW() format in this order; latency goes in as the
        /// raw float, so its text follows the current culture.
        /// </summary>
        public override string ToString() => string.Format(Messages2.cW(), IPAddressText, Protocols, MacAddressText, Vendor, Hostname, PingLatency, Descriptions);
    }
}
