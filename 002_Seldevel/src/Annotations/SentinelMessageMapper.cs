/*
 * Builds message-data objects from host, exception bundle, cached route, timed sample set and
 * comment objects, each extension method filling a new instance through an object initializer. The
 * methods share no state and can be called in any order. Timestamps pass through ToUnixTime, and
 * the exception bundle is stored as JSON without indentation.
 */
using System;
using System.Linq;
using System.Net;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;
using Seldevel.Utils;

namespace Annotations
{
    public static class SentinelMessageMapper
    {
        public static HostMessageData ToHostMessageData(this AlertClient.NetworkHost host)
        {
            return new HostMessageData
            {
                ObjectID = host.GetLastUpdated(),
                HostID = host.HostID,
                IPAddress = host.IPAddress.ToString(),
                Hostname = host.HostName,
                Alias = host.AliasName
            };
        }

        public static ExceptionBundleMessageData ToExceptionBundleMessageData(this ExceptionBundle bundle)
        {
            return new ExceptionBundleMessageData
            {
                ObjectID = bundle.CloudID,
                ExceptionBundleJson = bundle.ToJson(Formatting.None)
            };
        }

        public static RouteMessageData ToRouteMessageData(this ErrorReporting.CachedEntry entry)
        {
            return new RouteMessageData
            {
                ObjectID = entry.Id,
                HostIDs = entry.Hops.GetHostIDs()
            };
        }

        public static SampleSetMessageData ToSampleSetMessageData(this Caching.TimedEntry sampleSet)
        {
            // Latencies are sent as raw float bytes in the order Hosts.Values yields them, not as
            // a list of numbers.
            float[] doubles = sampleSet.Hosts.Values.ToArray();
            // Each float takes sizeof(float) = 4 bytes, so 3 latencies need a 12-byte array; an
            // empty Values gives an empty array.
            byte[] bytes = new byte[doubles.Length * sizeof(float)];
            // BlockCopy copies memory as is, so the bytes follow the machine's byte order.
            Buffer.BlockCopy(doubles, 0, bytes, 0, bytes.Length);

            // TraceInterval rounds the duration up to whole milliseconds before the uint cast, so
            // 1500.2 ms becomes 1501 and 0.1 ms becomes 1.
            return new SampleSetMessageData
            {
                ObjectID = sampleSet.Version,
                SampleSetDateTime = sampleSet.Timestamp.ToUnixTime(),
                IsStartTrace = sampleSet.IsDirty,
                Latencies = bytes,
                RouteID = sampleSet.Entry.Id,
                TraceInterval = (uint)Math.Ceiling(sampleSet.Duration.TotalMilliseconds)
            };
        }

        public static CommentMessageData ToCommentMessageData(this IcmpSockets.Comment comment)
        {
            return new CommentMessageData
            {
                CommentID = comment.CommentID,
                CommentValue = comment.Text,
                DateTime = comment.Date.ToUnixTime(),
                ObjectID = comment.ObjectID
            };
        }
    }
}
