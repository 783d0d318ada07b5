namespace Seldevel.Licensing
{
	public static class LicenseModeHelper
	{
		/// <summary>
		/// Whether a licence mode may take session data out of the program; Free may not (its e-mails carry no data file).
		/// </summary>
		public static bool AllowsExport (LicenseStatusMode mode)
		{
			return mode != LicenseStatusMode.Free && mode != LicenseStatusMode.Unknown;
		}
	}
}
