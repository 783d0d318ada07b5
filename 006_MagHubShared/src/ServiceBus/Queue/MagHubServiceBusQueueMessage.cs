/*
 * Defines service-bus queue payloads as plain property classes that derive from an abstract base
 * holding label strings. Each constant equals the name of one derived class, and
 * SessionTargetHostChangedMessage repeats its own label in LABEL. Every class keeps a public
 * parameterless constructor next to the one that fills its properties, so an instance can be
 * created empty and filled through the setters. None of these classes carry MessagePack key
 * attributes.
 */
using System.Collections.Generic;

namespace MagHubShared.ServiceBus.Queue
{
    public abstract class MagHubServiceBusQueueMessage
    {
        /// <summary>
        /// Values are the derived class names; renaming a class without changing its constant
        /// breaks any matching of a label to a class by name.
        /// </summary>
        public const string SentinelReadyToHandlePendingSessions = "SentinelReadyToHandlePendingSessionsMessage";
        public const string SentinelCreatedFromTemplate = "SentinelCreatedFromTemplateMessage";
        public const string SentinelSpecialTargetDiscovered = "SentinelSpecialTargetDiscoveredMessage";
        public const string SessionTargetHostChanged = "SessionTargetHostChangedMessage";
    }


    public class SentinelCreatedFromTemplateMessage : MagHubServiceBusQueueMessage
    {
        public string TemplateSentinelUniqueId { get; set; }
        public string InstantiatedSentinelUniqueId { get; set; }

        public SentinelCreatedFromTemplateMessage()
        {

        }

        public SentinelCreatedFromTemplateMessage(string templateSentinelUniqueId, string instantiatedSentinelUniqueId)
        {
            this.TemplateSentinelUniqueId = templateSentinelUniqueId;
            this.InstantiatedSentinelUniqueId = instantiatedSentinelUniqueId;
        }
    }

    public class SentinelReadyToHandlePendingSessionsMessage : MagHubServiceBusQueueMessage
    {
        public SentinelReadyToHandlePendingSessionsMessage()
        {

        }

        public SentinelReadyToHandlePendingSessionsMessage(string sentinelUniqueId)
        {
            this.SentinelUniqueId = sentinelUniqueId;
        }

        public string SentinelUniqueId { get; set; }
    }

    public class SentinelSpecialTargetDiscoveredMessage : MagHubServiceBusQueueMessage
    {
        /// <summary>
        /// The same LndDeviceData records that LndDataMessage carries, passed on here with a
        /// special name and the agent's unique ID.
        /// </summary>
        public Messaging.Messages.SentinelMessages.LndDeviceData[] LndDevices { get; set; }

        public string SpecialName { get; set; }

        public string SentinelUniqueID { get; set; }

        public SentinelSpecialTargetDiscoveredMessage()
        {

        }

        /// <summary>
        /// The third argument fills SentinelUniqueID, although the parameter is named uniqueId.
        /// </summary>
        public SentinelSpecialTargetDiscoveredMessage(Messaging.Messages.SentinelMessages.LndDeviceData[] lndDevices, string specialName, string uniqueId)
        {
            this.LndDevices = lndDevices;
            this.SpecialName = specialName;
            this.SentinelUniqueID = uniqueId;
        }
    }
    
    public class SessionTargetHostChangedMessage : MagHubServiceBusQueueMessage
    {
        /// <summary>
        /// Same text as the inherited SessionTargetHostChanged constant; the two have to stay
        /// equal.
        /// </summary>
        public const string LABEL = "SessionTargetHostChangedMessage";

        public SessionTargetHostChangedMessage()
        {

        }

        /// <summary>
        /// Both arguments are strings in the order session ID then target IP, so swapping them
        /// still compiles.
        /// </summary>
        public SessionTargetHostChangedMessage(string sessionId, string targetHostIp)
        {
            this.SessionId = sessionId;
            this.TargetHostIP = targetHostIp;
        }

        /// <summary>
        /// UniqueID of Session for Magneto
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// New Target Host IP Address, should include custom port if applicable
        /// </summary>
        public string TargetHostIP { get; set; }
    }
}
