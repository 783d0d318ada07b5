namespace MagHubShared.Messaging
{
    public enum MagHubMessageRootType : byte
    {
        SentinelMessage = 1
    }
}
