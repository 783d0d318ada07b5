/*
 * Defines claim-name constants and a static table of claim definitions, each entry pairing a
 * display string with a storage string plus a flag. The constants are plain literals, while every
 * string in the table comes from a call made once, when the type is first initialized. The table
 * holds seventeen entries: the flag is set on the first ten and cleared on the last seven. No code
 * in the class reads the table or the constants, and no code here links a constant to a table
 * entry.
 */
using System.Reflection;

namespace SharedWebAPI.Models
{
    [Obfuscation( ApplyToMembers = true )]
    public class WebClaimDefinition
    {
        #region Constants
        /// <summary>
        /// Because these are const, their values are compiled into each assembly that uses them, so
        /// a changed value only takes effect in another assembly after that assembly is rebuilt.
        /// </summary>
        public const string TARGET_MANAGEMENT_CLAIM = "TargetManagement";
        public const string SUMMARY_MANAGEMENT_CLAIM = "SummaryManagement";
        public const string USER_MANAGEMENT_CLAIM = "UserManagement";
        public const string SETTINGS_MANAGEMENT_CLAIM = "SettingsManagement";
        public const string ALERTS_MANAGEMENT_CLAIM = "AlertsManagement";
        public const string CLOUDCONNECT_MANAGEMENT_CLAIM = "CloudConnectManagement";
        public const string SESSIONS_MANAGEMENT_CLAIM = "SessionManagement";
        public const string LIVESHARE_MANAGEMENT_CLAIM = "LiveShareManagement";
        public const string STAFF_CLAIM = "Staff";
        public const string SIDEKICK_MANAGEMENT_CLAIM = "SidekickManagement";
        public const string SIMPLE_SIDEKICK = "SimpleSidekick";

        /// <summary>
        /// This second group holds seven claim names, all with the LSUser prefix. Like the group
        /// above, they are plain literals.
        /// </summary>
        public const string LSUSER_INC_SOLVE_EDITOR_CLAIM = "LSUserIncSolveEditor";
        public const string LSUSER_INC_EVENT_VIEWER_CLAIM = "LSUserIncEventViewer";
        public const string LSUSER_INC_EVENT_CREATOR_CLAIM = "LSUserIncEventCreator";
        public const string LSUSER_INC_EVENT_EDITOR_CLAIM = "LSUserIncEventEditor";
        public const string LSUSER_INC_LIVE_VIEW_CLAIM = "LSUserIncLiveView";
        public const string LSUSER_INC_MANAGE_CLAIM = "LSUserIncManage";
        public const string LSUSER_LIVESHARE_MANAGE_CLAIM = "LSUserLiveShareManage";
        #endregion

        /// <summary>
        /// This flag is set for each entry in Definitions. The class itself never reads it, so its
        /// effect lies with callers.
        /// </summary>
        public bool LoggedInUserConfigurable;
		/// <summary>
		/// This field and StorageString are both filled in Definitions from ap.fs calls during type
		/// initialization.
		/// </summary>
		public string DisplayString;
        public string StorageString;

        #region Definitions
        /// <summary>
        /// The static field initializer builds this table before the type is first used. If any
        /// ap.fs call throws, the error surfaces as a TypeInitializationException, and the type
        /// stays unusable afterwards.
        /// </summary>
        public static WebClaimDefinition[] Definitions = new WebClaimDefinition[]
        {
            new WebClaimDefinition()
            {
                // The flag is true for the first ten entries and false from the eleventh on, so
                // the order of entries splits the table into two groups.
                LoggedInUserConfigurable = true,
                DisplayString = ap.fs.n(),
                StorageString = ap.fs.O()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = true,
                DisplayString = ap.fs.o(),
                StorageString = ap.fs.P()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = true,
                DisplayString = ap.fs.p(),
                StorageString = ap.fs.Q()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = true,
                DisplayString = ap.fs.q(),
                StorageString = ap.fs.R()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = true,
                DisplayString = ap.fs.r(),
                StorageString = ap.fs.S()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = true,
                DisplayString = ap.fs.s(),
                StorageString = ap.fs.T()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = true,
                DisplayString = ap.fs.t(),
                StorageString = ap.fs.U()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = true,
                DisplayString = ap.fs.u(),
                StorageString = ap.fs.V()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = true,
                DisplayString = ap.fs.v(),
                StorageString = ap.fs.v()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = true,
                DisplayString = ap.fs.W(),
                StorageString = ap.fs.w()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = false,
                DisplayString = ap.fs.X(),
                StorageString = ap.fs.x()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = false,
                DisplayString = ap.fs.Y(),
                StorageString = ap.fs.y()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = false,
                DisplayString = ap.fs.Z(),
                StorageString = ap.fs.z()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = false,
                DisplayString = ap.fs.aA(),
                StorageString = ap.fs.aa()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = false,
                DisplayString = ap.fs.aB(),
                StorageString = ap.fs.ab()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = false,
                DisplayString = ap.fs.aC(),
                StorageString = ap.fs.ac()
            },
            new WebClaimDefinition()
            {
                LoggedInUserConfigurable = false,
                DisplayString = ap.fs.aD(),
                StorageString = ap.fs.ad()
            }
        };
        #endregion
    }
}
