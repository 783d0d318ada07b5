using MagHubClient;

namespace MagHubShared
{
    public static class EnumExtensions
    {
        public static bool IsConnected(this MagHubClientConnectionState state)
        {
            return state == MagHubClientConnectionState.ConnectionEstablished;
        }
    }
}
