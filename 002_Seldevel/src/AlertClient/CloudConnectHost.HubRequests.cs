/*
 * Exposes hub requests that forward to the Magneto or Sentinel client held by hubService and
 * reshape their results. Most methods read hubService.MagnetoClient, throw if it or hubService is
 * null, then await one client call. Starting LND discovery waits for a matching acceptance reply,
 * while stopping it only queues a message to the outbox. The two Wait methods have hubService
 * rebuild a missing client, start its connection maintainer, pause one second and return status
 * text. Creating a sentinel also appends the new info to the saved client settings.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MagHubClient;
using MagHubClient.MagHubUpdate;
using MagHubShared;
using MagHubShared.Data_Transfer_Objects;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Newtonsoft.Json;
using Remoting;
using Seldevel.Controller;
using static MagHubClient.MagHubUpdate.ClientSettings;
using static MagHubShared.EnumExtensions;
using static Utils.SerializationHelpers;
using static Utils.TimerExtensions;

namespace AlertClient;

public partial class CloudConnectHost : RemotableService, IPingServer, IPingServerSettings, IDisposable
{
    /// <summary>
    /// Sends an LndRequestMessage and waits for an LndRequestAcceptedMessage. The reply itself is
    /// never inspected, so the method returns true whenever the await completes.
    /// </summary>
    public async Task<bool> SendLndRequest(long sentinelID, string requestGuid, bool useProtocolArp, bool useProtocolSsdp, bool useProtocolSubnetPing, bool useProtocolZeroconf)
    {
        var magnetoClient = hubService?.MagnetoClient ?? throw new Exception("MagnetoClient is null.");
        var magnetoMessage = new LndRequestMessage()
        {
            SentinelID = sentinelID,
            MagnetoUniqueID = magnetoClient.MagnetoUniqueID,
            RequestGuid = requestGuid,
            UseProtocolArp = useProtocolArp,
            UseProtocolSsdp = useProtocolSsdp,
            UseProtocolSubnetPing = useProtocolSubnetPing,
            UseProtocolZeroconf = useProtocolZeroconf,
        };

        // The token source cancels after ten seconds, which limits how long the wait for an
        // acceptance reply can run.
        CancellationTokenSource lndRequestTimeoutTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));

        // The predicate accepts only a reply carrying this message's RequestGuid, so an acceptance
        // meant for another pending request is not taken as this one's reply.
        var response = await magnetoClient.SendMessageWithExpectedResponse<LndRequestAcceptedMessage>(lndRequestTimeoutTokenSource.Token, magnetoMessage, accepted => accepted.RequestGuid == magnetoMessage.RequestGuid, true);

        return true;
    }

    public async Task<bool> SendLndStop(long sentinelID, string requestGuid)
    {
        var magnetoClient = hubService?.MagnetoClient ?? throw new Exception("MagnetoClient is null.");
        var magnetoMessage = new LndStopMessage()
        {
            SentinelID = sentinelID,
            MagnetoUniqueID = magnetoClient.MagnetoUniqueID,
            RequestGuid = requestGuid,
        };

        // DataflowBlock.SendAsync reports whether the outbox block accepted the message. True
        // therefore means the message was queued, not that the hub received it.
        return await magnetoClient.MagnetoMessageOutboxQueue.SendAsync<object>(magnetoMessage);
    }

    public async Task<ClientSentinelInfo> CreateSentinel(string sentinelName)
    {
        var magnetoClient = hubService?.MagnetoClient;
        // The SentinelInfo returned by the hub is turned into a ClientSentinelInfo before it is
        // stored and returned.
        var newSentinelInfo = ClientSentinelInfo.FromSentinelInfo(await magnetoClient?.CreateSentinel(sentinelName)!);

        var settings = ApplicationSettings().GetMagHubClientSettings();
        // The add and the save both run under a lock on the settings instance. Other code that
        // locks the same instance sees them as one step.
        lock (settings)
        {
            settings.SentinelInfos.Add(newSentinelInfo);
            ApplicationSettings().SaveMagHubClientSettings(settings);
        }

        return newSentinelInfo;
    }

    public async Task DeleteSentinel(string sentinelId, bool shouldUninstall = false)
    {
        // The two checks give separate messages, so a null service can be told apart from a null
        // Magneto client.
        if (hubService == null) throw new Exception("RemoteMagHubClients is null.");
        if (hubService.MagnetoClient == null) throw new Exception("MagnetoClient is null.");

        await hubService.MagnetoClient.DeleteSentinel(sentinelId, shouldUninstall);
    }

    public async Task UpdateSentinelName(string sentinelId, string newSentinelName)
    {
        if (hubService == null) throw new Exception("RemoteMagHubClients is null.");
        if (hubService.MagnetoClient == null) throw new Exception("MagnetoClient is null.");

        await hubService.MagnetoClient.UpdateSentinelName(sentinelId, newSentinelName);
    }

    /// <summary>
    /// A null sentinelID is passed through unchanged to the client.
    /// </summary>
    public async Task ForceReconnect(string? sentinelID)
    {
        if (hubService == null) throw new Exception("RemoteMagHubClients is null.");
        if (hubService.MagnetoClient == null) throw new Exception("MagnetoClient is null.");

        await hubService.MagnetoClient.ForceReconnect(sentinelID);
    }

    public async Task<SentinelInfoWithSessionCounts> GetSentinelInfo(long sentinelId)
    {
        if (hubService == null)
            throw new Exception("RemoteMagHubClients is null.");
        if (hubService.MagnetoClient == null) 
            throw new Exception("MagnetoClient is null.");

        // The first tuple item becomes AllSessions and the second becomes AssociatedSessions.
        var (sessionCount, associatedSessionCount, sentinelInfo) = await hubService.MagnetoClient.GetSentinelInfo(sentinelId);
        return new SentinelInfoWithSessionCounts
        {
            AllSessions = sessionCount,
            AssociatedSessions = associatedSessionCount,
            Info = ClientSentinelInfo.FromSentinelInfo(sentinelInfo)
        };
    }

    public async Task<string?> GetMagnetoMagicLink(string email, string callbackUrl)
    {
        if (hubService == null) throw new Exception("RemoteMagHubClients is null.");
        if (hubService.MagnetoClient == null) throw new Exception("MagnetoClient is null.");

        // The success flag is dropped, so the caller receives only the message text, which may be
        // null.
        var (success, message) = await hubService.MagnetoClient.SendMagicLink(email, callbackUrl);
        return message;
    }

    public async Task<string> WaitForMagnetoConnection()
    {
        var magnetoClient = hubService?.MagnetoClient;
        if (magnetoClient == null)
        {
            // When no Magneto client exists, UpdateMagHubClients(true) is asked to build the
            // clients, and the property is then read again.
            hubService!.UpdateMagHubClients(true);
            magnetoClient = hubService?.MagnetoClient;
        }
        if (!magnetoClient!.ConnectionState.IsConnected())
        {
            magnetoClient.StartConnectionMaintainer();
        }

        // The fixed one-second pause gives the maintainer a chance to connect. The status that
        // follows reflects only the state at that moment.
        await Task.Delay(1000);

        if (!magnetoClient.ConnectionState.IsConnected())
        {
            return $"Not connected as of the last connection attempt failure:{magnetoClient.LastConnectionErrorMessage}";
        }
        else
        {
            return CLIENT_CONNECTED_TO_MAGHUB;
        }
    }

    public async Task<string> WaitForSentinelConnection()
    {
        var sentinelClient = hubService?.SentinelClient;
        if (sentinelClient == null)
        {
            hubService!.UpdateMagHubClients(true);
            sentinelClient = hubService?.SentinelClient;
        }
        if (!sentinelClient!.IsConnected)
        {
            sentinelClient.StartConnectionMaintainer();
        }

        await Task.Delay(1000);

        if (!sentinelClient.IsConnected)
        {
            // The cast to ClientBase reaches MagHubConfigUrl, whose server URIs are joined with ",
            // " so the error text shows every server being tried.
            var serverAddresses = string.Join(", ", ((ClientBase)sentinelClient).MagHubConfigUrl.MagHubServers.Select(uri => uri.ToString()));
            return $"Not connected as of the last connection attempt failure:{sentinelClient.LastConnectionErrorMessage}, trying servers:{serverAddresses}";
        }
        else
        {
            return CLIENT_CONNECTED_TO_MAGHUB;
        }
    }

    public async Task<string> GetMagnetoAutoMagHubConfigLink()
    {
        var guidStr = await GetAutoSentinelConfigLink();
        // Keeps only the text after the last '/', so "a/b/abc" gives "abc". With no '/' in the
        // string, LastIndexOf returns -1 and the whole string is kept.
        var guid = guidStr.Substring(guidStr.LastIndexOf('/') + 1);
        // The extracted id is appended to the prefix returned by GetConfigFileLinkFromGuid.
        return $"{GetConfigFileLinkFromGuid()}{guid}";
    }
    public async Task<string> GetAutoSentinelConfigLink()
    {
        var magnetoClient = hubService?.MagnetoClient;
        var (success, message) = await magnetoClient?.GetAutoSentinelConfigLink()!;
        // When the call fails, its message becomes the text of the thrown exception.
        if (!success)
            throw new Exception(message);

        return message;
    }

    public async Task<string> GetMagnetoSentinelConfigLinkFromSentinelInfo(string sentinelInfo)
    {
        var magnetoClient = hubService?.MagnetoClient;
        // Follows the same success-or-throw pattern, but the link is looked up by the given
        // sentinelInfo string.
        var (success, message) = await magnetoClient?.GetSentinelConfigLink(sentinelInfo)!;
        if (!success)
            throw new Exception(message);

        return message;
    }
}
