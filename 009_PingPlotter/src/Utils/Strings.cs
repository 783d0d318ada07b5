namespace Utils
{
    // The text of the database migration prompt; each member returns its English text, chosen from how its callers use it.
    public static class Strings
    {
        public static string OK => "OK";
        public static string Cancel => "Cancel";
        public static string ReportBug => "Report a Problem";
        public static string OldDataBaseHowToUprade => "How to Upgrade";
        public static string OldDataBaseCouldNotRename => "The old database could not be renamed.";
        public static string OldDatabaseSupportNotice => "The user reported a problem moving the old database to the new format.";
    }
}
