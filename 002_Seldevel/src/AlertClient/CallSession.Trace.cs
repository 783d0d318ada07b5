using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using aka;
using Caching;
using DeviceDiscovery;
using ErrorReporting;
using Events;
using IcmpSockets;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Utils;
using Utils;

namespace AlertClient
{
	public partial class CallSession
	{
		// One ICMP engine for every collector of the process: two engines would take each other's replies.
		private static readonly Lazy<PacketEngine> sharedEngine = new Lazy<PacketEngine>(() =>
		{
			PacketEngine engine = new PacketEngine();
			engine.Start();
			return engine;
		});

		private readonly ConcurrentDictionary<string, TraceInProgress> tracesInProgress = new ConcurrentDictionary<string, TraceInProgress>();
		private readonly object routeLock = new object();
		private CancellationTokenSource tracing;
		private IPacketGenerator generator;
		private IPacketGeneratorSettings generatorSettings;
		private bool ownsGenerator;
		private CachedEntry currentRoute;
		private int targetHop;
		private DateTime lastTargetResolve;

		/// <summary>
		/// Resolves the target's name and the hosts' names.
		/// </summary>
		public IDnsResolver NameResolver { get; set; } = new DnsResolver();

		private void StartTracing()
		{
			PacketGenInfo info = HubConfiguration.PacketGenInfoList.FirstOrDefault(i => string.Equals(i.ID, ApplicationSettings.PingTypeID, StringComparison.OrdinalIgnoreCase));
			IPacketGenerator created = info?.CreateGenerator?.Invoke(info);
			ownsGenerator = created != null;
			generator = created ?? sharedEngine.Value;
			generatorSettings = ownsGenerator ? ApplicationSettings.PacketGenSettings : null;
			generator.PacketCompleted += OnPacketCompleted;
			if (ownsGenerator)
				generator.Start();
			tracing = new CancellationTokenSource();
			CancellationToken token = tracing.Token;
			Task.Run(() => RunTraces(token));
		}

		private void StopTracing()
		{
			tracing?.Cancel();
			tracesInProgress.Clear();
			if (generator == null)
				return;
			generator.PacketCompleted -= OnPacketCompleted;
			if (ownsGenerator)
				generator.Stop();
			generator = null;
		}

		/// <summary>
		/// Sends a trace every trace interval (without waiting for the one before to finish) until stopped.
		/// </summary>
		private async Task RunTraces(CancellationToken token)
		{
			bool startsTrace = true;
			while (!token.IsCancellationRequested)
			{
				// whole milliseconds, as the storage keeps it
				DateTime started = Clock.UtcNow.ToUnixTime().FromUnixTime();
				try
				{
					if (TargetHost == null || IsTargetResolveDue())
						ResolveTarget();
				}
				catch (Exception ex) when (ex is AddressResolutionException || ex is SocketException)
				{
					UINotice?.Invoke(string.Format(Messages2.TargetNotResolved(), OriginalTarget, ex.Message));
					if (TargetHost == null)
					{
						Pause();
						return;
					}
				}

				try
				{
					SendTrace(started, startsTrace);
					startsTrace = false;
					TimeSpan wait = started + traceInterval - Clock.UtcNow;
					await Task.Delay(wait > TimeSpan.Zero ? wait : TimeSpan.Zero, token);
				}
				catch (OperationCanceledException)
				{
					return;
				}
				catch (Exception ex)
				{
					// a trace stopped while it was sent (its packet generator stopped) is not paused for it
					if (!token.IsCancellationRequested)
					{
						UINotice?.Invoke(string.Format(Messages2.TraceNotSent(), OriginalTarget, ex.Message));
						Pause();
					}
					return;
				}
			}
		}

		private void ResolveTarget()
		{
			TargetResolver target = TargetResolver.A(OriginalTarget, false);
			IPAddress address = AddressResolver.Resolve(NameResolver, target);
			lastTargetResolve = Clock.UtcNow;
			NetworkHost previous = Hosts.TargetHost;
			if (previous != null && previous.MatchesAddress(address))
				return;
			SetTarget(address, target.StaticIPAddress.Equals(IPAddress.None) ? target.HostName : null);
			currentRoute = null;
			targetHop = 0;
			if (previous != null && settings.GetServerSettings().DynamicDnsSettings.CreateComment)
				UpdateComment(new Comment(Clock.UtcNow, string.Format(Messages2.TargetAddressChanged(), OriginalTarget, previous.IPAddress, address)), CommentAction.Create);
		}

		// In dynamic DNS mode a target given by name is resolved again every refresh interval.
		private bool IsTargetResolveDue()
		{
			if (PersistenceInterface.GetDynamicDnsMode() != DynamicDnsMode.Auto || !TargetResolver.A(OriginalTarget, false).StaticIPAddress.Equals(IPAddress.None))
				return false;
			return Clock.UtcNow - lastTargetResolve >= TimeSpan.FromMinutes(settings.GetServerSettings().DynamicDnsSettings.RefreshIntervalMinutes);
		}

		/// <summary>
		/// Probes hops 1 to the target's hop (all hops up to the maximum while it is not known), or the target alone when only
		/// the final hop is traced and the route is known.
		/// </summary>
		private void SendTrace(DateTime started, bool startsTrace)
		{
			CollectorSettings engine = ApplicationSettings;
			bool finalHopOnly = !IsTracingFullRoute && currentRoute != null;
			int probes = finalHopOnly ? 1 : (targetHop > 0 ? targetHop : engine.MaxHops);
			TraceInProgress trace = new TraceInProgress(Guid.NewGuid().ToString("N"), started, startsTrace, finalHopOnly, probes);
			tracesInProgress[trace.Tag] = trace;
			IPAddress address = TargetHost.IPAddress;
			generator?.SendPackets(Enumerable.Range(1, probes).Select(hop => new PacketInformation(CollectorID, started, address, engine.NetworkInterface,
				(ushort)(finalHopOnly ? engine.MaxHops : hop), engine.PacketSize, engine.Timeout, traceInterval, engine.TosDSCPHeaderByte, engine.GetCargoValue(), finalHopOnly, trace.Tag)
			{
				AllowFragmentation = engine.AllowPacketFragmentation,
				GeneratorSettings = generatorSettings
			}).ToArray());
		}

		private void OnPacketCompleted(object sender, PacketInformation packet)
		{
			if (packet.CollectorID != CollectorID || packet.Tag == null || !tracesInProgress.TryGetValue(packet.Tag, out TraceInProgress trace) || !trace.Add(packet))
				return;
			if (!tracesInProgress.TryRemove(trace.Tag, out _))
				return;
			try
			{
				CompleteTrace(trace);
			}
			catch (Exception ex)
			{
				UINotice?.Invoke(ex.Message);
			}
		}

		/// <summary>
		/// Makes the sample set of a finished trace: its route (a new one when the hops changed) and each hop's latency.
		/// </summary>
		private void CompleteTrace(TraceInProgress trace)
		{
			PacketInformation[] results = trace.Results.OrderBy(p => p.Hop).ToArray();
			NetworkHost target = Hosts.TargetHost;
			RouteHosts hops = new RouteHosts();
			TimedEntry sample;
			bool changed;
			lock (routeLock)
			{
				Dictionary<ushort, float> latencies = new Dictionary<ushort, float>();
				if (trace.FinalHopOnly)
				{
					// The other hops are in the sample set without a measure.
					foreach (KeyValuePair<ushort, NetworkHost> hop in currentRoute.Hops)
					{
						hops.Add(hop.Key, hop.Value);
						latencies[hop.Key] = FloatComparer.Missing;
					}
					latencies[(ushort)hops.Count] = LatencyOf(results[0]);
				}
				else
				{
					// The route ends where the target answered; when it did not, after the last hop that did. A target known at a hop
					// where its probe went unanswered (no other host answering in its place) lost that answer: it stays at its hop.
					PacketInformation answer = results.FirstOrDefault(p => target.MatchesAddress(p.ReplyAddress));
					if (!(answer?.Hop <= targetHop))
						answer = results.FirstOrDefault(p => p.Hop == targetHop && p.ReplyAddress == null) ?? answer;
					ushort last = (ushort)(answer?.Hop ?? (results.LastOrDefault(p => p.ReplyAddress != null)?.Hop ?? 0) + 1);
					targetHop = answer?.Hop ?? 0;
					for (ushort slot = 1; slot < last; slot++)
					{
						hops.Add(slot, HostAt(slot, results[slot - 1].ReplyAddress));
						latencies[slot] = LatencyOf(results[slot - 1]);
					}
					hops.Add(last, target);
					latencies[last] = answer == null ? FloatComparer.Loss : LatencyOf(answer);
				}

				// A new route is stored first: a stored session gives it its id, else it takes the next id of the routes in memory.
				CachedEntry route = SampleSet.SampleStore.FindBySameHosts(hops);
				if (route == null)
				{
					route = new CachedEntry { Hops = hops, Hash = hops.GetHash(), IsStable = true };
					PersistenceInterface.RecordHop(route, SampleSet, Hosts);
					if (route.Id == 0)
						SampleSet.SampleStore.Add(route);
					else
						SampleSet.SampleStore.TryAdd(route);
				}
				lock (PinnedRoutes)
				{
					PinnedRoutes.Clear();
					PinnedRoutes.Add(route);
				}
				changed = route != currentRoute;
				currentRoute = route;

				sample = new TimedEntry(trace.StartsTrace, trace.Started, traceInterval, route);
				foreach (KeyValuePair<ushort, float> latency in latencies)
					sample.Hosts[latency.Key] = latency.Value;
				sample.IsPinned = true;
				using (SampleSet.BeginOperation(Messages2.AddSampleSet()))
					SampleSet.Timeline.TryInsert(sample);
			}
			PersistenceInterface.AddSample(sample, SampleSet, Hosts);

			int[] routeHosts = sample.Entry.Hops.GetHostIDs();
			string signature = changed ? string.Join(",", routeHosts) : null;
			foreach (int hostId in routeHosts.Distinct())
			{
				TraceEventData args = new TraceEventData { CollectorId = CollectorID, HostID = hostId, TraceDate = trace.Started, RouteHosts = routeHosts, RouteSignature = signature };
				TraceHopEvent?.Invoke(args);
				if (hostEvents.TryGetValue(hostId, out HostEvents events))
					events.RaiseTraceHop(args);
			}
			TraceCompleteEvent?.Invoke(new TraceEventData { CollectorId = CollectorID, HostID = target.HostID, TraceDate = trace.Started, RouteHosts = routeHosts, RouteSignature = signature });
		}

		/// <summary>
		/// The host that answered at the hop; a hop without an answer keeps the host it had on the route (else it is empty).
		/// </summary>
		private NetworkHost HostAt(ushort slot, IPAddress address)
		{
			if (address == null)
			{
				NetworkHost previous = null;
				if (currentRoute != null && currentRoute.Hops.TryGetValue(slot, out previous) && previous != Hosts.TargetHost)
					return previous;
				return Hosts.EmptyHost;
			}
			NetworkHost host = Hosts.FindByAddress(address);
			if (host == null)
			{
				host = Hosts.AddHost(address);
				PersistenceInterface.RecordEvent(host, SampleSet, Hosts);
				ResolveHostName(host);
			}
			return host;
		}

		private static float LatencyOf(PacketInformation probe)
		{
			if (!probe.IsParticipating)
				return FloatComparer.Missing;
			return probe.IsTimeout ? FloatComparer.Loss : probe.Latency;
		}

		/// <summary>
		/// Looks the host's name up by reverse DNS, in the background.
		/// </summary>
		private void ResolveHostName(NetworkHost host)
		{
			Task.Run(() =>
			{
				string name = NameResolver.ReverseLookup(host.IPAddress, true).FirstOrDefault();
				if (!string.IsNullOrEmpty(name) && name != host.HostName)
				{
					host.HostName = name;
					OnHostNameChanged(host);
				}
			});
		}

		/// <summary>
		/// The probes of one trace and their results as they come in.
		/// </summary>
		private class TraceInProgress
		{
			private readonly int expected;

			public TraceInProgress(string tag, DateTime started, bool startsTrace, bool finalHopOnly, int expected)
			{
				Tag = tag;
				Started = started;
				StartsTrace = startsTrace;
				FinalHopOnly = finalHopOnly;
				this.expected = expected;
			}

			public string Tag { get; }
			public DateTime Started { get; }
			public bool StartsTrace { get; }
			public bool FinalHopOnly { get; }
			public List<PacketInformation> Results { get; } = new List<PacketInformation>();

			/// <summary>
			/// Keeps the result; true when it is the last one.
			/// </summary>
			public bool Add(PacketInformation result)
			{
				lock (Results)
				{
					Results.Add(result);
					return Results.Count == expected;
				}
			}
		}
	}
}
