using System;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;

namespace IcmpSockets
{
	// The current licence as the licence service hands it to a remote caller: every question goes to that licence.
	public class RemoteLicense : ILicense
	{
		readonly ILicense license;

		public RemoteLicense (ILicense license)
		{
			this.license = license;
		}

		public void Apply (LicenseStatusMode effectiveMode) => license.Apply (effectiveMode);
		public void ContinueOveruse () => license.ContinueOveruse ();
		public void RefreshFromServer () => license.RefreshFromServer ();
		public bool HasServerFlag (string FlagName) => license.HasServerFlag (FlagName);
		public string ServerValue (string ParamName) => license.ServerValue (ParamName);
		public void LockLicense () => license.LockLicense ();
		public bool IsFreeMode () => license.IsFreeMode ();
		public bool IsStdMode () => license.IsStdMode ();
		public bool IsProMode () => license.IsProMode ();
		public bool IsSidekickMode () => license.IsSidekickMode ();
		public bool IsCloudConnectEnabled () => license.IsCloudConnectEnabled ();
		public bool IsMaintenanceActive () => license.IsMaintenanceActive ();
		public LicenseStatusMode EffectiveMode => license.EffectiveMode;
		public LicenseStatusMode Mode => license.Mode;
		public EntitlementSource Source => license.Source;
		public InvalidReason InvalidReason => license.InvalidReason;
		public ExceptionBundle ExceptionBundle => license.ExceptionBundle;
		public string LicenseKeyCode => license.LicenseKeyCode;
		public string Username => license.Username;
		public string Email => license.Email;
		public string LicenseID => license.LicenseID;
		public bool IsApplied => license.IsApplied;
		public string GetLicenseChecksum () => license.GetLicenseChecksum ();
		public string GetMessage () => license.GetMessage ();
		public bool IsValid () => license.IsValid ();
		public bool IsFraud () => license.IsFraud ();
		public bool ComponentMode () => license.ComponentMode ();
		public bool HasAssignedEntitlement () => license.HasAssignedEntitlement ();
		public bool IsOutOfSubscription () => license.IsOutOfSubscription ();
		public SubscriptionStatus GetSubscriptionState () => license.GetSubscriptionState ();
		public DateTime GetEOMTDate () => license.GetEOMTDate ();
		public DateTime? GetGracePeriodEnd () => license.GetGracePeriodEnd ();

		// The licence it stands for stays the service's.
		public void Dispose ()
		{
		}
	}
}
