/*
 * Discovers devices on the local network through separate scanning loops: probe-table (ARP)
 * entries, reverse hostname lookup, SSDP, mDNS/Zeroconf and a ping sweep. All of them write to a
 * shared DeviceRegistry. Each scan follows one pattern: a dataflow block produces results, and a
 * consumer loop waits on either available output or a task that completes when the token is
 * cancelled. Each result goes to the registry's A together with a factory that builds a new
 * DeviceInfo and an updater that reports whether an existing entry changed. ARP vendor names
 * depend on the Matcher set by LoadVendorDatabase; until it is set, the vendor lookup yields
 * string.Empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using FileWatch;
using MacAddressVendorLookup;
using SsdpRadar;
using Seldevel.NetworkDiscovery;
using Zeroconf;

namespace DeviceDiscovery
{
    public class DeviceScanner
    {
        #region DiscoverArp

        /// <summary>
        /// Static, so it is shared by every DeviceScanner; the first LoadVendorDatabase call
        /// creates it, and later calls that find it non-null await the same task instead of reading
        /// the vendor data again.
        /// </summary>
        private static TaskCompletionSource<AddressMatcher> _addressMatcher;

        /// <summary>
        /// Per-instance reference to the loaded matcher, read by the ARP scan; null until
        /// LoadVendorDatabase on this instance has awaited the shared task.
        /// </summary>
        private AddressMatcher _addressMatcher2;

        /// <summary>
        /// Receives load failures, scan exceptions not filtered by HandleCommonErrors, and is also
        /// handed to ScanSources.A by the subnet scan.
        /// </summary>
        public Action<Exception> OnError;

        /// <summary>
        /// The ping factory is handed to ScanSources.A on each subnet pass, the probe factory is
        /// called once per ARP pass, and the resolver factory once per ScanHostnamesAsync call,
        /// with that resolver disposed when the call ends.
        /// </summary>
        private Func<IPingClient> _pingClientFactory;
        private Func<IProbeResults> _probeResultsFactory;
        private Func<IAddressResolver> _resolverFactory;

        /// <summary>
        /// Requires LoadVendorDatabase to have been called at least once; before that the static
        /// source is null and reading Task throws NullReferenceException.
        /// </summary>
        public Task<AddressMatcher> MatcherTask
        {
            get { return _addressMatcher.Task; }
        }

        public AddressMatcher Matcher
        {
            get { return _addressMatcher2; }
            set { _addressMatcher2 = value; }
        }

        public DeviceScanner(Func<IPingClient> pingClientFactory, Func<IProbeResults> probeResultsFactory, Func<IAddressResolver> resolverFactory)
        {
            _pingClientFactory = pingClientFactory;
            _probeResultsFactory = probeResultsFactory;
            _resolverFactory = resolverFactory;
        }

        /// <summary>
        /// Being async void, callers cannot await it; completion is observed through MatcherTask or
        /// Matcher, and failure only through OnError.
        /// </summary>
        public async void LoadVendorDatabase()
        {
            try
            {
                if (_addressMatcher == null)
                {
                    // Assigned before the first await, so a call that starts while loading is in
                    // progress sees a non-null source and waits on the same task.
                    _addressMatcher = new TaskCompletionSource<AddressMatcher>();
                    var reader = new MacVendorBinaryReader();
                    using (var stream = await ManufBinResource.GetStream())
                    {
                        await reader.Init(stream);
                        _addressMatcher.TrySetResult(new AddressMatcher(reader));
                    }
                }

                // Both the loading call and every later call reach Matcher through the task, so
                // instances that did no loading still get the shared matcher.
                var instance = await _addressMatcher.Task;
                Matcher = instance;
            }
            catch (Exception ex)
            {
                // Faulting the source lets other waiters see the failure; the field stays set, so
                // later calls re-await the faulted task and report the error again rather than
                // retrying the load.
                _addressMatcher?.TrySetException(ex);
                OnError?.Invoke(ex);
                return;
            }
        }

        /// <summary>
        /// Cancellation, disposed-object and socket exceptions are swallowed as normal during
        /// shutdown or network loss; anything else is forwarded to OnError.
        /// </summary>
        private void HandleCommonErrors(Exception ex)
        {
            if (ex is OperationCanceledException || ex is ObjectDisposedException ||
                ex is SocketException)
            {
                // ignore
                return;
            }

            this.OnError?.Invoke(ex);
        }

        public async Task ScanArpAsync(DeviceRegistry iProgress, CancellationToken token)
        {
            // Completed by the token registration so the consumer's WhenAny stops waiting at once
            // on cancellation, since OutputAvailableAsync is not given the token.
            var taskCancelledSource = new TaskCompletionSource<object>();
            using (token.Register(() => taskCancelledSource.TrySetCanceled()))
            {
                while (!token.IsCancellationRequested)
                {
                    // A fresh buffer per pass; the producer completes it in finally so the
                    // consumer sees the end of the pass even when GetEntries throws.
                    var buffer = new BufferBlock<HostAddressPair>();
                    // If the token is already cancelled, Task.Run never runs the delegate and the
                    // buffer is never completed, but the consumer still leaves through the
                    // cancellation task.
                    TaskHelper.OnFault(Task.Run(() =>
                    {
                        try
                        {
                            var probeResults = _probeResultsFactory();
                            var entries = probeResults.GetEntries();
                            foreach (var entry in entries)
                            {
                                buffer.Post(entry);
                            }
                        }
                        finally
                        {
                            buffer.Complete();
                        }
                    }, token), HandleCommonErrors);

                    while (!token.IsCancellationRequested)
                    {
                        var available = buffer.OutputAvailableAsync();
                        // Cancellation returns from the whole method, not just the current pass.
                        if (await Task.WhenAny(available, taskCancelledSource.Task) == taskCancelledSource.Task)
                            return;
                        // False means the buffer is completed and drained, ending this pass so the
                        // outer loop can pause and probe again.
                        if (!await available)
                            break;
                        var result = await buffer.ReceiveAsync();
                        // Entries for either of the two addresses parsed from aka.Messages2 are
                        // never recorded.
                        if (result.Address.Equals(_gatewayIp) || result.Address.Equals(_gatewayIp2))
                            continue;
                        // Computed once outside the lambdas so the factory and updater compare and
                        // store the same vendor string.
                        var vendor = VendorNames.A(Matcher?.FindInfo(result.MacAddress)?.Organization ?? string.Empty);
                        iProgress.A(result.Address, () =>
                        {
                            var entry = new DeviceInfo(result.Address);
                            entry.SetProtocolList(new[] { StringConstants.PROTO_ARP_NAME });
                            entry.SetMacAddress(result.MacAddress);
                            entry.SetVendor(vendor);
                            return entry;
                        }, (ie) =>
                        {
                            // Returns true only on a real change; e.g. an entry listing only SSDP
                            // with no MAC gains ARP and the MAC and returns true, while the same
                            // data on the next pass returns false.
                            bool updated = false;
                            if (!ie.ProtocolList.Contains(StringConstants.PROTO_ARP_NAME))
                            {
                                ie.SetProtocolList(CollectionHelper.Append(ie.ProtocolList, StringConstants.PROTO_ARP_NAME));
                                updated = true;
                            }
                            if (ie.MacAddress == null || !ie.MacAddress.Equals(result.MacAddress))
                            {
                                ie.SetMacAddress(result.MacAddress);
                                updated = true;
                            }
                            if (ie.Vendor != vendor)
                            {
                                ie.SetVendor(vendor);
                                updated = true;
                            }
                            return updated;
                        }, 0);
                    }
                    // Checked before the pause so a cancelled scan does not wait another second.
                    if (token.IsCancellationRequested)
                        break;
                    await Task.Delay(1000);
                }
            }
        }

        #endregion DiscoverArp

        #region ResolveHostnames

        public async Task ScanHostnamesAsync(DeviceRegistry iProgress, CancellationToken token)
        {
            var taskCancelledSource = new TaskCompletionSource<object>();
            using (token.Register(() => taskCancelledSource.TrySetCanceled()))
            using (var resolver = _resolverFactory())
            {
                // Up to 50 lookups run at once with EnsureOrdered off, so one slow address does
                // not hold back others; a null or empty name list gives a null hostname.
                var lookup = new TransformBlock<DeviceInfo, Tuple<DeviceInfo, string>>(device =>
                {
                    var names = resolver.ResolveAddresses(device.IPAddress, false);
                    var hostname = names?.FirstOrDefault();
                    return Tuple.Create(device, hostname);
                }, new ExecutionDataflowBlockOptions
                {
                    MaxDegreeOfParallelism = 50,
                    CancellationToken = token,
                    EnsureOrdered = false
                });

                // Only events whose Key is PairSlot.Secondary queue a lookup, and posting stops
                // once the token is cancelled.
                PacketRecordHandler handler = (args) =>
                {
                    if (args.Key == PairSlot.Secondary && !token.IsCancellationRequested)
                        lookup.Post(args.Device);
                };
                // The same handler instance is passed to iProgress.a after the loop.
                iProgress.A(handler);

                // The lookup block is never completed here, so this loop runs until the token is
                // cancelled.
                while (!token.IsCancellationRequested)
                {
                    var available = lookup.OutputAvailableAsync();
                    if (await Task.WhenAny(available, taskCancelledSource.Task) == taskCancelledSource.Task)
                        return;
                    if (!await available)
                        break;
                    // The synchronous Receive does not block because OutputAvailableAsync has just
                    // reported an item.
                    var result = lookup.Receive();
                    var device = result.Item1;
                    var hostname = result.Item2;
                    // Empty names are dropped; the call passes null instead of a factory, giving
                    // only an updater that writes the hostname when it differs.
                    if (!string.IsNullOrEmpty(hostname))
                    {
                        iProgress.A(device.IPAddress, null, (ie) =>
                        {
                            if (ie.Hostname != hostname)
                            {
                                ie.SetHostname(hostname);
                                return true;
                            }
                            return false;
                        }, 0);
                    }
                }

                iProgress.a(handler);
            }
        }

        #endregion ResolveHostnames

        #region DiscoverSsdp

        /// <summary>
        /// Parsed once when the type initializes; used only by the ARP scan to skip these two
        /// addresses.
        /// </summary>
        private static readonly IPAddress _gatewayIp = IPAddress.Parse(aka.Messages2.ct());
        private static readonly IPAddress _gatewayIp2 = IPAddress.Parse(aka.Messages2.cU());

        public async Task ScanSsdpAsync(DeviceRegistry iProgress, CancellationToken token)
        {
            var taskCancelledSource = new TaskCompletionSource<object>();
            using (token.Register(() => taskCancelledSource.TrySetCanceled()))
            {
                while (!token.IsCancellationRequested)
                {
                    // Each pass streams results until the returned source completes, then the
                    // outer loop pauses one second and starts a new stream.
                    var bufferSsdp = FinderService.StreamDevices(5, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(6500), token);
                    while (!token.IsCancellationRequested)
                    {
                        var available = bufferSsdp.OutputAvailableAsync();
                        if (await Task.WhenAny(available, taskCancelledSource.Task) == taskCancelledSource.Task)
                            return;
                        if (!await available)
                            break;
                        var result = await bufferSsdp.ReceiveAsync();
                        // Falls back to the Server value when no description info is attached to
                        // the response.
                        var friendlyName = result.Info?.FriendlyName ?? result.Server;
                        iProgress.A(result.RemoteEndPoint, () =>
                        {
                            var entry = new DeviceInfo(result.RemoteEndPoint);
                            entry.SetProtocolList(new[] { StringConstants.PROTO_SSDP_NAME });
                            entry.SetDescriptionList(new[] { friendlyName });
                            return entry;
                        }, (ie) =>
                        {
                            // The SSDP tag and the friendly name are each appended only when
                            // absent, with the description list created if null; e.g. a name seen
                            // twice returns true the first time and false the second.
                            bool updated = false;
                            if (!ie.ProtocolList.Contains(StringConstants.PROTO_SSDP_NAME))
                            {
                                ie.SetProtocolList(CollectionHelper.Append(ie.ProtocolList, StringConstants.PROTO_SSDP_NAME));
                                updated = true;
                            }
                            if (ie.DescriptionList == null)
                            {
                                ie.SetDescriptionList(new[] { friendlyName });
                                updated = true;
                            }
                            else
                            {
                                if (!ie.DescriptionList.Contains(friendlyName))
                                {
                                    ie.SetDescriptionList(CollectionHelper.Append(ie.DescriptionList, friendlyName));
                                    updated = true;
                                }
                            }
                            return updated;
                        }, 0);
                    }
                    if (token.IsCancellationRequested)
                        break;
                    await Task.Delay(1000);
                }
            }
        }

        #endregion DiscoverSsdp

        #region DiscoverMdns

        public async Task ScanZeroconfAsync(DeviceRegistry iProgress, CancellationToken token)
        {
            var taskCancelledSource = new TaskCompletionSource<object>();
            using (token.Register(() => taskCancelledSource.TrySetCanceled()))
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        try
                        {
                            var bufferMdns =
                                new BufferBlock<IZeroconfHost>();
                            // Browse faults are routed through HandleCommonErrors; cancellation
                            // during browsing returns immediately.
                            var domainsTask = TaskHelper.OnFault(
                                ZeroconfResolver.BrowseDomainsAsync(TimeSpan.FromMilliseconds(500), 1, 2000, null, token), HandleCommonErrors);
                            if (await Task.WhenAny(domainsTask, taskCancelledSource.Task) == taskCancelledSource.Task)
                                return;
                            List<string> protocols = new List<string>();
                            var domains = await domainsTask;
                            // This plain Exception is not among the types caught below, so after
                            // the finally block's pause it escapes the method and stops the mDNS
                            // loop.
                            if (domains == null)
                                throw new Exception(aka.Messages2.ie());
                            // The keys of the browse result are the service names collected for
                            // resolution.
                            foreach (var serviceName in domains)
                            {
                                try
                                {
                                    protocols.Add(serviceName.Key);
                                }
                                catch
                                {
                                }
                            }
                            // Hosts are posted to the buffer as they are resolved, and resolve
                            // faults are discarded by the empty handler.
                            var resolveTask = TaskHelper.OnFault(ZeroconfResolver
                                .ResolveAsync(protocols, TimeSpan.FromSeconds(2), 1, 2000, (IZeroconfHost result) =>
                                {
                                    bufferMdns.Post(result);
                                }, token), (Exception ex) => { });
                            // The continuation runs however resolution ends, so the buffer is
                            // always completed and the consumer loop reaches its break.
                            TaskHelper.OnFault(resolveTask.ContinueWith(task =>
                            {
                                bufferMdns.Complete();
                            }), HandleCommonErrors);
                            while (!token.IsCancellationRequested)
                            {
                                var available = bufferMdns.OutputAvailableAsync();
                                if (await Task.WhenAny(available, taskCancelledSource.Task) == taskCancelledSource.Task)
                                    return;
                                if (!await available)
                                    break;
                                var result = await bufferMdns.ReceiveAsync();

                                // Tries the host's IPAddress first, then its Id; if neither
                                // parses, TryParse leaves outIp null and the host is skipped.
                                if (!IPAddress.TryParse(result.IPAddress, out IPAddress outIp))
                                    IPAddress.TryParse(result.Id, out outIp);
                                if (outIp != null)
                                {
                                    iProgress.A(outIp, () =>
                                    {
                                        var entry = new DeviceInfo(outIp);
                                        entry.SetProtocolList(new[] { StringConstants.PROTO_MDNS_NAME });
                                        entry.SetDescriptionList(new[] { result.DisplayName });
                                        return entry;
                                    }, (ie) =>
                                    {
                                        bool updated = false;
                                        if (!ie.ProtocolList.Contains(StringConstants.PROTO_MDNS_NAME))
                                        {
                                            ie.SetProtocolList(CollectionHelper.Append(ie.ProtocolList, StringConstants.PROTO_MDNS_NAME));
                                            updated = true;
                                        }
                                        if (ie.DescriptionList == null)
                                        {
                                            ie.SetDescriptionList(new[] { result.DisplayName });
                                            updated = true;
                                        }
                                        else
                                        {
                                            if (!ie.DescriptionList.Contains(result.DisplayName))
                                            {
                                                ie.SetDescriptionList(CollectionHelper.Append(ie.DescriptionList, result.DisplayName));
                                                updated = true;
                                            }
                                        }
                                        return updated;
                                    }, 0);
                                }
                            }
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        catch (SocketException)
                        {
                        }
                        catch (ArgumentNullException)
                        {
                        }
                    }
                    finally
                    {
                        // Pauses after every pass, including ones that threw a caught exception,
                        // but not once cancellation is requested.
                        if (!token.IsCancellationRequested)
                            await Task.Delay(1000);
                    }
                }
            }
        }

        #endregion DiscoverMdns

        #region SubnetScan

        public async Task ScanSubnetAsync(DeviceRegistry iProgress, CancellationToken token)
        {
            var taskCancelledSource = new TaskCompletionSource<object>();
            using (token.Register(() => taskCancelledSource.TrySetCanceled()))
            {
                while (!token.IsCancellationRequested)
                {
                    // A new source from ScanSources.A is consumed each pass until it completes.
                    var buffer = ScanSources.A(_pingClientFactory, OnError, token);

                    while (!token.IsCancellationRequested)
                    {
                        var available = buffer.OutputAvailableAsync();
                        if (await Task.WhenAny(available, taskCancelledSource.Task) == taskCancelledSource.Task)
                            return;
                        if (!await available)
                            break;
                        var result = await buffer.ReceiveAsync();
                        // Timed-out replies carry no usable latency or responder, so they are
                        // ignored.
                        if (result.IsTimedOut)
                            continue;
                        // The latency in milliseconds goes through MathUtil.A with 2 and is
                        // narrowed to float, and is captured once for both lambdas.
                        float time = (float)MathUtil.A(result.Latency.TotalMilliseconds, 2);
                        iProgress.A(result.ResponseAddress, () =>
                        {
                            var entry = new DeviceInfo(result.ResponseAddress);
                            entry.SetPingLatency(time);
                            entry.SetProtocolList(new[] { StringConstants.PROTO_SUBNET_SCAN_NAME });
                            return entry;
                        }, (ie) =>
                        {
                            // Always returns true because the latency is rewritten on every reply,
                            // even when it is unchanged.
                            if (!ie.ProtocolList.Contains(StringConstants.PROTO_SUBNET_SCAN_NAME))
                            {
                                ie.SetProtocolList(CollectionHelper.Append(ie.ProtocolList, StringConstants.PROTO_SUBNET_SCAN_NAME));
                            }
                            ie.SetPingLatency(time);
                            return true;
                        }, 0);
                    }
                    // Checked before the pause so a cancelled scan does not wait another second.
                    if (token.IsCancellationRequested)
                        break;
                    await Task.Delay(1000);
                }
            }
        }

        #endregion SubnetScan
    }
}
