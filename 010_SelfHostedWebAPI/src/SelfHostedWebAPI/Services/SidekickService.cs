/*
 * Reports the state of a licensed target-monitoring feature and exports share links for its
 * targets. It finds or creates one named summary in the data service. It derives a stage from that
 * summary's target count and resolves target definitions through a handler built once per
 * instance. A static semaphore serializes the summary lookup across all instances.
 */
using Microsoft.Extensions.DependencyInjection;
using SharedWebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Licensing;
using Seldevel.Sidekick;

namespace SelfHostedWebAPI.Services
{
	[Obfuscation(ApplyToMembers = true)]
	public class SidekickService
	{
		private readonly SelfHostedDataService _webDataService;
		private readonly App.Metrics.SidekickTargetService _sidekickHandler;

		public const string SIDEKICK_SUMMARY_NAME = "Sidekick Targets";
		/// <summary>
		/// Static, so every instance shares it; an initial count of 1 makes it a mutex around the
		/// find-or-create sequence.
		/// </summary>
		private static SemaphoreSlim _sidekickSummarySemaphore = new SemaphoreSlim(1);

		public SidekickService(SelfHostedDataService webDataService, SelfHostedPingServerService selfHostedPingServerService, IServiceProvider provider)
		{
			_webDataService = webDataService;
			_sidekickHandler = new App.Metrics.SidekickTargetService(selfHostedPingServerService.GetPingServer(), provider.GetService<HostResolver>(), null);
		}

		public async Task<SummaryDTO> GetSidekickSummary()
		{
			// Held through lookup, creation and fetch, so two concurrent callers cannot both see
			// no summary and both create one; the finally releases it even if a call throws.
			await _sidekickSummarySemaphore.WaitAsync();
			try
			{
				var summaries = await _webDataService.GetSummaries();
				var targetSummary = summaries.FirstOrDefault(s => s.Name == SIDEKICK_SUMMARY_NAME);
				var targetSummaryID = targetSummary?.UniqueID;
				if(targetSummary == null)
				{
					targetSummaryID = await _webDataService.CreateSummary(SIDEKICK_SUMMARY_NAME, false);
				}

				return await _webDataService.GetSummary(targetSummaryID);
			}
			finally
			{
				_sidekickSummarySemaphore.Release();
			}
		}

		public async Task<SidekickState> GetCurrentState()
		{
			var license = _webDataService.GetLicense();
			var sidekickState = new SidekickState
			{
				Stage = SidekickStage.Disabled,
				LicenseMode = _webDataService.GetLicense().EffectiveMode
			};

			// && binds tighter than ||: unavailable when the license is neither pro nor Sidekick
			// mode, or is component mode, or is fraud.
			if (!license.IsProMode() && license.EffectiveMode != LicenseStatusMode.Sidekick
				|| license.ComponentMode() || license.IsFraud())
			{
				sidekickState.SidekickAvailable = false;
				return sidekickState;
			}

			var summaryDTO = await GetSidekickSummary();
			var targetCount = summaryDTO?.TargetCount ?? 0;
			// A count of 0 gives Uninitialized, 1 to 3 gives DiscoveringTargets, and 4 or more
			// gives Running; for example, 3 targets gives DiscoveringTargets.
			if(targetCount == 0)
			{
				sidekickState.Stage = SidekickStage.Uninitialized;
			}
			else if (targetCount > 0 && targetCount < 4)
			{
				sidekickState.Stage = SidekickStage.DiscoveringTargets;
			}
			else
			{
				sidekickState.Stage = SidekickStage.Running;
			}

			sidekickState.SidekickAvailable = true;

			if (summaryDTO != null)
			{
				sidekickState.SidekickSummaryID = summaryDTO.UniqueID;
				sidekickState.Targets = await _sidekickHandler.ResolveTargetsAsync();
			}

			return sidekickState;
		}

		public async Task<SidekickTargetExport[]> GetExportUrls()
		{
			var targetDefinitions = await _sidekickHandler.ResolveTargetsAsync();
			var outData = new List<SidekickTargetExport>();
			foreach(var target in targetDefinitions)
			{
				if(!String.IsNullOrEmpty(target.WebTargetID))
				{
					// Only the text before the first hyphen is passed; for example, "abc-def"
					// queries "abc".
					var sharePageID = await _webDataService.GetSharePageForCollector(target.WebTargetID.Split('-').FirstOrDefault());
					outData.Add(new SidekickTargetExport
					{
						ShareUrl = sharePageID,
						TargetDefinition = target
					});
				}
			}

			return outData.ToArray();
		}

		public Task StartSidekick()
		{
			// Returns the refresh task unawaited, so the caller sees its completion and any
			// exception.
			return _sidekickHandler.RefreshTargetsAsync();
		}
	}
}
