using System;
using System.Threading.Tasks;
using Remoting;

namespace Seldevel.Licensing
{
	// Callers' other names: Registry = KeyCode, LicenseServer = Bundle.
	[ Contract( 1 ) ]
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
		public enum EntitlementSource
	{
		/// <summary>
		/// Bundle, KeyCode and Trial get 1, 2 and 3 from their position. Inserting a member ahead
		/// of any of them renumbers the ones that follow.
		/// </summary>
		None = 0,
		Bundle,
		KeyCode,
		Trial
	}

	[ Contract( 1 ) ]
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public interface ILicense : IDisposable
	{
		void Apply( LicenseStatusMode effectiveMode );
		void ContinueOveruse();
		void RefreshFromServer();
		bool HasServerFlag( string FlagName );
		string ServerValue( string ParamName );
		void LockLicense();

		bool IsFreeMode();
		bool IsStdMode();
		bool IsProMode();
		bool IsSidekickMode();

		bool IsCloudConnectEnabled();

		bool IsMaintenanceActive();

		// The [Member]s are what a licence carries over the connection to the engine service.
		/// <summary>The mode in use; may be below <see cref="Mode"/> when the user chose so.</summary>
		[ Member( 1 ) ]
		LicenseStatusMode EffectiveMode { get; }
		/// <summary>The mode this licence entitles to.</summary>
		[ Member( 2 ) ]
		LicenseStatusMode Mode { get; }
		[ Member( 3 ) ]
		EntitlementSource Source { get; }
		[ Member( 4 ) ]
		InvalidReason InvalidReason { get; }
		[ Member( 5 ) ]
		ExceptionManagement.ExceptionBundle ExceptionBundle { get; }
		[ Member( 6 ) ]
		string LicenseKeyCode { get; }
		[ Member( 7 ) ]
		string Username { get; }
		[ Member( 8 ) ]
		string Email { get; }
		/// <summary>The id the licence service keeps this licence under (<see cref="GetLicenseChecksum"/>).</summary>
		[ Member( 9 ) ]
		string LicenseID { get; }
		/// <summary>Whether this is the licence the service uses now (applied).</summary>
		[ Member( 10 ) ]
		bool IsApplied { get; }
		/// <summary>The id the licence service keeps this licence under.</summary>
		string GetLicenseChecksum();
		string GetMessage();
		bool IsValid();
		bool IsFraud();
		bool ComponentMode();
		bool HasAssignedEntitlement();
		bool IsOutOfSubscription();
		SubscriptionStatus GetSubscriptionState();
		DateTime GetEOMTDate();
		/// <summary>
		/// This is nullable, unlike GetEOMTDate, so callers must handle a licence that has no
		/// grace-period end.
		/// </summary>
		DateTime? GetGracePeriodEnd();
	}

	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public interface ILicenseService
	{
		event DeviceDiscovery.LicenseHandler LicenseApplied;
		event DeviceDiscovery.LicenseHandler RemoteLicenseApplied;
		bool CanApplyLicenseKey( string licenseKey, out DeviceDiscovery.KeyApplyResult parsedKey, out string error );
		ILicense ValidateLicense();
		Task<ILicense> ValidateLicenseKey( string licenseKey, string username, string email, string overuseOverride );
		Task<ILicense> HandlePowerUpUrl( Uri uri );
		void ApplyLicense( string licenseID, LicenseStatusMode effectiveMode );
		void ContinueOveruse( string licenseID );
		void RefreshFromServer( string licenseID );
		ILicense ChangeEffectiveMode( LicenseStatusMode mode );
		void ApplyLicenseOnRestart( string licenseID, LicenseStatusMode mode );
		ILicense GetCurrent();
		string[] GetDebugInfo( bool incBundleValues, bool includeKey );
		LicenseStatusMode GetStoredEffectiveMode();
	}

	// Callers' other names: Unknown = None, Demo = TrialExpired, OsVersionUpgradeRequired = VersionMismatch, Unregistered = KeyNotOK, Revoked = StopTimeExpired, Expired = SubscriptionExpired, UpdateRenewRequired = ServerCheckRequired, DeviceActivationLimitExceeded and CommunityLimitExceeded = Overuse.
	[Contract(1)]
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
		public enum InvalidReason
	{
		/// <summary>
		/// Every value is explicit and they run from 0 to 19, so a new reason takes 20. None (0) is
		/// also what an unset InvalidReason reads as.
		/// </summary>
		None = 0,
		KeyNotOK = 1,
		InvalidSignature = 2,
		BundleExpired = 3,
		MaintenanceExpired = 4,
		StopTimeExpired = 5,
		SubscriptionExpired = 6,
		EditionNotEntitled = 7,
		MachineIDMismatch = 8,
		VersionMismatch = 9,
		KeyCodeMismatch = 10,
		InvalidKeyString = 11,
		ServerCheckRequired = 12,
		KeyMaintenanceExpired = 13,
		TempKeyExpired = 14,
		WrongProduct = 15,
		TrialExpired = 16,
		Overuse = 17,
		EffectiveModeNotEntitled = 18,
		ExceptionOccured = 19,
	}

	// Callers' other names: None, MustBeConnected, Expired, Invalid = Unknown; Registered, Trial = Standard; Full, Pro, Licensed, Genuine, Activated = Professional; Readonly, Trialware, UnlicensedMode = Free; Managed, TempEnterprise = Sidekick; Valid = Free (freeware banner) or Professional (web editing).
	[Contract(1)]
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
		public enum LicenseStatusMode
	{
		/// <summary>
		/// The numbers don't follow tier order. Free is 100 and Sidekick is 112, both above
		/// Professional (3), and 2 is unused. Use the Is...Mode checks rather than &lt; or &gt; to
		/// compare modes. Listing Sidekick before Free changes neither value.
		/// </summary>
		Unknown = 0,
		Standard = 1,
		Professional = 3,
		Sidekick = 112,
		Free = 100
	}

	// Callers' other names: GracePeriod = Failed, Expired = Terminated.
	[Contract(1)]
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
		public enum SubscriptionStatus
	{
		/// <summary>
		/// Terminated is 0, so an unset SubscriptionStatus reads as Terminated, not Active.
		/// </summary>
		Terminated = 0,
		Active = 1,
		Cancelled = 2,
		Failed = 3,
		ExpiredNoServer = 4
	}
}
