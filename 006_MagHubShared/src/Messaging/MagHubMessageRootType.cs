namespace MagHubShared.Messaging
{
    public enum MagHubMessageRootType : byte
    {
        SentinelMessage = 1,
        HubMessage = 2,
        MagnetoMessage = 3
    }
}
