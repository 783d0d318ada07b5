namespace Seldevel.Communicator
{
    // The names the engine service registers its remoted services under (the client asks for them by these names).
    public static class ProtobufCommunicator
    {
        public const string ScreenService = "IScreenService";
    }
}
