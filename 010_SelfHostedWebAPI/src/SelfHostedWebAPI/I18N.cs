namespace SelfHostedWebAPI
{
    /// <summary>
    /// The web API's answers shown to the user.
    /// </summary>
    public static class I18N
    {
        public static string UserDeleted() => "User deleted.";

        public static string ActivationLinkSent() => "Activation link sent.";
    }
}
