/*
 * Keeps a set of default ping targets as hosts in one named summary on the ping server.
 * RefreshTargetsAsync closes every collector in that summary, then starts one background task per
 * default definition; each task may swap the target text for a value from a finder, creates a
 * trace, adds it to the summary and tags the host with the definition's index. ResolveTargetsAsync
 * reads those tags back to fill a copy of the definitions with session and web IDs. Finders get
 * their data by sending a sidekick command with a unique token and awaiting a completion source
 * that the server's completion event resolves; pending tokens are shared state guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caching;
using ErrorReporting;
using Events;
using FileWatch;

using Newtonsoft.Json;

namespace App.Metrics
{
	public class SidekickTargetService
	{
		private const string SummaryName = "Sidekick Targets";
		private const string TargetIdKey = "SidekickTargetID";

		private readonly Seldevel.Controller.IPingServer _server;
		private readonly IDnsResolver _dnsResolver;
		private readonly Seldevel.Sidekick.SidekickTargetDefinition[] _defaultTargets;

		/// <summary>
		/// Keyed by special OriginalTarget values; when a definition's OriginalTarget equals a key,
		/// the function's result replaces it as the address to trace.
		/// </summary>
		private Dictionary<string, Func<Task<string>>> _targetFinders;

		private object _pendingLock = new object();
		/// <summary>
		/// Maps the token sent with each command to the source its caller awaits; entries are added
		/// in _FindOnlineWebAddressAsync and removed when the matching completion event arrives.
		/// </summary>
		private Dictionary<string, TaskCompletionSource<string>> _pendingResults = new Dictionary<string, TaskCompletionSource<string>>();

		public SidekickTargetService( Seldevel.Controller.IPingServer server, IDnsResolver dnsResolver, Seldevel.Sidekick.SidekickTargetDefinition[] defTargets = null )
		{
			// The array is kept by reference, so the Description write in RefreshTargetsAsync
			// changes the passed or catalog array itself.
			_defaultTargets = defTargets ?? TargetCatalog.DefaultTargets;

			_server = server;
			// Subscribed before any command can be sent, so every reply can be routed into
			// _pendingResults.
			_server.SidekickCommandCompletedEvent += OnSidekickCommandCompleted;
			_dnsResolver = dnsResolver;

			_targetFinders = new Dictionary<string, Func<Task<string>>>
			{
				{ aka.Messages2.Cg(), _FetchFirstSettingTargetAsync },
				{ aka.Messages2.CH(), _FetchSecondSettingTargetAsync },
				{ aka.Messages2.Ch(), _DiscoverNearestTargetAsync }
			};
		}

		/// <summary>
		/// Finds the summary by name among all summary details, then loads the full object by its
		/// unique ID; returns null when no summary has that name.
		/// </summary>
		private Seldevel.Model.ISummary FindDefaultSummary()
		{
			var defSummaryNames = _server.GetAllSummaryDetails();
			var defSummaryName = defSummaryNames.FirstOrDefault( s => s.Name == aka.Messages2.HS() );
			return defSummaryName == null ? null : _server.FindSummaryByUniqueID( defSummaryName.UniqueID );
		}

		public async Task<Seldevel.Sidekick.SidekickTargetDefinition[]> ResolveTargetsAsync()
		{
			var defSummary = FindDefaultSummary();
			if ( defSummary == null )
			{
				return new Seldevel.Sidekick.SidekickTargetDefinition[0];
			}

			// The JSON round trip makes a deep copy, so filling in IDs leaves _defaultTargets
			// unchanged. Hosts whose tag does not parse or falls outside the array are skipped:
			// with 5 definitions, tag "2" fills tmp[2] and tag "7" is ignored.
			var tmp = JsonConvert.DeserializeObject<Seldevel.Sidekick.SidekickTargetDefinition[]>( JsonConvert.SerializeObject( _defaultTargets ) );
			foreach ( var sumItem in defSummary.Hosts )
			{
				var hostCol = await _server.GetCollectorByIDAsync( sumItem.CollectorID );
				var hostIDStr = hostCol.GetCustomValue( sumItem.HostID, aka.Messages2.Hs() );
				if ( int.TryParse( hostIDStr, out int index ) )
				{
					if ( ( index >= 0 ) && ( index < tmp.Length ) )
					{
						var target = tmp[index];
						// The web ID joins the collector's session ID and the host ID with a
						// separator.
						target.WebTargetID = hostCol.SessionID + aka.Messages2.Gh() + sumItem.HostID.ToString();
						target.SessionID = hostCol.SessionID;
						target.OriginalTarget = hostCol.OriginalTarget;
					}
				}
			}
			return tmp;
		}

		public async Task RefreshTargetsAsync()
		{
			var defSummary = FindDefaultSummary();
			if ( defSummary == null )
			{
				defSummary = _server.CreateNewSummary( aka.Messages2.HS() );
			}

			// Delete all the traces
			var sumItems = defSummary.Hosts.ToArray();
			for ( int i = 0; i < sumItems.Length; i++ )
			{
				var sumItem = sumItems[i];
				var col = await _server.GetCollectorByIDAsync( sumItem.CollectorID );
				col.Close( false );
			}
			sumItems = null;	// Need to delete all traces here b/f creating the new default targets in case one of them
			//	is the same as an old one. 


			// Now create default targets
			for ( int i = 0; i < _defaultTargets.Length; i++ )
			{
				var os = string.Copy( _defaultTargets[i].OriginalTarget );
				var da = string.Copy( _defaultTargets[i].Label );
				// A for loop variable is shared by every closure, so without this copy each task
				// could see the final value, _defaultTargets.Length.
				var tmp = i; // Save it b/c we will most likely not be using it after we launch the Task. 
				// The tasks are not awaited. RefreshTargetsAsync returns as soon as they start,
				// before any trace exists, and exceptions thrown inside them do not reach the
				// caller.
				_ = Task.Run( async () =>
				{
					string target = os;
					if ( _targetFinders.ContainsKey( target ) )
					{
						target = await _targetFinders[target]();
					}

					// A null or empty target creates no trace; for the discovery finder, the
					// definition's Description is set instead.
					if ( !string.IsNullOrEmpty( target ) )
					{
						Seldevel.Controller.ICollector col = await _EnsureTargetByAsync( target, da );
						// The index stored on the host is what ResolveTargetsAsync later parses to
						// map hosts back to definitions.
						col.SetCustomValue( col.TargetHost.HostID, aka.Messages2.Hs(), tmp.ToString() );
					}
					else if ( os == aka.Messages2.Ch() )
					{
						_defaultTargets[tmp].Description = aka.Messages2.mK();
					}
				} );
			}
		}

		//
		//
		//

		private async Task<string> _FindNearestIPAddressAsync( Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO[] networkDiscoveryDevices, TimeSpan realPingTime )
		{
			// Traces every device at a half-second interval, waits realPingTime, then reads
			// response time and hop count gathered since startTime.
			var TIMEOUT = realPingTime;

			// Invoke the ping
			var startTime = DateTime.UtcNow;
			var colDevMap = new Dictionary<Seldevel.Controller.ICollector, Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO>( networkDiscoveryDevices.Length );
			foreach ( var dev in networkDiscoveryDevices )
			{
				var colID = await _server.CreateNewTraceAsync( dev.IPString,
					System.Net.IPAddress.Parse( dev.IPString ),
					aka.Messages2.F(),
					aka.Messages2.F(),
					TimeSpan.FromSeconds( .5 ),
					null,
					true
				);

				var col = await _server.GetCollectorByIDAsync( colID );
				colDevMap[col] = dev;
			}
			networkDiscoveryDevices = null;

			// Pause; we're pinging devices on any layer so they don't always respond. Wait for good data to get back from any last-longest ping. 
			await Task.Delay( TIMEOUT );

			// Filter on hop count
			var hsd = _server.GetAllHostStatDefs()
				.Where( d => d.Name == aka.Messages2.aO() || d.Name == aka.Messages2.eN() )
				.ToArray();
			// Missing stats default to MaxValue and NaN times become MaxValue, so unmeasured
			// devices sort last.
			var cherryArray = new (Seldevel.Controller.ICollector, float, int)[colDevMap.Count];
			for ( int i = 0; i < colDevMap.Count; i++ )
			{
				// Key order stays stable because the dictionary is not changed during the loop.
				var col = colDevMap.Keys.ElementAt( i );
				var route = col.GetTraceStatsByHostIDs(
					new int[] { col.TargetHost.HostID },
					startTime,
					DateTime.UtcNow,
					hsd.Select( d => d.StatDefID ).ToArray() );
				route.SetStatDefs( new StatDefinitionList( hsd ) );
				var responseTime = route.Stats[0].GetValue<float>( hsd.First( d => d.Name == aka.Messages2.aO() ), float.MaxValue );
				var numHops = route.Stats[0].GetValue<int>( hsd.First( d => d.Name == aka.Messages2.eN() ), int.MaxValue );
				cherryArray[i] = (col, float.IsNaN( responseTime ) ? float.MaxValue : responseTime, numHops);
			}

			// All probe collectors are closed before the choice; only the winner's IP text is
			// returned.
			foreach ( var col in colDevMap.Keys )
			{
				col.Close( false );
			}
			// Fewest hops wins and response time breaks ties: (3 hops, 12 ms) beats both (3, 20)
			// and (4, 1).
			var bestTarget = cherryArray.OrderBy( data => data.Item3 ).ThenBy( data => data.Item2 ).First().Item1;

			return bestTarget.TargetHost.IPAddress.ToString();
		}

		//
		//
		//

		private async Task<string> _DiscoverNearestTargetAsync()
		{
			// Both the exclusion list and the discovered devices come back as JSON replies to
			// sidekick commands.
			var excludedAddresses = await _FetchExcludedAddressesAsync();
			var devices = ( await _DiscoverNetwork() )
				.Where( dev => _IsCandidateDevice( dev, excludedAddresses ) )
				.ToArray();
			if ( !devices.Any() )
			{
				// Returns aka.Messages2.F() when no device qualifies.
				return aka.Messages2.F();
			}

			var val = await _FindNearestIPAddressAsync( devices, TimeSpan.FromSeconds( 10 ) );
			return val;
		}

		/// <summary>
		/// A device qualifies when it is not excluded (a null list excludes nothing), has a
		/// measured latency, and has a non-blank MAC that is not the one rejected value.
		/// </summary>
		private bool _IsCandidateDevice( Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO dev, IEnumerable<string> excludedAddresses )
		{
			return ( excludedAddresses == null || !excludedAddresses.Contains( dev.IPString ) )
				&& !float.IsNaN( dev.ResponseLatency )
				&& dev.MacAddressString != aka.Messages2.CI()
				&& !string.IsNullOrWhiteSpace( dev.MacAddressString );
		}

		private async Task<List<string>> _FetchExcludedAddressesAsync()
		{
			var jsonIPAddresses = await _FindOnlineWebAddressAsync( aka.Messages2.Ht() );
			var ips = JsonConvert.DeserializeObject<List<string>>( jsonIPAddresses );
			return ips;
		}

		private async Task<IEnumerable<Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO>> _DiscoverNetwork()
		{
			var json = await _FindOnlineWebAddressAsync( aka.Messages2.HT() );
			var devices = JsonConvert.DeserializeObject<IEnumerable<Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO>>( json );
			return devices;
		}

		private async Task<string> _FetchFirstSettingTargetAsync()
		{
			// The reply is a single JSON key/value pair, and only its Value is used as the target.
			var things = JsonConvert.DeserializeObject<KeyValuePair<string, string>>( await _FindOnlineWebAddressAsync( aka.Messages2.Cg() ) );
			var ip = things.Value;
			return ip;
		}

		private async Task<string> _FetchSecondSettingTargetAsync()
		{
			var things = JsonConvert.DeserializeObject<KeyValuePair<string, string>>( await _FindOnlineWebAddressAsync( aka.Messages2.CH() ) );
			var ip = things.Value;
			return ip;
		}

		//
		//
		//

		private async Task<Seldevel.Controller.ICollector> _EnsureTargetByAsync( string target, string alias )
		{
			// Each background task may reach this point, and the summary is created here if it
			// does not exist yet.
			var defSummary = FindDefaultSummary();
			if ( defSummary == null )
			{
				defSummary = _server.CreateNewSummary( aka.Messages2.HS() );
			}
			var pingRs = TargetResolver.A( target, false );
			// When the parsed target carries no address, it is resolved through DNS and set before
			// the trace is created.
			if ( AddressComparer.IsEmpty( pingRs.E() ) )
			{
				var ip = await AddressResolver.ResolveAsync( _dnsResolver, pingRs );
				pingRs.A( ip );
			}
			var cid = await _server.CreateNewTraceAsync(
				pingRs.F(),
				pingRs.E(),
				pingRs.b(),
				null,
				TimeSpan.FromSeconds( 1 ),
				null,
				true ).ConfigureAwait( false );
			var col = await _server.GetCollectorByIDAsync( cid );
			col.TargetHost.AliasName = alias;
			// Adding the host to the summary is what makes it visible to later refreshes and to
			// ResolveTargetsAsync.
			_server.AddHostToSummary( defSummary.UniqueID, col.CollectorID, col.TargetHost.HostID );
			return col;
		}

		private Task<string> _FindOnlineWebAddressAsync( string uniqueIdentifier )
		{
			// A new GUID keeps the tokens of concurrent commands with the same identifier
			// distinct; the completion event's Command must equal this token exactly.
			string uniqueToken = uniqueIdentifier + aka.Messages2.Bh() + Guid.NewGuid().ToString();
			TaskCompletionSource<string> oldResult;
			lock ( _pendingLock )
			{
				// Continuations run asynchronously, so the code awaiting the result does not run
				// inline on the thread that raises the completion event.
				oldResult = new TaskCompletionSource<string>( TaskCreationOptions.RunContinuationsAsynchronously );
				_pendingResults.Add( uniqueToken, oldResult );
			}

			// If sending fails, the exception is placed on the task the caller awaits.
			TaskHelper.OnFault( _server.SendSidekickCommand( uniqueToken ), ex => oldResult.TrySetException( ex ) );
			return oldResult.Task;
		}

		private void OnSidekickCommandCompleted( Seldevel.Controller.ISidekickCommandCompletedArgs eventArgs )
		{
			TaskCompletionSource<string> oldResult;
			lock ( _pendingLock )
			{
				// Removal under the lock lets each token complete at most once; an unknown command
				// leaves oldResult null and is ignored.
				if ( _pendingResults.TryGetValue( eventArgs.Command, out oldResult ) )
				{
					_pendingResults.Remove( eventArgs.Command );
				}
			}

			oldResult?.SetResult( eventArgs.ResultJSON );
		}
	}
}
