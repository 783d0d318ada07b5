/*
 * Mutable holder for a license dialog's outcome: the action taken, the chosen status mode and a
 * license, each read and written through a get/set pair.
 */
namespace Ui
{
	public class LicenseResult
	{
		/// <summary>
		/// LicenseDialogBase.OnResult treats this field's default value as "no result yet".
		/// </summary>
		private ResultKind action;

		private Seldevel.Licensing.LicenseStatusMode status;

		private Seldevel.Licensing.ILicense license;

		public ResultKind GetAction()
		{
			return action;
		}

		public void SetAction(ResultKind value)
		{
			action = value;
		}

		public Seldevel.Licensing.LicenseStatusMode GetStatus()
		{
			return status;
		}

		public void SetStatus(Seldevel.Licensing.LicenseStatusMode value)
		{
			status = value;
		}

		public Seldevel.Licensing.ILicense GetLicense()
		{
			return license;
		}

		public void SetLicense(Seldevel.Licensing.ILicense value)
		{
			license = value;
		}
	}
}
