/*
 * Serves the web API's data requests for a self-hosted setup by handing nearly every call to the
 * injected SelfHostedPingServerService and wrapping the results in DTOs or completed tasks. The
 * constructor takes most collaborators by injection but pulls the database context, the
 * current-user service and the live-share handler from the service provider. Summaries have two
 * web ID forms: NewSummary builds one from the GetString028 prefix plus a base32 form of the
 * summary's UniqueID, and CreateSummary serializes a ParsedSummaryIds. Several members throw
 * NotImplementedException instead of doing any work.
 */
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
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using p = Seldevel.Persistence;
using Seldevel.Persistence;
using Seldevel.PacketGenerator;
using Seldevel.Controller;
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
			// GetService<T> returns null when the type is not registered, so _context,
			// _currentUserService and _liveShareAuthHandler may be null and must be checked before
			// use.
			_context = serviceProvider.GetService<WebInterfaceContext>();

			_currentUserService = serviceProvider.GetService<SelfHostedWebAPI.Identity.CurrentUserService>();
			_liveShareAuthHandler = serviceProvider.GetService<SharedWebAPI.Services.SelfHostedLiveShareAuthenticationHandler>();
		}

		private readonly WebInterfaceContext _context;

		/// <summary>
		/// In the code shown, this is read and written only through UseLocalPingEngine and changes
		/// no other behaviour here.
		/// </summary>
		private bool localPingEnabled;

		private readonly SelfHostedWebAPI.Identity.CurrentUserService _currentUserService;
		private readonly SelfHostedLiveShareAuthenticationHandler _liveShareAuthHandler;

		public async Task<DataPointBucketResult> DataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter, bool allowLowResolution)
		{
			// IDs that start with the GetString028 prefix (case-insensitive) are the form
			// NewSummary hands out for summaries, and bucket queries for them are refused.
			if (targetId.StartsWith(StringDecoder.GetString028(), StringComparison.OrdinalIgnoreCase))
			{
				throw new NotImplementedException(StringDecoder.GetString029());
			}

			// The collector lookup only checks that the session exists. The buckets themselves
			// come from GetDataPointBuckets, which gets the full targetId rather than the parsed
			// session ID.
			var collectorTask = GetCollector(ParsedSessionId.Parse(targetId).GetId());
			var collector = await collectorTask;

			if (collector == null)
			{
				throw new Exception(StringDecoder.GetString031());
			}

			return await GetDataPointBuckets(targetId, startTime, endTime, periodSeconds, includeJitter);
		}

		public Task<DisplaySettingsDTO> GetDisplaySettings(string configId)
		{
			// An unknown configId falls back to the default configuration, and configId is
			// replaced too, so the client-settings lookup below uses the default ID. The code
			// assumes the default ID always resolves.
			var baseConfig = _selfHostedPingServerService.GetConfigurations().FirstOrDefault(x => x.ID == configId);
			if (baseConfig == null)
			{
				configId = _selfHostedPingServerService.GetDefaultConfigID();
				baseConfig = _selfHostedPingServerService.GetConfigurations().FirstOrDefault(x => x.ID == configId);
			}

			var config = _selfHostedPingServerService.GetClientSettings();

			// A client entry missing for this ID is built from the base config's Shared section
			// and added to the collection returned by GetClientSettings. An existing entry has its
			// Shared and BaseConfiguration refreshed, so display settings track the current base
			// config.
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
			// The name is copied from the base config in both branches, so a renamed configuration
			// shows its new name.
			clientConfig.Name = baseConfig.Name;

			return Task.FromResult(new DisplaySettingsDTO(clientConfig.DisplaySettings));
		}

		public bool GetIsMagneto()
		{
			return _selfHostedPingServerService.IsMagnetoEnabled();
		}

		public ColumnDefDTO[] GetColumnDefs(string uniqueID)
		{
			// The prefix decides the column set: summary IDs get summary column definitions and
			// all other IDs get target ones. Each definition is then mapped through
			// ColumnDefDTO.FromColumnDef.
			var columnDefDtos = (uniqueID.StartsWith(StringDecoder.GetString028(), StringComparison.OrdinalIgnoreCase) ? _selfHostedPingServerService.GetSummaryColDefs(uniqueID) : _selfHostedPingServerService.GetTargetColDefs(uniqueID)).Select(ColumnDefDTO.FromColumnDef).ToArray();
			return columnDefDtos;
		}

		public async Task TraceFinalHopOnly(string[] ids)
		{
			// ids must have at least two elements, or ElementAt throws
			// ArgumentOutOfRangeException. The first element is the session ID whose collector
			// gets AdjustRoute(false).
			var idQuery = ids.ElementAt(0);
			var collector = await _selfHostedPingServerService.GetCollectorBySessionID(idQuery);
			var targetId = ids.ElementAt(1);
			collector.AdjustRoute(false);
		}

		#region used by mtr

		public async Task<string> CreateNewTrace(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode = null)
		{
			var collector = await CreateCollector(targetName, configId, traceInterval, agentId, persistenceMode);

			// The new collector's SessionID is the identifier callers use for the trace
			// afterwards.
			return collector.SessionID;
		}

		public Task<bool> RebuildSessionOnAgent(string sessionId, bool createAllNewRoutes)
		{
			throw new NotImplementedException(StringDecoder.GetString029());
		}

		public async Task ResetAndRestartForSummary(string[] sessionIds, string summaryId)
		{
			// Sessions are reset before the summary is fetched, so GetSummary works on the reset
			// state. Its result is discarded.
			await ResetSummarySessions(summaryId, sessionIds);
			await GetSummary(summaryId);
		}
		#endregion
		#region used by mtr

		/// <summary>
		/// Creates a new summary. No mention of data gathering.
		/// </summary>
		public Task<string> CreateSummary(string description = "", bool isSidekick = false)
		{
			// This ID is a serialized ParsedSummaryIds of kind Summary, unlike NewSummary's
			// prefix-plus-base32 form.
			return Task.FromResult(new ParsedSummaryIds(BuildSummary(description).UniqueID, IdKind.Summary).Serialize());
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
			// Unlike the checks above, this prefix test is case-sensitive. A match strips the
			// first four characters and base32-decodes the rest; any other ID is looked up
			// unchanged.
			var clientSummaryId = webSummaryId.StartsWith(StringDecoder.GetString028()) ? IdCodec.FromBase32(webSummaryId.Remove(0, 4)) : webSummaryId;
			return _selfHostedPingServerService.FindSummaryByUniqueID(clientSummaryId);
		}

		private async Task<ICollector> GetCollector(string sessionID)
		{
			return await _selfHostedPingServerService.GetCollectorBySessionID(sessionID);
		}

		public Task<ClientSentinelInfo> CreateAgent(string name, bool isTemplate, bool isSidekick = false)
		{
			// Template agents are rejected outright, and only plain sentinels are created.
			if (isTemplate) throw new Exception(StringDecoder.GetString030());
			return _selfHostedPingServerService.CreateSentinel(name);
		}

		public Task DeleteAgent(string sentinelId, bool shouldUninstall)
		{
			return _selfHostedPingServerService.DeleteSentinel(sentinelId, shouldUninstall);
		}

		public bool GetDisplayCloudConnectPage()
		{
			return _selfHostedPingServerService.GetDisplayCloudConnectPage();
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

			// The ping server call runs synchronously before this, so the returned task is already
			// complete.
			return Task.CompletedTask;
		}

		/// <summary>
		/// Support ticket NOT tied to a backend license _BUT_ a request is sent to the backend to _try_ to get up-to-the-millisecond logs
		/// </summary>
		public void RequestSentinelSupportTicket(long sentinelID, string name, string email, string problem, string log)
		{
			// The subject comes from GetString005. Because SendSupportTicket finishes its work
			// before returning, the ticket is sent before the sentinel message.
			SendSupportTicket(name, email, problem, StringDecoder.GetString005(), log);

			_selfHostedPingServerService.SendSentinelSupportTicketMessage(sentinelID);
		}

		public async Task<WebSessionSnapshot[]> GetSessionsList(string[] filterSessionIds)
		{
			var selfHostedSessions = await GetAllSessions(filterSessionIds);
			// A null session list is passed on as null rather than as an empty array.
			if (selfHostedSessions == null) return null;

			var selfHostedWebSessions = selfHostedSessions.Select(x => (WebSessionSnapshot)x).ToArray();

			var needIngestion = selfHostedWebSessions.Where(x => !x.IsIngested).ToArray();
			// A single session that is not ingested fails the whole request; no partial list is
			// returned.
			if (needIngestion.Length > 0) throw new Exception("Did not ingest all sessions");
			return selfHostedWebSessions;
		}

		public Task<long> GetSampleCountForSession(string sessionID)
		{
			return _selfHostedPingServerService.GetSampleCountForSession(sessionID);
		}

		public async Task PerformSessionListCommand(SessionListCommand command)
		{
			await ManageStoredSessionAsync(command);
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
			return await GetSummaryDetail(summaryId);
		}

		public ScreenDTO LoadSettingsPage(string screenName, string empty)
		{
			var screenResponse = _selfHostedPingServerService.LoadSettingsPage(screenName, empty);
			// The screen's HTML and serialized traits are copied field by field into the DTO.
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
			// Count() is evaluated on each pass of the loop. The indexer assumes GetConfigurations
			// returns an indexable list whose order becomes the DTO order.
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

		/// <summary>
		/// There is no await here, so the method completes synchronously.
		/// </summary>
		public async Task<SummaryDTO> NewSummary(string name)
		{
			var summary = _selfHostedPingServerService.CreateNewSummary(name);

			return new SummaryDTO
			{
				Name = summary.Name,
				UniqueID = StringDecoder.GetString028() + IdCodec.ToBase32(summary.UniqueID)
			};
		}

		public Task RenameSummary(string webSummaryId, string newName)
		{
			// No prefix check is made here: the first four characters are always removed. An ID
			// shorter than four characters makes String.Remove throw ArgumentOutOfRangeException.
			var summaryId = IdCodec.FromBase32(webSummaryId.Remove(0, 4));
			_selfHostedPingServerService.RenameSummary(summaryId, newName);

			return Task.CompletedTask;
		}

		public Task CloseSummary(string webSummaryId)
		{
			// This decodes the ID the same way as RenameSummary before the summary is deleted on
			// the ping server.
			var summaryId = IdCodec.FromBase32(webSummaryId.Remove(0, 4));
			_selfHostedPingServerService.DeleteSummary(summaryId);

			return Task.CompletedTask;
		}

		public Task<string[]> GetTraceHistory()
		{
			return Task.FromResult(_selfHostedPingServerService.GetTraceHistory());
		}

		/// <summary>
		/// A plain flag with no side effects: setting it only stores the value in localPingEnabled.
		/// </summary>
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
			// The list is built synchronously and wrapped in a completed task, as
			// GetNetworkInterfaces does below.
			return Task.FromResult(_selfHostedPingServerService.GetPacketConfigs());
		}
		public Task<List<INetworkInterfaceData>> GetNetworkInterfaces()
		{
			return Task.FromResult(_selfHostedPingServerService.GetNetworkInterfaces());
		}

		public Task<int> AddInsightFeedback(FeedbackSubmissionDTO newFeedback)
		{
			// This always throws, using the same GetString031 message that DataPointBuckets uses
			// for a missing collector.
			throw new NotImplementedException(StringDecoder.GetString031());
		}
		public Task<int> AddSidekickFeedback(global::SharedWebAPI.Models.FeedbackSubmissionDTO newFeedback)
		{
			throw new NotImplementedException();
		}

	}


}
