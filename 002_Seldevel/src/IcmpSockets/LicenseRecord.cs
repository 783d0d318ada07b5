using System;
using System.Collections.Generic;
using System.Linq;
using aka;
using DeviceDiscovery;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;

namespace IcmpSockets
{
	// A licence as the licence service knows it: a key, the server's signed bundle for it (DeviceDiscovery.LicenseRecord)
	// and the mode it entitles to. Without a bundle that verifies it is the unlicensed one: Free.
	public class LicenseRecord : ILicense
	{
		// The public key the server's bundles are verified against (LicenseService.SetStaticToken); with none, no bundle verifies.
		public static string Va;
		readonly LicenseService service;
		string id = Guid.NewGuid ().ToString ("N");
		string machineId;
		string key;
		string username;
		string email;
		bool applied;
		DeviceDiscovery.LicenseRecord bundle;
		LicenseStatusMode mode = LicenseStatusMode.Free;
		LicenseStatusMode effectiveMode = LicenseStatusMode.Free;
		EntitlementSource source;
		InvalidReason reason;
		ExceptionBundle exceptionBundle;
		bool locked;

		public LicenseRecord (LicenseService service)
		{
			this.service = service;
			service.RegisterLicense (this);
		}

		// Whether a key can be applied at all; every key needs the licence server to confirm it.
		public static bool A (string key, out KeyApplyResult result, out string error)
		{
			result = new KeyApplyResult { RequiresServerCheck = true };
			error = string.IsNullOrWhiteSpace (key) ? "Enter a licence key." : null;
			return error == null;
		}

		public void B (string machineId)
		{
			this.machineId = machineId;
		}

		// The key as entered: until the server confirms it, it entitles to nothing.
		public void A (string key, string username)
		{
			this.key = key;
			this.username = username;
			Fail (A (key, out KeyApplyResult result, out string error) ? InvalidReason.ServerCheckRequired : InvalidReason.InvalidKeyString);
		}

		// The bundle the server sent for the key.
		public void A (DeviceDiscovery.LicenseRecord record, string key, string username)
		{
			bundle = record;
			this.key = key;
			this.username = username;
			source = EntitlementSource.Bundle;
			InvalidReason why = Check (record);
			if (why != InvalidReason.None) {
				Fail (why);
				return;
			}
			reason = InvalidReason.None;
			mode = effectiveMode = record.GetStatus ();
		}

		public void A (Exception err)
		{
			exceptionBundle = new ExceptionBundle (err);
			Fail (InvalidReason.ExceptionOccured);
		}

		public void A (ExceptionBundle exception)
		{
			exceptionBundle = exception;
		}

		// The licence stored by the service (its bundle and the mode last applied), checked again.
		public void x ()
		{
			LicenseToken token = service.Platform;
			if (token.HasPayload ()) {
				DeviceDiscovery.LicenseRecord record = DeviceDiscovery.LicenseRecord.FromPayload (Messages2.DR () + "=" + token.ExtractHeader () + Messages2.m () + Messages2.Dr () + "=" + token.ExtractBody (), Va);
				A (record, record.GetLicenseKey (), record.GetCustomerName ());
			}
			if (reason == InvalidReason.None && token.StatusMode != LicenseStatusMode.Unknown) {
				c (token.StatusMode);
			}
		}

		// Uses the licence in the given mode from now on, and stores it so. A mode it does not entitle to (a licence the
		// server has not accepted entitles to Free only) leaves it in Free, the unlicensed mode, and stores nothing.
		public void c (LicenseStatusMode type)
		{
			if (type == LicenseStatusMode.Free) {
				reason = InvalidReason.None;
			}
			if (Entitles (type)) {
				effectiveMode = type;
			} else {
				reason = InvalidReason.EffectiveModeNotEntitled;
				effectiveMode = LicenseStatusMode.Free;
			}
			D (type);
		}

		// Stores the licence and the mode for the next start: only a mode it entitles to.
		public void D (LicenseStatusMode type)
		{
			if (!Entitles (type)) {
				return;
			}
			service.Platform.StatusMode = type;
			service.Platform.SetPayload (bundle?.GetRawAttribute (Messages2.DR ()), bundle?.GetRawAttribute (Messages2.Dr ()));
		}

		public string[] A (bool incBundleValues, bool includeKey)
		{
			List<string> info = new List<string> { "Licence: " + id, "Mode: " + mode, "Effective mode: " + effectiveMode, "Source: " + source, "Invalid reason: " + reason };
			if (includeKey) {
				info.Add ("Key: " + key);
			}
			if (incBundleValues && bundle != null) {
				info.Add ("Bundle: " + bundle.Serialize ());
			}
			return info.ToArray ();
		}

		InvalidReason Check (DeviceDiscovery.LicenseRecord record)
		{
			if (!record.GetIsTrial ()) {
				// GetIsTrial holds whether the signature verified
				return InvalidReason.InvalidSignature;
			}
			if (!string.IsNullOrEmpty (record.GetDeviceId ()) && !record.GetDeviceId ().Split (Environment.NewLine).Contains (machineId)) {
				return InvalidReason.MachineIDMismatch;
			}
			if (!string.IsNullOrEmpty (key) && record.GetLicenseKey () != key) {
				return InvalidReason.KeyCodeMismatch;
			}
			if (record.IsIssued ()) {
				// the bundle's end date (GetIssuedAt) has passed
				return InvalidReason.BundleExpired;
			}
			if (record.GetIsRevoked ()) {
				return InvalidReason.StopTimeExpired;
			}
			if (record.GetIsPerpetual () && record.IsSubscriptionExpired ()) {
				return InvalidReason.SubscriptionExpired;
			}
			return record.GetStatus () == LicenseStatusMode.Unknown ? InvalidReason.EditionNotEntitled : InvalidReason.None;
		}

		bool Entitles (LicenseStatusMode type)
		{
			return Entitles (mode, type);
		}

		// The mode covers what the type needs: Free is covered by every mode, Standard by Professional too.
		public static bool Entitles (LicenseStatusMode mode, LicenseStatusMode type)
		{
			return type == LicenseStatusMode.Free || type == mode || (mode == LicenseStatusMode.Professional && type == LicenseStatusMode.Standard);
		}

		void Fail (InvalidReason why)
		{
			reason = why;
			effectiveMode = LicenseStatusMode.Unknown;
		}

		public void Apply (LicenseStatusMode effectiveMode)
		{
			service.ApplyLicense (id, effectiveMode);
		}

		// Both ask the server again for the key; what it answers comes as RemoteLicenseApplied.
		public void ContinueOveruse ()
		{
			RefreshFromServer ();
		}

		public void RefreshFromServer ()
		{
			service.ActivateLicenseKeyAsync (key, username, Email);
		}

		public bool HasServerFlag (string FlagName)
		{
			return bundle?.GetFeatures ()?.Contains (FlagName) ?? false;
		}

		public string ServerValue (string ParamName)
		{
			return bundle?.GetAttribute (ParamName);
		}

		public void LockLicense ()
		{
			locked = true;
		}

		public bool IsFreeMode ()
		{
			return effectiveMode == LicenseStatusMode.Free;
		}

		public bool IsStdMode ()
		{
			return effectiveMode == LicenseStatusMode.Standard;
		}

		public bool IsProMode ()
		{
			return effectiveMode == LicenseStatusMode.Professional;
		}

		public bool IsSidekickMode ()
		{
			return effectiveMode == LicenseStatusMode.Sidekick;
		}

		public bool IsCloudConnectEnabled ()
		{
			return HasServerFlag ("CloudConnect");
		}

		public bool IsMaintenanceActive ()
		{
			return GetEOMTDate () > DateTime.UtcNow;
		}

		// The setters are for a licence read from the engine service's connection (it has no service or bundle of its own).
		public LicenseStatusMode EffectiveMode { get => effectiveMode; private set => effectiveMode = value; }

		public LicenseStatusMode Mode { get => mode; private set => mode = value; }

		public EntitlementSource Source { get => source; private set => source = value; }

		public InvalidReason InvalidReason { get => reason; private set => reason = value; }

		public ExceptionBundle ExceptionBundle { get => exceptionBundle; private set => exceptionBundle = value; }

		public string LicenseKeyCode { get => key; private set => key = value; }

		public string Username { get => username; private set => username = value; }

		public string Email { get => bundle?.GetEmail () ?? email; private set => email = value; }

		public string LicenseID { get => id; private set => id = value; }

		public bool IsApplied { get => service != null ? service.GetCurrent () == this : applied; private set => applied = value; }

		public string GetLicenseChecksum ()
		{
			return id;
		}

		public string GetMessage ()
		{
			return bundle?.GetStatusText ();
		}

		public bool IsValid ()
		{
			return reason == InvalidReason.None;
		}

		// Locked by the server (its "locked" tag) or by the program.
		public bool IsFraud ()
		{
			return locked || (bundle?.GetIsLocked () ?? false);
		}

		public bool ComponentMode ()
		{
			return HasServerFlag ("Component");
		}

		public bool HasAssignedEntitlement ()
		{
			return bundle?.GetIsPerpetual () ?? false;
		}

		public bool IsOutOfSubscription ()
		{
			return HasAssignedEntitlement () && bundle.IsSubscriptionExpired ();
		}

		public SubscriptionStatus GetSubscriptionState ()
		{
			return bundle?.GetSubscriptionState () ?? SubscriptionStatus.Terminated;
		}

		public DateTime GetEOMTDate ()
		{
			return bundle?.GetExpiresOn () ?? default (DateTime);
		}

		public DateTime? GetGracePeriodEnd ()
		{
			return HasAssignedEntitlement () ? bundle.GetGraceEnd () : (DateTime?)null;
		}

		// Holds nothing to release.
		public void Dispose ()
		{
		}
	}
}
