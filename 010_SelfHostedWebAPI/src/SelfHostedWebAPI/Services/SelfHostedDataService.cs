using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Nito.AsyncEx;
using SelfHostedWebAPI.Identity;
using SharedWebAPI;
using SharedWebAPI.Identity;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using SharedWebAPI.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using p = Seldevel.Persistence;
using Seldevel.Persistence;
using SharedWebAPI.BaseUtils;
using Seldevel.PacketGenerator;
using Seldevel.Controller;
using Seldevel.Network;
using Seldevel.Settings;
using MagHubShared;
using Strings;
using Targets;
using AddressChecks;

namespace SelfHostedWebAPI.Services
{
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	public partial class SelfHostedDataService : IWebDataService
	{

		private readonly SelfHostedPingServerService _selfHostedPingServerService;
		private readonly SelfHostedEventBroadcastingService _eventBroadcastingService;
		private readonly IHttpContextAccessor _httpContextAccessor;
		private readonly HostResolver _resolver;

		private readonly ILogger _logger;

		private readonly UserManager<ApplicationUser> _userManager;

		public SelfHostedDataService(
			SelfHostedPingServerService selfHostedPingServerService,
			SelfHostedEventBroadcastingService eventBroadcastingService,
			IServiceProvider serviceProvider,
			IHttpContextAccessor httpContextAccessor,
			HostResolver resolver,
			ILogger<SelfHostedDataService> logger,
			UserManager<ApplicationUser> userManager)
		{
			_selfHostedPingServerService = selfHostedPingServerService;
			_eventBroadcastingService = eventBroadcastingService;
			_httpContextAccessor = httpContextAccessor;
			_resolver = resolver;
			_logger = logger;
			_userManager = userManager;
			_context = serviceProvider.GetService<WebInterfaceContext>();

			_currentUserService = serviceProvider.GetService<SelfHostedWebAPI.Identity.CurrentUserService>();
			_liveShareAuthHandler = serviceProvider.GetService<SharedWebAPI.Services.SelfHostedLiveShareAuthenticationHandler>();
		}

		private readonly WebInterfaceContext _context;

		private bool localPingEnabled;

		private readonly SelfHostedWebAPI.Identity.CurrentUserService _currentUserService;
		private readonly SelfHostedLiveShareAuthenticationHandler _liveShareAuthHandler;

		public async Task<DataPointBucketResult> DataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter, bool allowLowResolution)
		{
			if (!targetId.StartsWith(StringDecoder.GetString028(), StringComparison.OrdinalIgnoreCase))
			{
				throw new NotImplementedException(StringDecoder.GetString029());
			}

			var collectorTask = GetCollector(targetId);
			var collector = await collectorTask;

			if (collector == null)
			{
				throw new Exception(StringDecoder.GetString031());
			}

			return await _currentUserService.EnforceISlowerLock(collector.Id, () => collector.GetAggregatedData(targetId, startTime, endTime, periodSeconds, includeJitter));
		}

		public Task<DisplaySettingsDTO> GetDisplaySettings(string configId)
		{
			var baseConfig = _selfHostedPingServerService.GetConfigurations().FirstOrDefault(x => x.ID == configId);
			if (baseConfig == null)
			{
				configId = _selfHostedPingServerService.GetDefaultConfigID();
				baseConfig = _selfHostedPingServerService.GetConfigurations().FirstOrDefault(x => x.ID == configId);
			}

			var config = _selfHostedPingServerService.GetClientSettings();

			var clientConfigNullable = config.Configurations.FirstOrDefault(y => y.ID == configId);
			if (clientConfigNullable == null)
			{
				clientConfigNullable = new ClientConfiguration((SharedConfiguration)baseConfig.Shared);
				clientConfigNullable.ID = baseConfig.ID;
				config.Configurations.Add(clientConfigNullable);
			}
			else
			{
				clientConfigNullable.Shared = baseConfig.Shared;
				clientConfigNullable.DisplaySettings.BaseConfiguration = (BaseConfiguration)baseConfig;
			}
			var clientConfig = clientConfigNullable;
			clientConfig.Name = baseConfig.Name;

			return Task.FromResult(new DisplaySettingsDTO(clientConfig.DisplaySettings));
		}

		public bool GetIsMagneto()
		{
			return _selfHostedPingServerService.IsMagnetoEnabled();
		}

		public async Task<TraceGraphRowsDTO> BuildTraceGraphRowsDTO(IRowUpdateRequest[] requests, string[] columnNames, ListType listType, string uniqueID)
		{
			return null;
		}

		public ColumnDefDTO[] GetColumnDefs(string uniqueID)
		{
			var columnDefDtos = (uniqueID.StartsWith(StringDecoder.GetString028(), StringComparison.OrdinalIgnoreCase) ? _selfHostedPingServerService.GetSummaryColDefs(uniqueID) : _selfHostedPingServerService.GetTargetColDefs(uniqueID)).Select(ColumnDefDTO.FromColumnDef).ToArray();
			return columnDefDtos;
		}

		public async Task TraceFinalHopOnly(string[] ids)
		{
			var idQuery = ids.ElementAt(0);
			var collector = await _selfHostedPingServerService.GetCollectorBySessionID(idQuery);
			var targetId = ids.ElementAt(1);
			collector.LogFinalHopOnly(targetId);
		}

		public async Task ReresolveHost(string ID)
		{
			await _liveShareAuthHandler.RunAction(LiveShareActionType.ReresolveHost, ID, async () =>
			{
				var targetId = (await GetCollector(ID)).Id;

				throw new Exception("You cannot 'Revolve' a host that hasn't been resolved yet.");
			});
		}

		#region used by mtr

		private async Task<ICollector> CreateCollector(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode = null)
		{
			var validAddresses = (await Dns.GetHostAddressesAsync(targetName)).Where(x => x.AddressFamily == TraceRouteUtil.ProtocolTypeSupport);
			var targetIP = validAddresses.First();
			var targetInfo = await _resolver.GetTargetInfoAsync(targetIP);
			var coreTraceInterval = traceInterval != null ? TimeSpan.FromSeconds((double)traceInterval) : TraceRouteUtil.DefaultTraceInterval;
			var result = await CreateCollector(targetName, targetIP, targetInfo, configId, coreTraceInterval, agentId);

			return result;
		}

		private async Task<ICollector> CreateCollector(string targetName, IPAddress targetIP, TargetInfo targetInfo, string configId, TimeSpan traceIntervalTimeSpan, long? agentId = null)
		{
			var collector = await _selfHostedPingServerService.CreateCollector(targetIP, targetInfo, configId, traceIntervalTimeSpan);

			return collector;
		}

		public async Task<string> CreateNewTrace(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode = null)
		{
			var collector = await CreateCollector(targetName, configId, traceInterval, agentId, persistenceMode);

			return collector.Id;
		}

		/// <summary>
		/// Issues a regenerated ID
		/// </summary>
		public async Task<string> ResetAndRestart(string sessionId)
		{
			if (sessionId.StartsWith(StringDecoder.GetString028()))
			{
				sessionId = sessionId.Remove(0, 4);
			}

			var idParts = sessionId.Split('|');
			var collector = await ResetAndRestart(idParts);

			return collector.WebID;
		}

		public Task<bool> RebuildSessionOnAgent(string sessionId, bool createAllNewRoutes)
		{
			throw new NotImplementedException(StringDecoder.GetString029());
		}

		/// <summary>
		/// Helper function to determine if the user is _authorized_ for a particular request
		/// </summary>
		private async Task<UserPermissionType> UserPermission(ICollector collector)
		{
			var permissions = await _userManager.GetClaimsAsync(await GetUser());

			var maxPermissions = UserPermissionType.View;

			foreach (var permission in permissions.Where(x => x.Type == "Sentinel"))
			{
				int.TryParse(permission.ValueType, out int capabilityValue);
				var currentPermission = (UserPermissionType)capabilityValue;

				if (currentPermission > maxPermissions)
				{
					maxPermissions = currentPermission;
				}
			}

			return maxPermissions;
		}

		private async Task<ICollector> ResetAndRestart(string[] idParts)
		{
			var collector = await _selfHostedPingServerService.GetCollectorBySessionID(idParts[0]);

			var permission = await UserPermission(collector);
			if (permission < UserPermissionType.Full) throw new Exception("You do not have permission to issue this command");

			if (collector == null)
			{
				throw new Exception(StringDecoder.GetString031());
			}

			var summaries = _selfHostedPingServerService.GetAllSummaries();
			var summaryId = collector.SummaryId;
			var summary = summaries.FirstOrDefault(x => x.UniqueID.Equals(summaryId, StringComparison.InvariantCultureIgnoreCase));
			if (summary == null) throw new Exception("Trying to reset and delete a trace not in a summary");

			summary.RemoveSession(collector, null, true);

			var newSessionId = await _selfHostedPingServerService.CreateNewSessionForExistingCollector(collector);

			_selfHostedPingServerService.SetActiveTargetByIndex(0);

			summary.AddSession(newSessionId);

			return newSessionId;
		}

		public async Task ResetAndRestartForSummary(string[] sessionIds, string summaryId)
		{
			await ResetAndRestartForSummarySurrogate(sessionIds);
			await GetSummary(summaryId);
		}
		public async Task AddToSummary(string summaryId, string sessionId)
		{
			var summary = GetPingServerSummary(summaryId);

			if (summary != null)
			{
				if (sessionId.StartsWith(StringDecoder.GetString028())) sessionId = sessionId.Remove(0, 4);

				var permissions = await _userManager.GetClaimsAsync(await GetUser());
				if (!permissions.Any(x => x.Type == AccessControlTypes.SUMMARY && x.Value == summaryId && x.ValueType == UserPermissionType.Full.ToString()))
				{
					throw new Exception("You do not have permission to add a trace to this summary");
				}

				summary.AddSession(sessionId);
			}
		}
		#endregion
		#region used by mtr

		/// <summary>
		/// Creates a new summary. No mention of data gathering.
		/// </summary>
		public Task<string> CreateSummary(string description = "", bool isSidekick = false)
		{
			return Task.FromResult(new ParsedSummaryIds(BuildSummary(description).B(), IdKind.Summary).A());
		}

		private Seldevel.Model.ISummary BuildSummary(string description)
		{
			var summary = _selfHostedPingServerService.CreateNewSummary(description);
			return summary;
		}

		/// <summary>
		/// Helper function that checks for a special prefix and returns a summary based on where it reqested it from
		/// </summary>
		private Seldevel.Model.ISummary GetPingServerSummary(string webSummaryId)
		{
			var clientSummaryId = webSummaryId.StartsWith(StringDecoder.GetString028()) ? IdCodec.B(webSummaryId.Remove(0, 4)) : webSummaryId;
			return _selfHostedPingServerService.FindSummaryByUniqueID(clientSummaryId);
		}

		private async Task<ICollector> GetCollector(string sessionID)
		{
			return await _selfHostedPingServerService.GetCollectorBySessionID(sessionID);
		}

		public async Task<p.SentinelDTO[]> GetAgentsListWithDetails()
		{
			return await _selfHostedPingServerService.GetAgentsListWithDetails();
		}

		public Task<ClientSentinelInfo> CreateAgent(string name, bool isTemplate, bool isSidekick = false)
		{
			if (isTemplate) throw new Exception(StringDecoder.GetString030());
			return _selfHostedPingServerService.CreateSentinel(name);
		}

		public Task DeleteAgent(string sentinelId, bool shouldUninstall)
		{
			return _selfHostedPingServerService.DeleteSentinel(sentinelId, shouldUninstall);
		}

		public async Task ForceReconnect(string sentinelId)
		{
			await _selfHostedPingServerService.ForceReconnect(sentinelId);
		}

		public async Task<string> AgentDownloadLink(string agentId)
		{
			return await _selfHostedPingServerService.GetAgentDownloadLink(agentId);
		}

		public bool GetDisplayCloudConnectPage()
		{
			return _selfHostedPingServerService.GetDisplayCloudConnectPage();
		}

		public async Task UpdateSentinel(string sentinelUniqueID, string newName, bool isTemplate)
		{
			if (isTemplate) throw new Exception("Templates are not a thing in SH");
			await _selfHostedPingServerService.SetSentinelName(sentinelUniqueID, newName);
		}

		public Task<string> ParseAgentNameExample(string template)
		{
			throw new NotImplementedException();
		}

		public Task SendFeedback(string feedback)
		{
			throw new NotImplementedException();
		}

		public Task SendSupportTicket(
				string name,
				string email,
				string problemStatement,
				string subject,
				string webClientLog
		)
		{
			_selfHostedPingServerService.SendSupportTicket(name, email, problemStatement, webClientLog);

			return Task.CompletedTask;
		}

		/// <summary>
		/// Support ticket NOT tied to a backend license _BUT_ a request is sent to the backend to _try_ to get up-to-the-millisecond logs
		/// </summary>
		public void RequestSentinelSupportTicket(long sentinelID, string name, string email, string problem, string log)
		{
			SendSupportTicket(name, email, problem, StringDecoder.GetString005(), log);

			_selfHostedPingServerService.SendSentinelSupportTicketMessage(sentinelID);
		}

		public async Task<WebSessionSnapshot[]> GetSessionsList(string[] filterSessionIds)
		{
			var selfHostedSessions = await GetSessionsSurrogate(filterSessionIds);
			if (selfHostedSessions == null) return null;

			var selfHostedWebSessions = selfHostedSessions.Select(x => (WebSessionSnapshot)x).ToArray();

			var needIngestion = selfHostedWebSessions.Where(x => !x.IsIngested).ToArray();
			if (needIngestion.Length > 0) throw new Exception("Did not ingest all sessions");
			return selfHostedWebSessions;
		}

		public Task<long> GetSampleCountForSession(string sessionID)
		{
			return _selfHostedPingServerService.GetSampleCountForSession(sessionID);
		}

		public async Task PerformSessionListCommand(SessionListCommand command)
		{
			if (await PerformSessionListCommandSurrogate(command)) return;
		}

		public string GetDefaultConfigID()
		{
			return _selfHostedPingServerService.GetDefaultConfigID();
		}

		public Task<ICollector> GetCollectorBySessionId(string sessionId)
		{
			return _selfHostedPingServerService.GetCollectorBySessionID(sessionId);
		}
		#endregion

		/// <summary>
		/// Do not use on frontend, this is a web only call
		/// </summary>
		public async Task<SummaryDTO> GetSummary(string summaryId)
		{
			if (summaryId.StartsWith(StringDecoder.GetString028()))
				summaryId = summaryId.Remove(0, 4);

			return await GetSummarySurrogate(summaryId);
		}

		public ScreenDTO LoadSettingsPage(string screenName, string empty)
		{
			var screenResponse = _selfHostedPingServerService.LoadSettingsPage(screenName, empty);
			return new ScreenDTO()
			{
				html = screenResponse.HTML,
				serializedTraits = screenResponse.SerializedTraits
			};
		}

		public Task<List<SettingsDTO>> GetConfigurations()
		{
			var configurations = _selfHostedPingServerService.GetConfigurations();

			var configs = new List<SettingsDTO>();
			for (var i = 0; i < configurations.Count(); i++)
			{
				var current = configurations[i];

				configs.Add(new SettingsDTO
				{
					id = current.ID,
					name = current.Name
				});
			}

			return Task.FromResult(configs);
		}

		public async Task<ScreenService.IScreenResponse> GetPage(string screenName, string requestParams, string workingState, string editableSettings)
		{
			_selfHostedPingServerService.PrepareWorkingStateForWebUI(screenName, requestParams, workingState, editableSettings);

			var screenResponse = await _selfHostedPingServerService.GetPage(screenName, requestParams);

			return screenResponse;
		}

		public async Task<SummaryDTO> NewSummary(string name)
		{
			var summary = _selfHostedPingServerService.CreateNewSummary(name);

			return new SummaryDTO
			{
				name = summary.Description,
				summaryId = StringDecoder.GetString028() + summary.UniqueID
			};
		}

		public async Task AddHostToSummary(string hostQuery, string summaryId)
		{
			var collector = await GetCollector(hostQuery);

			var summary = _selfHostedPingServerService.FindSummaryByUniqueID(summaryId);

			summary.MakeSessionsAndMatchingHostsMutual(collector, _selfHostedPingServerService.GetSessionsList());
		}

		public async Task RemoveHostFromSummary(string hostQuery, string summaryId)
		{
			var collector = await GetCollector(hostQuery);

			var summary = _selfHostedPingServerService.FindSummaryByUniqueID(summaryId);

			summary.RecalcSessionAndMatchingHostsNotMutual(collector, _selfHostedPingServerService.GetSessionsList(), null, false);

			_selfHostedPingServerService.SetActiveTarget(collector);
		}

		public Task RenameSummary(string webSummaryId, string newName)
		{
			var summaryId = IdCodec.B(webSummaryId.Remove(0, 4));
			_selfHostedPingServerService.RenameSummary(summaryId, newName);

			return Task.CompletedTask;
		}

		public Task CloseSummary(string webSummaryId)
		{
			var summaryId = IdCodec.B(webSummaryId.Remove(0, 4));
			_selfHostedPingServerService.DeleteSummary(summaryId);

			return Task.CompletedTask;
		}

		public async Task CloseSession(string webId, string[] excludeRemovalFromSummaryIdList = null)
		{
#if DEBUG
			System.Diagnostics.Debug.WriteLine("SelfHostedDataService.CloseSession()");
#endif
		}

		public async Task UpdateConfigForCollector(string webId, string configId)
		{
			var collector = await GetCollector(webId);

			await _selfHostedPingServerService.SetCollectorIsConfigurable(collector);
			_selfHostedPingServerService.SetCollectorConfig(collector, configId);

			_selfHostedPingServerService.UpdateActiveConfig();
		}

		public async Task UpdateTraceIntervalForCollector(string webId, TimeSpan newTraceInterval)
		{
#if DEBUG
					System.Diagnostics.Debug.WriteLine("SelfHostedDataService.UpdateTraceIntervalForCollector()");
#endif
		}

		public async Task<List<SummaryDTO>> GetSummaries()
		{
			return await GetSummariesSurrogate();
		}

		public Task<string[]> GetTraceHistory()
		{
			return Task.FromResult(_selfHostedPingServerService.GetTraceHistory());
		}

		public bool UseLocalPingEngine { get => localPingEnabled; set => localPingEnabled = value; }

		public Seldevel.Licensing.ILicense GetLicense()
		{
			return _selfHostedPingServerService.GetLicense();
		}



		public Task<string> GetSharePageForCollector(string sessionId)
		{
			return _selfHostedPingServerService.GetSharePageForCollector(sessionId);
		}

		public Task<List<IPacketGenInfo>> GetPacketConfigs()
		{
			return Task.FromResult(_selfHostedPingServerService.GetPacketConfigs());
		}
		public Task<List<INetworkInterfaceData>> GetNetworkInterfaces()
		{
			return Task.FromResult(_selfHostedPingServerService.GetNetworkInterfaces());
		}

		public async Task PauseCollector(string webId)
		{
			var collector = await GetCollector(webId);
			collector?.PauseCollector();
		}

		public async Task ResumeCollector(string webId)
		{
			var collector = await GetCollector(webId);
			collector?.ResumeCollector();
		}

		public Task<int> AddInsightFeedback(FeedbackSubmissionDTO newFeedback)
		{
			throw new NotImplementedException(StringDecoder.GetString031());
		}
		public Task<int> AddSidekickFeedback(global::SharedWebAPI.Models.FeedbackSubmissionDTO newFeedback)
		{
			throw new NotImplementedException();
		}

		public async Task<(string xmlContractQuestions, byte[] pp2PktData)> GetPP2Data(
			string sessionID,
			DateTime beginRange,
			DateTime endRange,
			int MaxSampleCount
		)
		{
			await Task.Delay(10);
			return ("", null);
		}

	}


}
