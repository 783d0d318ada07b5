using System;
using System.Linq;
using System.Reflection;
using MagHubShared.Messaging;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.Serialization;
using MagHubShared.SessionSyncState;
using Xunit;

namespace PingPlotter.Tests
{
    public class HubSerializerTests
    {
        [Fact]
        public void MessagePackedUnderItsTypeHeaderUnpacksEqual()
        {
            var sent = new CreateNewSessionResultMessage {
                RequestUniqueID = "req-1", Successful = false, SentinelID = 42, SessionID = 7,
                TargetIPAddress = "127.0.0.1", SessionLimit = 5, RefusedReason = SessionRefusedReason.ConfigurationError
            };
            var header = sent.GetType().GetCustomAttribute<MagHubMessageTypeAttribute>();
            byte[] body = Serializer.Instance.Pack(sent);

            var type = typeof(Serializer).Assembly.GetTypes().Single(t =>
                t.GetCustomAttribute<MagHubMessageTypeAttribute>() is { } a
                && a.MessageType == header.MessageType && a.MessageSubType == header.MessageSubType);
            var received = (CreateNewSessionResultMessage)Serializer.Instance.Unpack(type, body);

            Assert.Equal(MagHubMessageRootType.SentinelMessage, header.MessageType);
            Assert.Equal("req-1", received.RequestUniqueID);
            Assert.Equal(42, received.SentinelID);
            Assert.Equal(7, received.SessionID);
            Assert.Equal("127.0.0.1", received.TargetIPAddress);
            Assert.Equal(5, received.SessionLimit);
            Assert.Equal(SessionRefusedReason.ConfigurationError, received.RefusedReason);
        }

        [Fact]
        public void SessionSyncStateRoundTrips()
        {
            var sent = new SentinelSessionSyncState {
                SentinelID = 4, SessionID = 12, SessionUniqueID = "s-12", OriginalTarget = "127.0.0.1", TraceInterval = 2500,
                TraceStatus = TraceStatusEnum.Running, LastHostUpdateID = 3, LastRouteID = 5, LastSampleSetID = 99,
                LastCommentUpdateID = 1, LastExceptionBundleID = 2, CloudConnectAccountId = 77
            };
            var received = Serializer.Instance.Unpack<SentinelSessionSyncState>(Serializer.Instance.Pack(sent));

            Assert.True(received.IsSyncedWith(sent));
            Assert.Equal("s-12", received.SessionUniqueID);
            Assert.Equal(TraceStatusEnum.Running, received.TraceStatus);
            Assert.Equal(77, received.CloudConnectAccountId);
        }
    }
}
