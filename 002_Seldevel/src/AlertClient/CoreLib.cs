/*
 * Opens a stored squad and answers cloud lookups of special target names with discovered devices.
 * OpenSquad closes the running squad, then takes a named single-holder lock for the new one and
 * records it in the server settings. It restores the squad's sessions in parallel, then rebuilds
 * its summaries as PingEvents, filling lastEvent and pendingEvents. For the local network name,
 * the lookup traces each device found by both discoveries and picks the one fewest hops away, then
 * the fastest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using aka;
using Caching;
using ErrorReporting;
using IcmpSockets;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Remoting;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.NetworkDiscovery;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utils;

namespace AlertClient
{
	public partial class CloudConnectHost : RemotableService, IPingServer, IPingServerSettings, IDisposable
	{
		public delegate long? NullableLongProvider();

		/// <summary>
		/// Closes the running squad and runs the one given instead: its sessions' collectors (started as they were left)
		/// and its summaries.
		/// </summary>
		private async Task<OpenSquadResult> OpenSquad(string squadGuid, bool isNewlyCreated)
		{
			// A null currentSquad makes the right side null, so any non-null guid goes on to open;
			// a match returns AlreadyOpen without closing anything.
			if (squadGuid == currentSquad?.Guid.ToString())
			{
				return new OpenSquadResult
				{
					Status = OpenSquadResultStatus.AlreadyOpen
				};
			}
			try
			{
				// The close comes before the lookup, so an unknown guid leaves no squad running.
				CloseDownSquad();
				ISquad squad = persistenceStore?.SquadManager.GetSquadByGuid(squadGuid);
				if (squad == null)
				{
					return new OpenSquadResult
					{
						Status = OpenSquadResultStatus.SquadNotFound
					};
				}
				// The lock name is the prefix plus the guid, and it is created with count 1 and
				// maximum 1, so only one holder of a given squad gets through.
				if (!SessionLock.TryOpenExisting(Messages2.SquadChannelPrefix() + squadGuid, out PrimaryChannel))
				{
					PrimaryChannel = new SessionLock(1, 1, Messages2.SquadChannelPrefix() + squadGuid);
				}
				// If the lock is not granted within 200 ms, PrimaryChannel is cleared and the
				// exception is thrown, with the old squad already closed.
				if (!PrimaryChannel.Wait(200))
				{
					PrimaryChannel = null;
					throw new SessionAlreadyInUseException(Messages2.SessionInUseMessageStart() + squad.Description + Messages2.SessionInUseMessageEnd());
				}
				currentSquad = squad;
				currentSquad.IsCurrentlyRunning = true;
				currentSquad.IsNewlyCreated = isNewlyCreated;
				ServerSettings serverSettings = settingsStore.GetServerSettings();
				serverSettings.LastSquadGuid = currentSquad.Guid.ToString();
				settingsStore.SaveServerSettings(serverSettings);
				ISquadSession[] array = persistenceStore.SquadManager.GetSquadSessions(squad.DbID);
				if (array.Any())
				{
					// Sessions are restored before summaries are built because each summary entry
					// resolves its session through FindSessionById; an entry whose session is not
					// found is skipped.
					await RestoreSessionsAsync(array);
				}
				ISquadSummary[] array2 = persistenceStore.SquadManager.GetSquadSummaries(squad.DbID);
				foreach (ISquadSummary squadSummary in array2)
				{
					PingEvent ev = new PingEvent(this, squadSummary.IsAllTargets, Transport, squadSummary.Description, squadSummary.Guid.ToString());
					ev.DbID = squadSummary.DbID;
					// An all-targets summary only replaces lastEvent; it is neither queued in
					// pendingEvents nor subscribed to SummaryChanged, though it does get the
					// rename handler.
					if (squadSummary.IsAllTargets)
					{
						lastEvent = ev;
					}
					else
					{
						foreach (ISquadSummaryEntry entry in squadSummary.Entries)
						{
							CallSession session = FindSessionById(entry.SessionID);
							if (session != null)
							{
								ev.AddTarget(session, session.GetHost(entry.HostID), entry.DbID);
							}
						}
						lock (pendingEvents)
						{
							pendingEvents.Add(ev);
						}
						ev.SummaryChanged += OnSummaryChanged;
					}
					ev.SummaryRenamed += OnSummaryKeyValue;
				}
				// Listeners are told only after every summary has been rebuilt.
				statusHandlers?.Invoke(currentSquad);
				pingHandlers?.Invoke();
				return new OpenSquadResult
				{
					Status = OpenSquadResultStatus.Success
				};
			}
			catch (Exception ex) when (TraceException(ex))
			{
				// Reached when TraceException returns true; if it returns false the filter skips
				// this block and the exception propagates all the same.
				throw;
			}
		}

		private Task RestoreSessionsAsync(IEnumerable<ISquadSession> sessions)
		{
			// Every session is restored on the thread pool at once, and the task completes when
			// all of them finish, surfacing any restore failure.
			return Task.WhenAll(Enumerable.Range(0, sessions.Count()).Select(sessionIndex => Task.Run(() => RestoreSession(sessions.ElementAt(sessionIndex)))));
		}

		/// <summary>
		/// The device of the local network that answers nearest (fewest hops, then fastest); null when none answers.
		/// </summary>
		private async Task<IEnumerable<DiscoveredDeviceInfoDTO>> DiscoverLocalDevicesAsync()
		{
			IEnumerable<DiscoveredDeviceInfoDTO> devices = await clientFactory().DiscoverAsync(Messages2.LocalNetworkName());
			IEnumerable<DiscoveredDeviceInfoDTO> candidates = await clientFactory().DiscoverAsync(Messages2.AllDevicesName());
			// Only devices in the all-devices list whose address also appears in the local-network
			// list and that pass IsKnownDevice are kept.
			DiscoveredDeviceInfoDTO[] matchedDevices = candidates.Where(device => IsKnownDevice(device, devices.Select(known => known.IPString))).ToArray();
			if (!matchedDevices.Any())
			{
				return null;
			}
			string targetAddress = await ResolveFastestAddressAsync(matchedDevices, TimeSpan.FromSeconds(10.0));
			// The result is a one-element array, whose element is null if no device carries the
			// chosen address.
			return new DiscoveredDeviceInfoDTO[1] { matchedDevices.FirstOrDefault(device => device.IPString.Equals(targetAddress)) };
		}

		// A device both discoveries found that answered pings and has a hardware address.
		private bool IsKnownDevice(DiscoveredDeviceInfoDTO device, IEnumerable<string> knownAddresses)
		{
			// A NaN latency means the device gave no ping answer.
			return knownAddresses.Contains(device.IPString)
				&& !float.IsNaN(device.ResponseLatency)
				&& device.MacAddressString != Messages2.CI()
				&& !string.IsNullOrWhiteSpace(device.MacAddressString);
		}

		/// <summary>
		/// Traces each device for the time given and returns the address of the one fewest hops away, the fastest of those.
		/// </summary>
		private async Task<string> ResolveFastestAddressAsync(DiscoveredDeviceInfoDTO[] devices, TimeSpan pollDelay)
		{
			// The start time is taken before any trace is created, so the stats window covers
			// every trace.
			DateTime startTimeUtc = DateTime.UtcNow;
			Dictionary<ICollector, DiscoveredDeviceInfoDTO> collectorsByDevice = new Dictionary<ICollector, DiscoveredDeviceInfoDTO>(devices.Length);
			foreach (DiscoveredDeviceInfoDTO currentDevice in devices)
			{
				string traceGuid = GuidExtensions.NewBase32Guid();
				// Each device gets its own trace with a fresh guid and a half-second interval.
				string collectorId = await CreateNewTraceAsync(currentDevice.IPString, IPAddress.Parse(currentDevice.IPString), Messages2.DefaultTraceLabel(), Messages2.DefaultTraceLabel(), TimeSpan.FromSeconds(0.5), traceGuid, true);
				ICollector key = await GetCollectorByIDAsync(collectorId);
				collectorsByDevice[key] = currentDevice;
			}
			// A single wait covers all traces, which run together.
			await Task.Delay(pollDelay);
			IHostStatDef[] statDefs = GetAllHostStatDefs();
			statDefs = statDefs.Where(d => d.Name == HostStatDef.HopName || d.Name == StatDefinitionList.AvgName).ToArray();
			(ICollector, float, int)[] source = new (ICollector, float, int)[collectorsByDevice.Count];
			for (int i = 0; i < collectorsByDevice.Count; i++)
			{
				ICollector collector = collectorsByDevice.Keys.ElementAt(i);
				IRouteHostStats hostStats = collector.GetTraceStatsByHostIDs(new int[1] { collector.TargetHost.HostID }, startTimeUtc, DateTime.UtcNow, statDefs.Select(d => d.StatDefID).ToArray());
				hostStats.SetStatDefs(new StatDefinitionList(statDefs));
				// Missing values default to the type's maximum, and a NaN average is mapped to
				// float.MaxValue too, so a device without data sorts last.
				float floatRank = hostStats.Stats[0].GetValue<float>(statDefs.First(d => d.Name == StatDefinitionList.AvgName), float.MaxValue);
				int intRank = hostStats.Stats[0].GetValue<int>(statDefs.First(d => d.Name == HostStatDef.HopName), int.MaxValue);
				source[i] = (collector, float.IsNaN(floatRank) ? float.MaxValue : floatRank, intRank);
			}
			foreach (KeyValuePair<ICollector, DiscoveredDeviceInfoDTO> item in collectorsByDevice)
			{
				ICollector key2 = item.Key;
				// Collectors are closed before ranking; the ranking uses only values already read
				// and the collector's TargetHost.
				key2.Close(false);
			}
			// Hops decide first, then average latency: A with 3 hops and 12.5 ms loses to B with 2
			// hops and 40 ms. First needs at least one device, which DiscoverLocalDevicesAsync
			// ensures by returning early.
			return source.OrderBy(((ICollector cl, float ft, int di) dk) => dk.di)
				.ThenBy(((ICollector cl, float ft, int di) dk) => dk.ft)
				.First()
				.Item1.TargetHost.IPAddress.ToString();
		}

		/// <summary>
		/// Answers the cloud's lookup of a special target name with the devices it stands for.
		/// </summary>
		private async Task<SidekickTargetLookupResultMessage> LookupSidekickTargetAsync(SidekickTargetLookupMessage request)
		{
			IEnumerable<DiscoveredDeviceInfoDTO> found;
			// Only the local network name goes through the nearest-device path; any other name is
			// passed straight to discovery.
			if (request.SpecialName.Equals(Messages2.LocalNetworkName()))
			{
				found = await DiscoverLocalDevicesAsync();
			}
			else
			{
				found = await clientFactory().DiscoverAsync(request.SpecialName);
			}
			// A null result becomes an empty array, so the reply always carries a device list.
			DiscoveredDeviceInfoDTO[] array = found?.ToArray() ?? new DiscoveredDeviceInfoDTO[0];
			return new SidekickTargetLookupResultMessage
			{
				LndDevices = ToLndDevices(array),
				SpecialName = request.SpecialName
			};
		}
	}
}

namespace Seldevel.Controller
{
	[Obfuscation(ApplyToMembers = true)]
	public class ServerConnections : List<ServerConnection>
	{
		/// <summary>
		/// The parameterless constructor yields an empty list with no members beyond
		/// List&lt;ServerConnection&gt;.
		/// </summary>
		public ServerConnections()
		{
		}
	}
}
