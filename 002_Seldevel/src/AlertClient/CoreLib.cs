using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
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

		private sealed class SessionIndexClosure
		{
			public int SessionIndex;

			public SessionBatchClosure Host;

			public SessionIndexClosure()
			{
			}

			internal void ApplySessionAtIndex()
			{
				Host.Owner.RestoreSession(Host.Sessions.ElementAt(SessionIndex));
			}
		}

		[CompilerGenerated]
		[StructLayout(LayoutKind.Auto)]
		private struct OpenSquadStateMachine : IAsyncStateMachine
		{
			public int state;

			public AsyncTaskMethodBuilder<OpenSquadResult> builder;

			public string squadGuid;

			public CloudConnectHost host;

			public bool isNewlyCreated;

			private ISquad squad;

			private TaskAwaiter closeAwaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = state;
				CloudConnectHost owner = host;
				OpenSquadResult result;
				try
				{
					if (num == 0 || squadGuid != owner.currentSquad?.Guid.ToString())
					{
						try
						{
							TaskAwaiter awaiter = default(TaskAwaiter);
							bool sessionsPending = false;
							if (num != 0)
							{
								owner.CloseDownSquad();
								squad = owner.persistenceStore.SquadManager.GetSquadByGuid(squadGuid);
								if (squad != null)
								{
									owner.currentSquad = squad;
									owner.currentSquad.IsCurrentlyRunning = true;
									owner.currentSquad.IsNewlyCreated = isNewlyCreated;
									ServerSettings serverSettings = CloudConnectHost.SettingsStore().GetServerSettings();
									serverSettings.LastSquadGuid = owner.currentSquad.Guid.ToString();
									CloudConnectHost.SettingsStore().SaveServerSettings(serverSettings);
									if (!SessionLock.TryOpenExisting(Messages2.SquadChannelPrefix() + squadGuid, out owner.PrimaryChannel))
									{
										owner.PrimaryChannel = new SessionLock(1, 1, Messages2.SquadChannelPrefix() + squadGuid);
									}
									if (!owner.PrimaryChannel.Wait(200))
									{
										owner.PrimaryChannel = null;
										throw new SessionAlreadyInUseException(Messages2.SessionInUseMessageStart() + squad.Description + Messages2.SessionInUseMessageEnd());
									}
									ISquadSession[] array = owner.persistenceStore.SquadManager.GetSquadSessions(squad.DbID);
									if (array.Any())
									{
										awaiter = owner.RestoreSessionsAsync(array).GetAwaiter();
										if (!awaiter.IsCompleted)
										{
											int num2 = (state = 0);
											num = num2;
											closeAwaiter = awaiter;
											builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
											return;
										}
										sessionsPending = true;
									}
								}
							}
							else
							{
								awaiter = closeAwaiter;
								closeAwaiter = default(TaskAwaiter);
								int num3 = (state = -1);
								num = num3;
								sessionsPending = true;
							}
							if (squad == null)
							{
								result = new OpenSquadResult
								{
									Status = OpenSquadResultStatus.SquadNotFound
								};
							}
							else
							{
								if (sessionsPending)
								{
									awaiter.GetResult();
								}
								ISquadSummary[] array2 = owner.persistenceStore.SquadManager.GetSquadSummaries(squad.DbID);
								foreach (ISquadSummary squadSummary in array2)
								{
									PingEvent ev = new PingEvent(owner, squadSummary.IsAllTargets, owner.Transport, squadSummary.Description, squadSummary.Guid.ToString());
									ev.SetDbId(squadSummary.DbID);
									if (squadSummary.IsAllTargets)
									{
										owner.lastEvent = ev;
									}
									else
									{
										foreach (ISquadSummaryEntry entry in squadSummary.Entries)
										{
											CallSession session = owner.FindSessionById(entry.SessionID);
											if (session != null)
											{
												ev.AddTarget(session, session.GetHost(entry.HostID), entry.DbID);
											}
										}
										lock (owner.pendingEvents)
										{
											owner.pendingEvents.Add(ev);
										}
										ev.AddSummaryChanged(new SummaryChangedHandler(owner.OnSummaryChanged));
									}
									ev.AddKeyValueChanged(new KeyValueHandler(owner.OnSummaryKeyValue));
								}
								owner.statusHandlers?.Invoke(owner.currentSquad);
								owner.pingHandlers?.Invoke();
								result = new OpenSquadResult
								{
									Status = OpenSquadResultStatus.Success
								};
							}
						}
						catch when (owner.TraceException())
						{
							throw;
						}
					}
					else
					{
						result = new OpenSquadResult
						{
							Status = OpenSquadResultStatus.AlreadyOpen
						};
					}
				}
				catch (Exception exception)
				{
					state = -2;
					builder.SetException(exception);
					return;
				}
				state = -2;
				builder.SetResult(result);
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		private sealed class DiscoveryFilterClosure
		{
			public CloudConnectHost Host;

			public IEnumerable<DiscoveredDeviceInfoDTO> devices;

			public string targetAddress;

			public DiscoveryFilterClosure()
			{
			}

			internal bool IsKnownDevice(DiscoveredDeviceInfoDTO device)
			{
				return Host.IsKnownDevice(device, devices.Select((DiscoveredDeviceInfoDTO known) => known.IPString));
			}

			internal bool HasTargetAddress(DiscoveredDeviceInfoDTO device)
			{
				return device.IPString.Equals(targetAddress);
			}
		}

		[CompilerGenerated]
		[StructLayout(LayoutKind.Auto)]
		private struct DiscoverDevicesStateMachine : IAsyncStateMachine
		{
			public int state;

			public AsyncTaskMethodBuilder<IEnumerable<DiscoveredDeviceInfoDTO>> builder;

			public CloudConnectHost host;

			private DiscoveryFilterClosure filterClosure;

			private DiscoveredDeviceInfoDTO[] matchedDevices;

			private TaskAwaiter<IEnumerable<DiscoveredDeviceInfoDTO>> devicesAwaiter;

			private TaskAwaiter<string> addressAwaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = state;
				CloudConnectHost owner = host;
				IEnumerable<DiscoveredDeviceInfoDTO> result;
				try
				{
					TaskAwaiter<string> awaiter2 = default(TaskAwaiter<string>);
					bool hasMatches = true;
					if (num != 2)
					{
						TaskAwaiter<IEnumerable<DiscoveredDeviceInfoDTO>> awaiter;
						if (num != 1)
						{
							if (num != 0)
							{
								filterClosure = new DiscoveryFilterClosure();
								filterClosure.Host = host;
								awaiter = owner.clientFactory().DiscoverAsync(Messages2.LocalNetworkName()).GetAwaiter();
								if (!awaiter.IsCompleted)
								{
									int num2 = (state = 0);
									num = num2;
									devicesAwaiter = awaiter;
									builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
									return;
								}
							}
							else
							{
								awaiter = devicesAwaiter;
								devicesAwaiter = default(TaskAwaiter<IEnumerable<DiscoveredDeviceInfoDTO>>);
								state = (num = -1);
							}
							IEnumerable<DiscoveredDeviceInfoDTO> knownDevices = awaiter.GetResult();
							filterClosure.devices = knownDevices;
							awaiter = owner.clientFactory().DiscoverAsync(Messages2.AllDevicesName()).GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								int num3 = (state = 1);
								num = num3;
								devicesAwaiter = awaiter;
								builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
								return;
							}
						}
						else
						{
							awaiter = devicesAwaiter;
							devicesAwaiter = default(TaskAwaiter<IEnumerable<DiscoveredDeviceInfoDTO>>);
							state = (num = -1);
						}
						IEnumerable<DiscoveredDeviceInfoDTO> candidates = awaiter.GetResult();
						matchedDevices = candidates.Where(filterClosure.IsKnownDevice).ToArray();
						hasMatches = matchedDevices.Any();
						if (hasMatches)
						{
							awaiter2 = owner.ResolveFastestAddressAsync(matchedDevices, TimeSpan.FromSeconds(10.0)).GetAwaiter();
							if (!awaiter2.IsCompleted)
							{
								int num4 = (state = 2);
								num = num4;
								addressAwaiter = awaiter2;
								builder.AwaitUnsafeOnCompleted(ref awaiter2, ref this);
								return;
							}
						}
					}
					else
					{
						awaiter2 = addressAwaiter;
						addressAwaiter = default(TaskAwaiter<string>);
						state = (num = -1);
					}
					if (hasMatches)
					{
						string address = awaiter2.GetResult();
						filterClosure.targetAddress = address;
						DiscoveredDeviceInfoDTO discoveredDeviceInfoDTO = matchedDevices.FirstOrDefault(filterClosure.HasTargetAddress);
						result = new DiscoveredDeviceInfoDTO[1] { discoveredDeviceInfoDTO };
					}
					else
					{
						result = null;
					}
				}
				catch (Exception exception)
				{
					state = -2;
					filterClosure = null;
					matchedDevices = null;
					builder.SetException(exception);
					return;
				}
				state = -2;
				filterClosure = null;
				matchedDevices = null;
				builder.SetResult(result);
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		[CompilerGenerated]
		[StructLayout(LayoutKind.Auto)]
		private struct ResolveTraceStatsStateMachine : IAsyncStateMachine
		{
			public int state;

			public AsyncTaskMethodBuilder<string> builder;

			public DiscoveredDeviceInfoDTO[] devices;

			public CloudConnectHost host;

			public TimeSpan pollDelay;

			private DateTime startTimeUtc;

			private Dictionary<ICollector, DiscoveredDeviceInfoDTO> collectorsByDevice;

			private DiscoveredDeviceInfoDTO[] deviceArray;

			private int deviceIndex;

			private DiscoveredDeviceInfoDTO currentDevice;

			private TaskAwaiter<string> traceIdAwaiter;

			private TaskAwaiter<ICollector> collectorAwaiter;

			private TaskAwaiter delayAwaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = state;
				CloudConnectHost owner = host;
				string result;
				try
				{
					TaskAwaiter awaiter3;
					if (num != 2)
					{
						if (num != 0 && num != 1)
						{
							startTimeUtc = DateTime.UtcNow;
							collectorsByDevice = new Dictionary<ICollector, DiscoveredDeviceInfoDTO>(devices.Length);
							deviceArray = devices;
							deviceIndex = 0;
						}
						while (deviceIndex < deviceArray.Length)
						{
							TaskAwaiter<string> awaiter;
							TaskAwaiter<ICollector> awaiter2;
							if (num != 1)
							{
								if (num != 0)
								{
									currentDevice = deviceArray[deviceIndex];
									string traceGuid = GuidExtensions.NewBase32Guid();
									awaiter = owner.CreateNewTraceAsync(currentDevice.IPString, IPAddress.Parse(currentDevice.IPString), Messages2.DefaultTraceLabel(), Messages2.DefaultTraceLabel(), TimeSpan.FromSeconds(0.5), traceGuid, true).GetAwaiter();
									if (!awaiter.IsCompleted)
									{
										int num2 = (state = 0);
										num = num2;
										traceIdAwaiter = awaiter;
										builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
										return;
									}
								}
								else
								{
									awaiter = traceIdAwaiter;
									traceIdAwaiter = default(TaskAwaiter<string>);
									int num3 = (state = -1);
									num = num3;
								}
								string collectorId = awaiter.GetResult();
								awaiter2 = owner.GetCollectorByIDAsync(collectorId).GetAwaiter();
								if (!awaiter2.IsCompleted)
								{
									int num4 = (state = 1);
									num = num4;
									collectorAwaiter = awaiter2;
									builder.AwaitUnsafeOnCompleted(ref awaiter2, ref this);
									return;
								}
							}
							else
							{
								awaiter2 = collectorAwaiter;
								collectorAwaiter = default(TaskAwaiter<ICollector>);
								int num5 = (state = -1);
								num = num5;
							}
							ICollector key = awaiter2.GetResult();
							collectorsByDevice[key] = currentDevice;
							currentDevice = null;
							deviceIndex++;
						}
						deviceArray = null;
						awaiter3 = Task.Delay(pollDelay).GetAwaiter();
						if (!awaiter3.IsCompleted)
						{
							int num6 = (state = 2);
							num = num6;
							delayAwaiter = awaiter3;
							builder.AwaitUnsafeOnCompleted(ref awaiter3, ref this);
							return;
						}
					}
					else
					{
						awaiter3 = delayAwaiter;
						delayAwaiter = default(TaskAwaiter);
						int num7 = (state = -1);
						num = num7;
					}
					awaiter3.GetResult();
					IHostStatDef[] statDefs = owner.GetAllHostStatDefs();
					statDefs = statDefs.Where(DelegateCache.UriSelector.IsIncludedStat).ToArray();
					(ICollector, float, int)[] source = new (ICollector, float, int)[collectorsByDevice.Count];
					for (int i = 0; i < collectorsByDevice.Count; i++)
					{
						ICollector collector = collectorsByDevice.Keys.ElementAt(i);
						IRouteHostStats hostStats = collector.GetTraceStatsByHostIDs(new int[1] { collector.TargetHost.HostID }, startTimeUtc, DateTime.UtcNow, statDefs.Select(DelegateCache.UriSelector.GetStatDefId).ToArray());
						hostStats.SetStatDefs(new StatDefinitionList(statDefs));
						float floatRank = hostStats.Stats[0].GetValue<float>(statDefs.First(DelegateCache.UriSelector.IsFloatRankStat), 0f);
						int intRank = hostStats.Stats[0].GetValue<int>(statDefs.First(DelegateCache.UriSelector.IsIntRankStat), 0);
						source[i] = (collector, floatRank, intRank);
					}
					foreach (KeyValuePair<ICollector, DiscoveredDeviceInfoDTO> item in collectorsByDevice)
					{
						ICollector key2 = item.Key;
						key2.Close(false);
					}
					result = source.OrderBy(((ICollector cl, float ft, int di) dk) => dk.di)
						.ThenBy(((ICollector cl, float ft, int di) dk) => dk.ft)
						.First()
						.Item1.TargetHost.IPAddress.ToString();
				}
				catch (Exception exception)
				{
					state = -2;
					collectorsByDevice = null;
					builder.SetException(exception);
					return;
				}
				state = -2;
				collectorsByDevice = null;
				builder.SetResult(result);
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		[CompilerGenerated]
		[StructLayout(LayoutKind.Auto)]
		private struct SidekickTargetLookupStateMachine : IAsyncStateMachine
		{
			public int state;

			public AsyncTaskMethodBuilder<SidekickTargetLookupResultMessage> builder;

			public SidekickTargetLookupMessage request;

			public CloudConnectHost host;

			private TaskAwaiter<IEnumerable<DiscoveredDeviceInfoDTO>> devicesAwaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = state;
				CloudConnectHost owner = host;
				SidekickTargetLookupResultMessage result;
				try
				{
					TaskAwaiter<IEnumerable<DiscoveredDeviceInfoDTO>> awaiter;
					if (num != 0 && num != 1)
					{
						int awaitState;
						if (request.SpecialName.Equals(Messages2.LocalNetworkName()))
						{
							awaiter = owner.DiscoverLocalDevicesAsync().GetAwaiter();
							awaitState = 0;
						}
						else
						{
							awaiter = owner.clientFactory().DiscoverAsync(request.SpecialName).GetAwaiter();
							awaitState = 1;
						}
						if (!awaiter.IsCompleted)
						{
							int num2 = (state = awaitState);
							num = num2;
							devicesAwaiter = awaiter;
							builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					else
					{
						awaiter = devicesAwaiter;
						devicesAwaiter = default(TaskAwaiter<IEnumerable<DiscoveredDeviceInfoDTO>>);
						int num3 = (state = -1);
						num = num3;
					}
					IEnumerable<DiscoveredDeviceInfoDTO> found = awaiter.GetResult();
					DiscoveredDeviceInfoDTO[] array = found.ToArray();
					result = new SidekickTargetLookupResultMessage
					{
						LndDevices = owner.ToLndDevices(array),
						SpecialName = request.SpecialName
					};
				}
				catch (Exception exception)
				{
					state = -2;
					builder.SetException(exception);
					return;
				}
				state = -2;
				builder.SetResult(result);
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}
	}
}

namespace Seldevel.Controller
{
	[Obfuscation(ApplyToMembers = true)]
	public class ServerConnections : List<ServerConnection>
	{
		public ServerConnections()
		{
		}
	}
}
