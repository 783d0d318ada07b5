namespace ap
{
    /// <summary>
    /// Texts of the shared web API: the claims' display and storage names (WebClaimDefinition) and the PP2 download's.
    /// </summary>
    internal static class fs
    {
        public static string n() => "Target Management";
        public static string O() => "TargetManagement";
        public static string o() => "Summary Management";
        public static string P() => "SummaryManagement";
        public static string p() => "User Management";
        public static string Q() => "UserManagement";
        public static string q() => "Settings Management";
        public static string R() => "SettingsManagement";
        public static string r() => "Alerts Management";
        public static string S() => "AlertsManagement";
        public static string s() => "Cloud Connect Management";
        public static string T() => "CloudConnectManagement";
        public static string t() => "Session Management";
        public static string U() => "SessionManagement";
        public static string u() => "Live Share Management";
        public static string V() => "LiveShareManagement";
        public static string v() => "Staff";
        public static string W() => "Sidekick Management";
        public static string w() => "SidekickManagement";
        public static string X() => "Incident Solve Editor";
        public static string x() => "LSUserIncSolveEditor";
        public static string Y() => "Incident Event Viewer";
        public static string y() => "LSUserIncEventViewer";
        public static string Z() => "Incident Event Creator";
        public static string z() => "LSUserIncEventCreator";
        public static string aA() => "Incident Event Editor";
        public static string aa() => "LSUserIncEventEditor";
        public static string aB() => "Incident Live View";
        public static string ab() => "LSUserIncLiveView";
        public static string aC() => "Incident Manager";
        public static string ac() => "LSUserIncManage";
        public static string aD() => "Live Share Links Manager";
        public static string ad() => "LSUserLiveShareManage";
        public static string aI() => "No collector ID given";
        public static string ai() => "Collector ";
        public static string aJ() => " not found";
        public static string aj() => "application/octet-stream";
        public static string aK() => ".pp2";
    }
}
