namespace Seldevel.Alerts.Actions
{
    // Log formats; their arguments are the session ID, the width and the height.
    public static class AlertResource
    {
        public const string AlertActionTimeAndTracegraphCreatePlatformCanvas = "Session {0}: creating the {1}x{2} canvas for the time and trace graphs";
        public const string AlertActionTimeAndTracegraphCreatePlatformCanvasDone = "Session {0}: created the {1}x{2} canvas for the time and trace graphs";
        public const string AlertActionTracegraphCreatePlatformCanvas = "Session {0}: creating the {1}x{2} canvas for the trace graph";
        public const string AlertActionTracegraphCreatePlatformCanvasDone = "Session {0}: created the {1}x{2} canvas for the trace graph";
        public const string AlertActionTimegraphCreatePlatformCanvas = "Session {0}: creating the {1}x{2} canvas for the time graph";
        public const string AlertActionTimegraphCreatePlatformCanvasDone = "Session {0}: created the {1}x{2} canvas for the time graph";
        public const string AlertActionTracegraphSavePng = "Session {0}: saving the {1}x{2} image as PNG";
    }
}
