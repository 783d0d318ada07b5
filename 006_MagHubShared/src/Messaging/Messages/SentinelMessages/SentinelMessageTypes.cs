namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// Session data sent in increasing ObjectID order, so the receiver can say where it left off.
    /// </summary>
    public interface ISentinelMessageIncrementingData
    {
        long ObjectID { get; set; }
    }

    /// <summary>
    /// Marks a message that may wait behind the others in the send queue.
    /// </summary>
    public interface ILowPriorityMessage
    {
    }

    public enum SessionRefusedReason
    {
        None,
        ConfigurationError
    }
}
