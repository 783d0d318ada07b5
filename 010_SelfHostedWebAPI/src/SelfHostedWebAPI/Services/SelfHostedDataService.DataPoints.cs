/*
 * Serves time-bucketed data points for one session: the target id is parsed into a session id and
 * an optional config id, the matching collector is fetched from the ping server service, and its
 * buckets are mapped to DTOs along with the span of data that collector holds.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MessagePack;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Model;
using Seldevel.Common;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using System.Security.Cryptography.X509Certificates;
using SharedWebAPI.Controllers;
using Strings;
using Targets;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        #region Sessions

        public async Task<DataPointBucketResult> GetDataPointBuckets(
            string targetId,
            DateTime startTime,
            DateTime endTime,
            double periodSeconds,
            bool includeJitter
            )
        {
            int forAgentId;
            var idParsed = ParsedSessionId.Parse(targetId);
            // A target id that carries no config id falls back to agent id 1.
            forAgentId = idParsed.GetConfigId() ?? 1;
            string sessionId = idParsed.GetId();
            ICollector target = await _selfHostedPingServerService.GetCollectorBySessionID(sessionId);
            // An unknown session ends the request with an exception whose message embeds the
            // session id twice.
            if (target == null)
            {
                throw new Exception(StringDecoder.GetString087() + sessionId + StringDecoder.GetString088() + sessionId + StringDecoder.GetString089());
            }

            IDateTimeRange timeRange = target.GetDataTemporals();

            // Query bounds go to the collector in UTC and the period in ticks, so 2.5 seconds
            // becomes 25,000,000 ticks; the first and latest datapoint times come back in local
            // time.
            return new DataPointBucketResult()
            {
                Points = target
                .GetDataPointBuckets(forAgentId, startTime.ToUniversalTime(), endTime.ToUniversalTime(), (long)(periodSeconds * TimeSpan.TicksPerSecond), includeJitter, false)
                .Points.Select(p => new DataPointBucketDTO(p as DataPointBucket)).ToList(),
                FirstDatapoint = timeRange.Start.ToLocalTime(),
                MostRecentDatapoint = timeRange.End.ToLocalTime()
            };
        }

        #endregion

    }
}
