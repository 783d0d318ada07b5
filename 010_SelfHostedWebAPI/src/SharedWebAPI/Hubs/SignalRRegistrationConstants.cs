using System.Reflection;
using Strings;

namespace SharedWebAPI.Hubs
{
    /// <summary>
    /// The names of the pushes the hub sends (SelfHostedEventBroadcastingService) and the prefix of a target's comment group.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public static class SignalRRegistrationConstants
    {
        public static readonly string CC_ACCOUNT_CHANGED = StringDecoder.GetString032();
        public static readonly string SUMMARY_LIST_CHANGED = StringDecoder.GetString033();
        public static readonly string SETTINGS_CHANGED = StringDecoder.GetString034();
        public static readonly string TRIAL_UPDATED = StringDecoder.GetString035();
        public static readonly string COLL_TRACE_EVENT = StringDecoder.GetString036();
        public static readonly string COMMENT_CHANGED = StringDecoder.GetString037();
        public static readonly string SIGNALROUTE_CHANGED = StringDecoder.GetString038();
        public static readonly string SUMARY_TRACE_EVENT = StringDecoder.GetString039();
        public static readonly string SUMMARY_CHANGED = StringDecoder.GetString040();
        public static readonly string USER_UPDATED = StringDecoder.GetString041();

        public const string COMMENT_GROUP_NOTIFICATION_PREFIX = "comments-";
    }
}
