using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MessagePack;
using Seldevel.Controller;
using Seldevel.Messaging;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utilities;
using Seldevel.App;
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
using Seldevel.NotificationEngine;
using Strings;
using Targets;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        #region Summary PP2

        public async Task<string> ImportPP2File(string summaryId, byte[] fileBytes)
        {
            string tmpDir = Path.GetTempPath();
            string tmpFileName = $"{LocalDateTime.TicksNow}.pp2";
            string tmpFilePath = Path.Combine(tmpDir, tmpFileName);
            System.IO.File.WriteAllBytes(tmpFilePath, fileBytes);
            return tmpFilePath;
        }

        #endregion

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
            var idParsed = ParsedSessionId.A(targetId);
            forAgentId = idParsed.a() ?? 1;
            string sessionId = idParsed.A();
            ICollector target = await _selfHostedPingServerService.GetCollectorBySessionID(sessionId);
            if (target == null)
            {
                throw new Exception(StringDecoder.GetString087() + sessionId + StringDecoder.GetString088() + sessionId + StringDecoder.GetString089());
            }

            IDateTimeRange timeRange = target.GetDataTemporals();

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

        #region Session Comments

        public async Task<CommentDTO> CreateComment(CommentDTO newComment)
        {
            ICollector target = await _selfHostedPingServerService.GetCollectorBySessionID(newComment.SessionWebId);
            if (target == null)
            {
                throw new Exception("Failed to create comment, no session with ID '" + newComment.SessionWebId + "' was found");
            }

            _server.LogFormattedMessageLocalOnly($"Creating comment for {target.GetSessionWebID()}", LogLevel.Information);

            target.CreateComment(newComment);
            newComment.DateTimeUTC = LocalDateTime.SpecifyUTCKindMinPrecision(newComment.DateTimeUTC);
            return newComment;
        }

        public async Task DeleteComment(string sessionWebId, long commentId)
        {
            var target = await _selfHostedPingServerService.GetCollectorBySessionID(sessionWebId);
            if (target == null)
            {
                throw new Exception($"Failed to delete comment, no session exists with web ID '" + sessionWebId + "'");
            }

            _server.LogFormattedMessageLocalOnly($"Deleting comment for {sessionWebId}", LogLevel.Information);

            target.DeleteComment(commentId);
        }

        public async Task UpdateComment(CommentDTO updatedComment)
        {
            ICollector target = await _selfHostedPingServerService.GetCollectorBySessionID(updatedComment.SessionWebId);
            if (target == null)
            {
                throw new Exception($"Failed to update comment, no session exists with web ID '" + updatedComment.SessionWebId + "'");
            }

            _server.LogFormattedMessageLocalOnly($"Updating comment for {updatedComment.SessionWebId}", LogLevel.Information);

            updatedComment.DateTimeUTC = LocalDateTime.SpecifyUTCKindMinPrecision(updatedComment.DateTimeUTC);
            updatedComment.EditedDateTimeUTC = LocalDateTime.SpecifyUTCKindMinPrecision(updatedComment.EditedDateTimeUTC);

            target.UpdateComment(updatedComment);
        }
        #endregion

        #region Comments

        public async Task<IEnumerable<CommentDTO>> GetCommentsForSession(string sessionWebId, DateTime startDate, DateTime endDate)
        {

            ICollector target = await _selfHostedPingServerService.GetCollectorBySessionID(sessionWebId);
            if (target == null)
            {
                throw new Exception($"No target found for session with web ID '" + sessionWebId + "'");
            }

            long? start = startDate == new DateTime() ? (long?)null : LocalDateTime.SpecifyUTCKindMinPrecision(startDate).Ticks;
            long? end = endDate == new DateTime() ? (long?)null : LocalDateTime.SpecifyUTCKindMinPrecision(endDate).Ticks;
            return target.GetComments(start, end)
                .AsList()
                .OrderBy(cmt => cmt.B())
                .Select(cmt => CommentDTO.ToDto(cmt));

        }
        #endregion
    }
}
