using System;
using Seldevel.Licensing;

namespace b
{
    /// <summary>
    /// The pages of the user's account on the vendor's site for a licence (its key named in the link), and which modes
    /// they count as Pro.
    /// </summary>
    public static class AccountLinks
    {
        private const string AccountUrl = "http://help.example/account";

        /// <summary>The account's page.</summary>
        public static string d(ILicense license) => Page(string.Empty, license);

        /// <summary>The page that renews the licence's maintenance.</summary>
        public static string F(ILicense license) => Page("/renew", license);

        /// <summary>The page that lists the devices the licence is active on.</summary>
        public static string E(ILicense license) => Page("/devices", license);

        /// <summary>The page that buys more seats for the licence.</summary>
        public static string D(ILicense license) => Page("/seats", license);

        /// <summary>Whether a mode is Pro.</summary>
        public static bool A(LicenseStatusMode mode) => mode == LicenseStatusMode.Professional;

        private static string Page(string path, ILicense license)
        {
            string key = license?.LicenseKeyCode;
            return AccountUrl + path + (string.IsNullOrEmpty(key) ? string.Empty : "?key=" + Uri.EscapeDataString(key));
        }
    }
}
