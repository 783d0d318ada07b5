namespace SharedWebAPI
{
    /// <summary>
    /// Names the web API's parts share.
    /// </summary>
    public static class Constants
    {
        public static class WebServer
        {
            // the authentication type of the root user's identity (SessionAwareAuthorizationService)
            public const string WebServerAuthenticationScheme = "RootUser";
        }
    }
}
