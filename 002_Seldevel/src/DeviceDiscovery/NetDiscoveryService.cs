/*
 * Runs network device discovery in one of two ways. Start launches the enabled scans of a
 * DeviceScanner locally, while StartAsync asks a ping server to run discovery on a sentinel and
 * feeds the device records it pushes back into a registry. Four DiscoveryProtocol switches (subnet
 * scan, mDNS, SSDP, ARP) decide which scans run, and flipping any of them is relayed to
 * protocol-changed listeners. Both start paths create the CancellationTokenSource and
 * DeviceRegistry that Stop later cancels and discards, and results reach listeners through
 * OnResult. Listener lists are delegate fields updated without locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Annotations;
using Seldevel.Controller;

namespace DeviceDiscovery
{
	/// <summary>
	/// A named switch that starts enabled and calls its change listeners synchronously, on the
	/// setter's thread, only when IsEnabled actually flips; setting the current value again does
	/// nothing.
	/// </summary>
	public class DiscoveryProtocol
	{
		private string _name;
		private string _description;
		private Action<DiscoveryProtocol> _changed;
		private bool _isEnabled = true;

		public DiscoveryProtocol(string name, string description)
		{
			this.Name = name;
			this.Description = description;
		}

		public string Name { get => _name; private set => _name = value; }

		public string Description { get => _description; private set => _description = value; }

		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				if (_isEnabled != value)
				{
					_isEnabled = value;
					_changed?.Invoke(this);
				}
			}
		}

		public void AddChanged(Action<DiscoveryProtocol> handler)
		{
			// Combines the handler with a snapshot and publishes it with CompareExchange. If
			// another thread replaced _changed in the meantime, CompareExchange returns the newer
			// list and the loop retries from it, so no concurrent add or remove is lost.
			Action<DiscoveryProtocol> current = _changed;
			Action<DiscoveryProtocol> previous;
			do
			{
				previous = current;
				Action<DiscoveryProtocol> combined = (Action<DiscoveryProtocol>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref _changed, combined, previous);
			} while (current != previous);
		}

		public void RemoveChanged(Action<DiscoveryProtocol> handler)
		{
			Action<DiscoveryProtocol> current = _changed;
			Action<DiscoveryProtocol> previous;
			do
			{
				previous = current;
				// Delegate.Remove drops the last occurrence of the handler, leaves the list
				// unchanged if the handler was never added, and yields null when the last handler
				// is removed.
				Action<DiscoveryProtocol> remaining = (Action<DiscoveryProtocol>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref _changed, remaining, previous);
			} while (current != previous);
		}
	}

	/// <summary>
	/// A plain mutable carrier handed to result listeners through OnResult; nothing in this class
	/// checks or fills its values.
	/// </summary>
	public class ScanResultArgs
	{
		private PairSlot _key;
		private DeviceInfo _device;
		private int _index;
		private long _timestamp;

		public PairSlot Key { get => _key; set => _key = value; }

		public DeviceInfo Device { get => _device; set => _device = value; }

		public int Index { get => _index; set => _index = value; }

		public long Timestamp { get => _timestamp; set => _timestamp = value; }
	}

	public class NetworkScanner : IDisposable
	{
		/// <summary>
		/// Each protocol starts enabled; the constructor also collects them into Protocols in the
		/// order SubnetScan, Mdns, Ssdp, Arp.
		/// </summary>
		public readonly DiscoveryProtocol SubnetScan = new DiscoveryProtocol(Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_DESC);

		public readonly DiscoveryProtocol Mdns = new DiscoveryProtocol(Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_DESC);

		public readonly DiscoveryProtocol Ssdp = new DiscoveryProtocol(Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_DESC);

		public readonly DiscoveryProtocol Arp = new DiscoveryProtocol(Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_DESC);

		public readonly DiscoveryProtocol[] Protocols;
		private Action<Exception> _errorReceived;
		private Action<DiscoveryProtocol> _protocolChanged;
		private Action _stateChanged;
		private PacketRecordHandler _resultReceived;
		/// <summary>
		/// _registry and _cancellation are null until Start or StartAsync runs, and Stop resets
		/// them to null.
		/// </summary>
		private bool _isRunning;
		private DeviceRegistry _registry;
		private CancellationTokenSource _cancellation;
		private DeviceScanner _probeSet;

		/// <summary>
		/// Uses the same lock-free CompareExchange loop as DiscoveryProtocol.AddChanged, and so do
		/// the other Add and Remove pairs below.
		/// </summary>
		public void AddErrorHandler(Action<Exception> handler)
		{
			Action<Exception> current = _errorReceived;
			Action<Exception> previous;
			do
			{
				previous = current;
				Action<Exception> combined = (Action<Exception>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref _errorReceived, combined, previous);
			} while (current != previous);
		}

		public void RemoveErrorHandler(Action<Exception> handler)
		{
			Action<Exception> current = _errorReceived;
			Action<Exception> previous;
			do
			{
				previous = current;
				Action<Exception> remaining = (Action<Exception>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref _errorReceived, remaining, previous);
			} while (current != previous);
		}

		public void AddProtocolChangedHandler(Action<DiscoveryProtocol> handler)
		{
			Action<DiscoveryProtocol> current = _protocolChanged;
			Action<DiscoveryProtocol> previous;
			do
			{
				previous = current;
				Action<DiscoveryProtocol> combined = (Action<DiscoveryProtocol>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref _protocolChanged, combined, previous);
			} while (current != previous);
		}

		public void RemoveProtocolChangedHandler(Action<DiscoveryProtocol> handler)
		{
			Action<DiscoveryProtocol> current = _protocolChanged;
			Action<DiscoveryProtocol> previous;
			do
			{
				previous = current;
				Action<DiscoveryProtocol> remaining = (Action<DiscoveryProtocol>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref _protocolChanged, remaining, previous);
			} while (current != previous);
		}

		public void AddStateChangedHandler(Action handler)
		{
			Action current = _stateChanged;
			Action previous;
			do
			{
				previous = current;
				Action combined = (Action)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref _stateChanged, combined, previous);
			} while (current != previous);
		}

		public void RemoveStateChangedHandler(Action handler)
		{
			Action current = _stateChanged;
			Action previous;
			do
			{
				previous = current;
				Action remaining = (Action)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref _stateChanged, remaining, previous);
			} while (current != previous);
		}

		public void AddResultHandler(PacketRecordHandler handler)
		{
			PacketRecordHandler current = _resultReceived;
			PacketRecordHandler previous;
			do
			{
				previous = current;
				PacketRecordHandler combined = (PacketRecordHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref _resultReceived, combined, previous);
			} while (current != previous);
		}

		public void RemoveResultHandler(PacketRecordHandler handler)
		{
			PacketRecordHandler current = _resultReceived;
			PacketRecordHandler previous;
			do
			{
				previous = current;
				PacketRecordHandler remaining = (PacketRecordHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref _resultReceived, remaining, previous);
			} while (current != previous);
		}

		public bool IsRunning { get => _isRunning; private set => _isRunning = value; }

		public DeviceScanner ProbeSet { get => _probeSet; private set => _probeSet = value; }

		/// <summary>
		/// Passes the factories to the DeviceScanner unchanged and hooks OnProtocolChanged onto
		/// every protocol, so toggling any of them raises this scanner's protocol-changed
		/// listeners.
		/// </summary>
		public NetworkScanner(Func<IPingClient> pingClientFactory, Func<IProbeResults> probeResultsFactory, Func<IAddressResolver> addressResolverFactory)
		{
			this.ProbeSet = new DeviceScanner(pingClientFactory, probeResultsFactory, addressResolverFactory);
			Protocols = new DiscoveryProtocol[] { SubnetScan, Mdns, Ssdp, Arp };
			FileWatch.CollectionHelper.ForEach<DiscoveryProtocol>(Protocols, new Action<DiscoveryProtocol>(this.WatchProtocol));
		}

		/// <summary>
		/// Each factory call builds a fresh instance through the type's parameterless constructor.
		/// </summary>
		public static NetworkScanner Create<TPingClient, TProbeResults, TAddressResolver>()
			where TPingClient : IPingClient, new()
			where TProbeResults : IProbeResults, new()
			where TAddressResolver : IAddressResolver, new()
		{
			return new NetworkScanner(() => new TPingClient(), () => new TProbeResults(), () => new TAddressResolver());
		}

		private void OnProtocolChanged(DiscoveryProtocol protocol)
		{
			_protocolChanged?.Invoke(protocol);
		}

		private void OnResult(ScanResultArgs result)
		{
			_resultReceived?.Invoke(result);
		}

		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// Returns false without reporting anything when already running. If all four protocols are
		/// disabled, it reports an error to the error listeners and returns false, so Start and
		/// StartAsync then do nothing.
		/// </summary>
		private bool CanStart()
		{
			if (this.IsRunning)
			{
				return false;
			}
			if (Protocols.All(protocol => !protocol.IsEnabled))
			{
				_errorReceived?.Invoke(new Exception(aka.Messages2.cu()));
				return false;
			}
			return true;
		}

		/// <summary>
		/// When no run is active the registry is null, so this yields an empty sequence rather than
		/// null.
		/// </summary>
		public IEnumerable<DeviceInfo> GetDevices()
		{
			return this._registry?.A() ?? Enumerable.Empty<DeviceInfo>();
		}

		public async Task StartAsync(IPingServer pingServer, long sentinelId)
		{
			if (!this.CanStart())
			{
				return;
			}
			// The running state is set before the first await, so a second call made during the
			// await is rejected by CanStart.
			IsRunning = true;
			_cancellation = new CancellationTokenSource();
			_registry = new DeviceRegistry();
			_registry.A(new PacketRecordHandler(OnResult));
			_stateChanged?.Invoke();

			// The subscription is made before the first start request so data pushed right after
			// it is not missed; the filter drops records that belong to other sentinels.
			IDisposable subscription = Observable
				.FromEvent<SentinelDataHandler, ISentinelLndDeviceDataArgs>(
					handler => pingServer.SentinelLndDeviceDataReceived += handler,
					handler => pingServer.SentinelLndDeviceDataReceived -= handler)
				.Where(args => args.SentinelID == sentinelId)
				.Subscribe(args => OnDeviceData(args, sentinelId));
			// One session id is used for the whole run, shared by every refresh request and by the
			// final StopLndOnSentinel.
			string sessionId = Guid.NewGuid().ToString();
			try
			{
				await pingServer.StartLndOnSentinel(sentinelId, sessionId, this.Arp.IsEnabled, this.Ssdp.IsEnabled, this.SubnetScan.IsEnabled, this.Mdns.IsEnabled);
			}
			catch
			{
				// The cancellation callback is not registered yet at this point, so when the first
				// request fails no stop request is sent. Only the subscription is released and the
				// state is reset before the exception is rethrown.
				subscription?.Dispose();
				Stop();
				throw;
			}

			// Re-sends the start request with the current protocol flags, so toggling a protocol
			// during a run takes effect at the next refresh. Any failure other than cancellation
			// is reported and stops the scanner.
			Func<Task> refreshAsync = async () =>
			{
				try
				{
					await pingServer.StartLndOnSentinel(sentinelId, sessionId, this.Arp.IsEnabled, this.Ssdp.IsEnabled, this.SubnetScan.IsEnabled, this.Mdns.IsEnabled);
				}
				catch (Exception ex) when (!(ex is OperationCanceledException))
				{
					_errorReceived?.Invoke(ex);
					Stop();
				}
			};
			// Select calls refreshAsync on every 5-second tick, which starts the request at once.
			// The produced observables are not awaited, so a slow request can overlap the next
			// one.
			IDisposable intervalSubscription = Observable.Interval(TimeSpan.FromSeconds(5.0))
				.Select(_ => refreshAsync().ToObservable())
				.Subscribe();
			// Register takes an Action, so this async lambda runs as async void. The Cancel call
			// in Stop returns at its first await, and a failed stop request goes to the error
			// listeners instead of to Stop.
			_cancellation.Token.Register(async () =>
			{
				subscription?.Dispose();
				intervalSubscription?.Dispose();
				try
				{
					await pingServer.StopLndOnSentinel(sentinelId, sessionId);
				}
				catch (Exception ex)
				{
					_errorReceived?.Invoke(ex);
				}
			});
		}

		/// <summary>
		/// The MAC text is split on ':' and each part is parsed as hex. For example,
		/// "0A:1B:2C:3D:4E:5F" gives six bytes starting 0x0A, 0x1B, and a null or empty MAC gives
		/// null. Malformed IP or hex text makes Parse or ToByte throw.
		/// </summary>
		private void OnDeviceData(ISentinelLndDeviceDataArgs args, long sentinelId)
		{
			IPAddress address = IPAddress.Parse(args.IP);
			PhysicalAddress macAddress = string.IsNullOrEmpty(args.MacAddress)
				? null
				: new PhysicalAddress(args.MacAddress.Split(':').Select(part => Convert.ToByte(part, 16)).ToArray());
			// After Stop the registry is null, so late records are dropped. Both the new-device
			// lambda and the existing-device lambda apply the same Populate, and the second always
			// returns true.
			this._registry?.A(
				address,
				() =>
				{
					DeviceInfo device = new DeviceInfo(address);
					Populate(device, args, macAddress);
					return device;
				},
				device =>
				{
					Populate(device, args, macAddress);
					return true;
				},
				sentinelId);
		}

		/// <summary>
		/// Passes every field of the record, including a null MAC, to the device's setters, so each
		/// record updates all of them.
		/// </summary>
		private static void Populate(DeviceInfo device, ISentinelLndDeviceDataArgs args, PhysicalAddress macAddress)
		{
			device.SetDescriptionList(args.Descriptions);
			device.SetHostname(args.Hostname);
			device.SetProtocolList(args.DiscoveryProtocols);
			device.SetVendor(args.MacVendorInfo);
			device.SetMacAddress(macAddress);
			device.SetPingLatency(args.ResponseLatency);
		}

		/// <summary>
		/// The synchronous local variant: scans are launched without being awaited, and state
		/// listeners are notified after they start.
		/// </summary>
		public void Start()
		{
			if (this.CanStart())
			{
				IsRunning = true;
				_cancellation = new CancellationTokenSource();
				_registry = new DeviceRegistry();
				_registry.A(new PacketRecordHandler(OnResult));
				StartScans(_registry, _cancellation.Token);
				_stateChanged?.Invoke();
			}
		}

		public void Stop()
		{
			// IsRunning is cleared first, so a Stop reached again from a refresh error or a
			// cancellation callback returns at once. Exceptions thrown by Cancel, which include
			// exceptions from registered callbacks, are swallowed so teardown still finishes.
			if (IsRunning)
			{
				IsRunning = false;
				try
				{
					_cancellation.Cancel();
				}
				catch
				{
				}
				_cancellation = null;
				_registry.a(new PacketRecordHandler(OnResult));
				_registry.a();
				_registry = null;
				_stateChanged?.Invoke();
			}
		}

		/// <summary>
		/// Unlike GetDevices, this returns null when no run is active.
		/// </summary>
		public IEnumerable<string> GetIpAddresses()
		{
			return this._registry?.B();
		}

		private void HandleError(Exception exception)
		{
			// Cancellation, disposal and socket exceptions are left unreported; all other faults
			// go to the error listeners.
			if (!(exception is OperationCanceledException) && !(exception is ObjectDisposedException) && !(exception is System.Net.Sockets.SocketException))
			{
				_errorReceived?.Invoke(exception);
			}
		}

		/// <summary>
		/// The hostname scan always starts, and the other scans start only if their protocol is
		/// enabled. The flags are read once here, so toggling one later neither starts nor stops a
		/// local scan. Each task runs concurrently, and its faults go to HandleError through
		/// OnFault.
		/// </summary>
		private void StartScans(DeviceRegistry registry, CancellationToken cancellationToken)
		{
			FileWatch.TaskHelper.OnFault(ProbeSet.ScanHostnamesAsync(registry, cancellationToken), new Action<Exception>(HandleError));
			if (SubnetScan.IsEnabled)
			{
				FileWatch.TaskHelper.OnFault(ProbeSet.ScanSubnetAsync(registry, cancellationToken), new Action<Exception>(HandleError));
			}
			if (Mdns.IsEnabled)
			{
				FileWatch.TaskHelper.OnFault(ProbeSet.ScanZeroconfAsync(registry, cancellationToken), new Action<Exception>(HandleError));
			}
			if (Ssdp.IsEnabled)
			{
				FileWatch.TaskHelper.OnFault(ProbeSet.ScanSsdpAsync(registry, cancellationToken), new Action<Exception>(HandleError));
			}
			if (Arp.IsEnabled)
			{
				FileWatch.TaskHelper.OnFault(ProbeSet.ScanArpAsync(registry, cancellationToken), new Action<Exception>(HandleError));
			}
		}

		private void WatchProtocol(DiscoveryProtocol protocol)
		{
			protocol.AddChanged(new Action<DiscoveryProtocol>(OnProtocolChanged));
		}
	}
}
