/*
 * Represents one network host as a name, an alias, an IP address, an optional numeric host id,
 * timestamps, a database id and a thread-safe map of string attributes. One attribute, stored
 * under the key returned by aka.Messages2.eH(), doubles as the host's label through GetLabel and
 * SetLabel. Constructors accept either an IPAddress or a string that is parsed, and the overloads
 * that take a dictionary copy it into the map. Handlers for the HostNameResolvedHandler delegate
 * are added and removed with compare-and-swap loops, so concurrent calls do not drop each other's
 * changes.
 */
using System.Linq;
using System.Collections.Concurrent;
using System;
using System.Net;
using Newtonsoft.Json;
using Remoting;
using System.Collections.Generic;
using Seldevel.Model;
using Archive;
using FileWatch;


namespace AlertClient
{
    [ConstructClass((ConstructType)2)]
    public class NetworkHost : BasicHost, IHost
    {
        public long GetLastSeen()
        {
            return this.lastSeen;
        }

        public void SetLastSeen(long value)
        {
            this.lastSeen = value;
        }

        public long GetLastUpdated()
        {
            return this.lastUpdated;
        }

        public void SetLastUpdated(long value)
        {
            this.lastUpdated = value;
        }

        /// <summary>
        /// The host's id in the session's database; 0 until it is saved.
        /// </summary>
        public long GetDbId()
        {
            return this.dbId;
        }

        public void SetDbId(long value)
        {
            this.dbId = value;
        }

        /// <summary>
        /// Any HostID of 0 or above counts as present, so a host built with id 0 reports true; -1
        /// or lower means no id.
        /// </summary>
        public bool HasHostId()
        {
            bool result = this.HostID > -1;

            return result;
        }

        /// <summary>
        /// Reads the current delegate chain, combines the new handler into it and publishes the
        /// result only if the field still holds what was read. If another thread swapped the field
        /// in between, the loop retries from the newer chain so neither registration is lost. When
        /// no handler is registered yet, combining with null yields just the new handler.
        /// </summary>
        public void AddChangedHandler(HostNameResolvedHandler handler)
        {
            HostNameResolvedHandler expected;
            HostNameResolvedHandler current = this.changedHandlers;

            do
            {
                expected = current;
                HostNameResolvedHandler combined = (HostNameResolvedHandler)Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange<HostNameResolvedHandler>(ref this.changedHandlers, combined, expected);
            }
            while (current != expected);
        }

        /// <summary>
        /// Uses the same retry loop as AddChangedHandler. Removing a handler that is not registered
        /// leaves the chain as it was, and removing the last one sets the field to null.
        /// </summary>
        public void RemoveChangedHandler(HostNameResolvedHandler handler)
        {
            HostNameResolvedHandler expected;
            HostNameResolvedHandler current = this.changedHandlers;

            do
            {
                expected = current;
                HostNameResolvedHandler remaining = (HostNameResolvedHandler)Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange<HostNameResolvedHandler>(ref this.changedHandlers, remaining, expected);
            }
            while (current != expected);
        }

        public NetworkHost(string hostName, global::System.Net.IPAddress address, string aliasName = null)
        {
            this.attributes = new ConcurrentDictionary<string, string>();
            this.HostName = hostName;
            this.AliasName = (aliasName == null) ? string.Empty : aliasName;
            this.IPAddress = address;
        }

        /// <summary>
        /// IPAddress.Parse throws on a null or malformed address string, so this constructor fails
        /// instead of building a host without an address.
        /// </summary>
        public NetworkHost(string hostName, string address, string aliasName = null)
        {
            this.attributes = new ConcurrentDictionary<string, string>();
            this.HostName = hostName;

            if (aliasName == null)
            {
                aliasName = string.Empty;
            }

            this.AliasName = aliasName;
            this.IPAddress = System.Net.IPAddress.Parse(address);
        }

        /// <summary>
        /// When attributes is null or empty, the map stays the empty one created by the field
        /// initializer. This overload does not assign AliasName.
        /// </summary>
        public NetworkHost(string hostName, string address, Dictionary<string, string> attributes)
        {
            this.HostName = hostName;
            this.IPAddress = System.Net.IPAddress.Parse(address);

            if (attributes != null && attributes.Any<KeyValuePair<string, string>>())
            {
                this.attributes = new ConcurrentDictionary<string, string>(attributes);
            }
        }

        /// <summary>
        /// Reads the label key from the attribute map, so an unset label comes back as an empty
        /// string rather than null.
        /// </summary>
        public override string GetLabel()
        {
            string value = this.GetAttribute(aka.Messages2.eH());

            return value;
        }

        public override void SetLabel(string label)
        {
            this.SetAttribute(aka.Messages2.eH(), label);
        }

        public NetworkHost(int hostId, string hostName, IPAddress address, string aliasName = null)
        {
            this.attributes = new ConcurrentDictionary<string, string>();
            this.HostID = hostId;
            this.HostName = hostName;
            this.AliasName = (aliasName == null) ? string.Empty : aliasName;
            this.IPAddress = address;
        }

        public NetworkHost(int hostId, string hostName, IPAddress address, Dictionary<string, string> attributes)
        {
            this.HostID = hostId;
            this.HostName = hostName;
            this.IPAddress = address;

            if (attributes != null && attributes.Any<KeyValuePair<string, string>>())
            {
                this.attributes = new ConcurrentDictionary<string, string>(attributes);
            }
        }

        /// <summary>
        /// other must not be null, because its IPAddress is read directly before the comparison.
        /// </summary>
        public bool IsSameAddressAs(NetworkHost other)
        {
            bool result = AddressComparer.AreSame(this.IPAddress, other.IPAddress);

            return result;
        }

        public bool MatchesAddress(IPAddress address)
        {
            bool result = AddressComparer.AreSame(this.IPAddress, address);

            return result;
        }

        /// <summary>
        /// The update callback ignores the existing value and returns the new one, so setting an
        /// existing key always overwrites it.
        /// </summary>
        public void SetAttribute(string key, string value)
        {
            this.attributes.AddOrUpdate(key, value, (string existingKey, string existingValue) => value);
        }

        /// <summary>
        /// A missing key and a key stored with a null value both come back as an empty string.
        /// </summary>
        public string GetAttribute(string key)
        {
            string value;

            this.attributes.TryGetValue(key, out value);

            if (value == null)
            {
                value = string.Empty;
            }

            return value;
        }

        private string SerializeAttributes()
        {
            string result = JsonConvert.SerializeObject(this.attributes);

            return result;
        }

        /// <summary>
        /// If the map holds nothing, or only the label key, the alias is returned; for example
        /// {label: "x"} gives AliasName. Adding one more key, such as {label: "x", os: "y"},
        /// switches the result to a JSON object that includes both entries, the label among them.
        /// </summary>
        public string ToInfoString()
        {
            string result;

            if (!this.HasAttributes())
            {
                result = this.AliasName;
            }
            else
            {
                result = this.SerializeAttributes();
            }

            return result;
        }

        /// <summary>
        /// Counts only keys other than the label key. The filter delegate is created on the first
        /// call and kept in a static field, so later calls reuse it.
        /// </summary>
        public bool HasAttributes()
        {
            Func<KeyValuePair<string, string>, bool> func;

            if ((func = NetworkHost.AliasKeyFilter.CachedFilter) == null)
            {
                func = (NetworkHost.AliasKeyFilter.CachedFilter = new Func<KeyValuePair<string, string>, bool>(NetworkHost.AliasKeyFilter.Instance.IsNotLocalKey));
            }

            bool result = this.attributes.Any<KeyValuePair<string, string>>(func);

            return result;
        }

        private long lastSeen;

        private long lastUpdated;

        private long dbId;

        private HostNameResolvedHandler changedHandlers;

        /// <summary>
        /// This initializer gives the dictionary-taking constructors an empty map when they skip
        /// the copy, so GetAttribute and SetAttribute never see a null field.
        /// </summary>
        private ConcurrentDictionary<string, string> attributes = new ConcurrentDictionary<string, string>();

        [Serializable]
        private sealed class AliasKeyFilter
        {
            internal bool IsNotLocalKey(KeyValuePair<string, string> pair)
            {
                bool result = pair.Key != aka.Messages2.eH();

                return result;
            }

            public static readonly NetworkHost.AliasKeyFilter Instance = new NetworkHost.AliasKeyFilter();

            /// <summary>
            /// Starts as null and is filled on the first HasAttributes call.
            /// </summary>
            public static Func<KeyValuePair<string, string>, bool> CachedFilter;
        }
    }
}
