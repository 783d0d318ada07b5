/*
 * Builds a license record from signed text. LoadLicense splits the text into key=value lines kept
 * in rawAttributes. Only when both the payload entry and the signature entry are present, and
 * RSAPublicKeyUtil.Verify accepts them, does it parse the decoded payload into attributes. Each
 * known attribute is then converted: dates go through ParseUtcDate, Base64 fields are decoded and
 * comma lists are split, and the results are stored in private fields read through the public Get
 * methods. ReadClockSkew runs before any date is parsed because ParseUtcDate subtracts the skew it
 * stores. The Is* methods compare the stored dates with DateTime.UtcNow.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using aka;
using Seldevel.Licensing;
using Seldevel.Utils;

namespace DeviceDiscovery
{
    /// <summary>
    /// Setters are private, so field values change only through LoadLicense and ClearStatusText. A
    /// field whose attribute is absent keeps its value from an earlier load unless LoadLicense
    /// explicitly resets it.
    /// </summary>
    public class LicenseRecord
    {
		private DateTime issuedAt;

		private Version appVersion;

		private string product;

		private string edition;

		private string[] features;

		/// <summary>
		/// Holds the boolean result of the signature check in LoadLicense. It is also set to true
		/// when the Messages2.Dx() attribute equals Messages2.aj().
		/// </summary>
		private bool isTrial;

		/// <summary>
		/// Set through ParseUtcDate, so the value is already shifted by clockSkew and marked as
		/// UTC.
		/// </summary>
		private DateTime lastCheckUtc;

		/// <summary>
		/// Compared against a UTC time by IsCheckDue. It stays DateTime.MinValue if no check date
		/// was ever loaded, which makes every check due.
		/// </summary>
		private DateTime nextCheckUtc;

		/// <summary>
		/// Reset to LicenseStatusMode.Unknown at the start of each status read in LoadLicense.
		/// </summary>
		private LicenseStatusMode status;

		private int seats;

		private bool isOffline;

		/// <summary>
		/// Set to 0 when the Messages2.Dx() value is not an integer.
		/// </summary>
		private int graceDays;

		private string customerName;

		private string[] modules;

		private string email;

		private string[] tags;

		private string deviceId;

		private string licenseKey;

		private Uri activationUrl;

		/// <summary>
		/// Holds the complete, unparsed text last passed to LoadLicense.
		/// </summary>
		private string serverToken;

        [SpecialName]
        public DateTime GetIssuedAt() => issuedAt;

        [SpecialName]
        private void SetIssuedAt(DateTime value)
        {
            issuedAt = value;
        }

        [SpecialName]
        public Version GetAppVersion() => appVersion;

        [SpecialName]
        private void SetAppVersion(Version value)
        {
            appVersion = value;
        }

        [SpecialName]
        public string GetProduct() => product;

        [SpecialName]
        private void SetProduct(string value)
        {
            product = value;
        }

        [SpecialName]
        public string GetEdition() => edition;

        [SpecialName]
        private void SetEdition(string value)
        {
            edition = value;
        }

        [SpecialName]
        public string[] GetFeatures() => features;

        [SpecialName]
        private void SetFeatures(string[] value)
        {
            features = value;
        }

        [SpecialName]
        public bool GetIsTrial() => isTrial;

        [SpecialName]
        private void SetIsTrial(bool value)
        {
            isTrial = value;
        }

        [SpecialName]
        public DateTime GetLastCheckUtc() => lastCheckUtc;

        [SpecialName]
        private void SetLastCheckUtc(DateTime value)
        {
            lastCheckUtc = value;
        }

        [SpecialName]
        public DateTime GetNextCheckUtc() => nextCheckUtc;

        [SpecialName]
        private void SetNextCheckUtc(DateTime value)
        {
            nextCheckUtc = value;
        }

        [SpecialName]
        public LicenseStatusMode GetStatus() => status;

        [SpecialName]
        private void SetStatus(LicenseStatusMode value)
        {
            status = value;
        }

        [SpecialName]
        public int GetSeats() => seats;

        [SpecialName]
        private void SetSeats(int value)
        {
            seats = value;
        }

        [SpecialName]
        public bool GetIsOffline() => isOffline;

        [SpecialName]
        private void SetIsOffline(bool value)
        {
            isOffline = value;
        }

        [SpecialName]
        public int GetGraceDays() => graceDays;

        [SpecialName]
        private void SetGraceDays(int value)
        {
            graceDays = value;
        }

        [SpecialName]
        public string GetCustomerName() => customerName;

        [SpecialName]
        private void SetCustomerName(string value)
        {
            customerName = value;
        }

        [SpecialName]
        public string[] GetModules() => modules;

        [SpecialName]
        private void SetModules(string[] value)
        {
            modules = value;
        }

        [SpecialName]
        public string GetEmail() => email;

        [SpecialName]
        private void SetEmail(string value)
        {
            email = value;
        }

        [SpecialName]
        public string[] GetTags() => tags;

        [SpecialName]
        private void SetTags(string[] value)
        {
            tags = value;
        }

        [SpecialName]
        public string GetDeviceId() => deviceId;

        [SpecialName]
        private void SetDeviceId(string value)
        {
            deviceId = value;
        }

        [SpecialName]
        public string GetLicenseKey() => licenseKey;

        [SpecialName]
        private void SetLicenseKey(string value)
        {
            licenseKey = value;
        }

        [SpecialName]
        public Uri GetActivationUrl() => activationUrl;

        [SpecialName]
        private void SetActivationUrl(Uri value)
        {
            activationUrl = value;
        }

        [SpecialName]
        public string GetServerToken() => serverToken;

        [SpecialName]
        private void SetServerToken(string value)
        {
            serverToken = value;
        }

		/// <summary>
		/// Null means no expiry date, and IsExpired then returns false.
		/// </summary>
		private DateTime? expiresOn;

		private bool isPerpetual;

		/// <summary>
		/// Read only when the perpetual flag is set; otherwise it keeps its previous or default
		/// value.
		/// </summary>
		private DateTime periodEnd;

		private DateTime graceEnd;

		/// <summary>
		/// Decides whether IsSubscriptionExpired compares against graceEnd or periodEnd.
		/// </summary>
		private SubscriptionStatus subscriptionState;

		private bool autoRenew;

		private string planName;

		private string orderNumber;

		private bool isActivated;

		/// <summary>
		/// True whenever the Messages2.de() attribute is present and non-empty.
		/// </summary>
		private bool isRevoked;

		private string statusText;

		private float? usageRatio;

		private bool isLocked;

		private bool isBeta;

		private bool isSandbox;

		/// <summary>
		/// Joins only the verified attributes, not rawAttributes, in dictionary enumeration order.
		/// Each entry is written as key, Messages2.BE(), value, with no escaping of either part.
		/// </summary>
		public string Serialize()
		{
			return string.Join(Messages2.i(), attributes.Select((KeyValuePair<string, string> pair) => pair.Key + Messages2.BE() + pair.Value).ToArray());
		}

        [SpecialName]
        public DateTime? GetExpiresOn() => expiresOn;

        [SpecialName]
        private void SetExpiresOn(DateTime? value)
        {
            expiresOn = value;
        }

        [SpecialName]
        public bool GetIsPerpetual() => isPerpetual;

        [SpecialName]
        private void SetIsPerpetual(bool value)
        {
            isPerpetual = value;
        }

        [SpecialName]
        public DateTime GetPeriodEnd() => periodEnd;

        [SpecialName]
        private void SetPeriodEnd(DateTime value)
        {
            periodEnd = value;
        }

        [SpecialName]
        public DateTime GetGraceEnd() => graceEnd;

        [SpecialName]
        private void SetGraceEnd(DateTime value)
        {
            graceEnd = value;
        }

        [SpecialName]
        public SubscriptionStatus GetSubscriptionState() => subscriptionState;

        [SpecialName]
        private void SetSubscriptionState(SubscriptionStatus value)
        {
            subscriptionState = value;
        }

        [SpecialName]
        public bool GetAutoRenew() => autoRenew;

        [SpecialName]
        private void SetAutoRenew(bool value)
        {
            autoRenew = value;
        }

        [SpecialName]
        public string GetPlanName() => planName;

        [SpecialName]
        private void SetPlanName(string value)
        {
            planName = value;
        }

        [SpecialName]
        public string GetOrderNumber() => orderNumber;

        [SpecialName]
        private void SetOrderNumber(string value)
        {
            orderNumber = value;
        }

        [SpecialName]
        public bool GetIsActivated() => isActivated;

        [SpecialName]
        private void SetIsActivated(bool value)
        {
            isActivated = value;
        }

        [SpecialName]
        public bool GetIsRevoked() => isRevoked;

        [SpecialName]
        private void SetIsRevoked(bool value)
        {
            isRevoked = value;
        }

        [SpecialName]
        public string GetStatusText() => statusText;

        [SpecialName]
        private void SetStatusText(string value)
        {
            statusText = value;
        }

        [SpecialName]
        public float? GetUsageRatio() => usageRatio;

        [SpecialName]
        private void SetUsageRatio(float? value)
        {
            usageRatio = value;
        }

        [SpecialName]
        public bool GetIsLocked() => isLocked;

        [SpecialName]
        private void SetIsLocked(bool value)
        {
            isLocked = value;
        }

        [SpecialName]
        public bool GetIsBeta() => isBeta;

        [SpecialName]
        private void SetIsBeta(bool value)
        {
            isBeta = value;
        }

        [SpecialName]
        public bool GetIsSandbox() => isSandbox;

        [SpecialName]
        private void SetIsSandbox(bool value)
        {
            isSandbox = value;
        }

		/// <summary>
		/// Filled only from a payload whose signature verified. Keys compare case-insensitively, so
		/// "Key" and "key" are one entry.
		/// </summary>
		private Dictionary<string, string> attributes;

		/// <summary>
		/// Every key=value line of the outer text, kept whether or not the signature check
		/// succeeds.
		/// </summary>
		private Dictionary<string, string> rawAttributes;

		/// <summary>
		/// Offset subtracted from every parsed date. It is zero unless the Messages2.dK() attribute
		/// holds an integer number of minutes.
		/// </summary>
		private TimeSpan clockSkew;

		/// <summary>
		/// The case-insensitive comparers make lookups such as GetAttribute ignore key case.
		/// </summary>
		public LicenseRecord()
		{
			attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			rawAttributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		public void ClearStatusText()
		{
			SetStatusText(null);
		}

		/// <summary>
		/// Returns Messages2.F() rather than null for a missing key, so callers cannot tell a
		/// missing key from a stored value equal to it.
		/// </summary>
		public string GetAttribute(string key)
		{
			string value;
			if (attributes.TryGetValue(key, out value))
			{
				return value;
			}
			return Messages2.F();
		}

		public string GetRawAttribute(string key)
		{
			string value;
			if (rawAttributes.TryGetValue(key, out value))
			{
				return value;
			}
			return Messages2.F();
		}

		/// <summary>
		/// The next LoadLicense clears rawAttributes, so values set here last only until then.
		/// </summary>
		public void SetRawAttribute(string key, string value)
		{
			rawAttributes[key] = value;
		}

        [SpecialName]
        public bool IsExpired() 
        {
            if (GetExpiresOn().HasValue)
            {
                return GetExpiresOn().Value < DateTime.UtcNow;
            }
            return false;
        }

        /// <summary>
        /// graceEnd defaults to DateTime.MinValue when never loaded, so this returns true for
        /// non-perpetual licenses.
        /// </summary>
        [SpecialName]
        public bool IsGraceExpired() => GetGraceEnd() < DateTime.UtcNow;

        /// <summary>
        /// Active and Failed subscriptions count as expired only after graceEnd; every other state
        /// uses periodEnd. Example: Failed, periodEnd yesterday, graceEnd next week gives false;
        /// Cancelled with the same dates gives true.
        /// </summary>
        [SpecialName]
        public bool IsSubscriptionExpired() 
        {
            if (GetSubscriptionState() == SubscriptionStatus.Active || GetSubscriptionState() == SubscriptionStatus.Failed)
            {
                return GetGraceEnd() < DateTime.UtcNow;
            }
            return GetPeriodEnd() < DateTime.UtcNow;
        }

        /// <summary>
        /// False when defaultExpiry pushed issuedAt 20 years ahead; true when issuedAt was never
        /// set, since it defaults to MinValue.
        /// </summary>
        [SpecialName]
        public bool IsIssued() => GetIssuedAt() < DateTime.UtcNow;

        [SpecialName]
        public bool HasNoLicenseKey() => string.IsNullOrEmpty(GetLicenseKey());

        /// <summary>
        /// ToUniversalTime treats an Unspecified kind as local time. The strict less-than means a
        /// check exactly at nextCheckUtc is not yet due.
        /// </summary>
        public bool IsCheckDue(DateTime now)
        {
            if (now.Kind != DateTimeKind.Utc)
            {
                now = now.ToUniversalTime();
            }
            return GetNextCheckUtc() < now;
        }

		/// <summary>
		/// Clears both dictionaries and reparses everything. Fields with an explicit else branch
		/// (tags, orderNumber, isRevoked, isPerpetual) and status are always reset; the rest keep
		/// old values when their attribute is missing.
		/// </summary>
		public void LoadLicense(string licenseText, string publicKey, bool defaultExpiry)
		{
			// Stored before parsing, so it is kept even if a later step throws.
			SetServerToken(licenseText);
			// Two Messages2 replacements are applied to the text before it is split on '\n'.
			string[] lines = licenseText.Replace(Messages2.G(), Messages2.m()).Replace(Messages2.g(), Messages2.m()).Split(new char[1] { '\n' });
			rawAttributes.Clear();
			attributes.Clear();
			foreach (string line in lines)
			{
				// The split limit of 2 keeps later '=' characters in the value, so "a=b=c" yields
				// key "a" and value "b=c". Lines with no '=' are skipped, and a repeated key keeps
				// its last value.
				string[] parts = line.Split(new char[1] { '=' }, 2);
				if (parts.Length == 2)
				{
					rawAttributes[parts[0]] = parts[1];
				}
			}
			// Without both entries, attributes stays empty and none of the lookups below match.
			if (rawAttributes.ContainsKey(Messages2.DR()) && rawAttributes.ContainsKey(Messages2.Dr()))
			{
				// Convert.FromBase64String throws FormatException on malformed input, which aborts
				// the load.
				byte[] payload = Convert.FromBase64String(rawAttributes[Messages2.DR()]);
				string payloadText = Encoding.UTF8.GetString(payload);
				byte[] signature = Convert.FromBase64String(rawAttributes[Messages2.Dr()]);
				// The verification result goes into isTrial. Only when it is true is the payload
				// parsed.
				SetIsTrial(RSAPublicKeyUtil.Verify(payload, signature, publicKey, null));
				if (GetIsTrial())
				{
					// Blank lines are dropped. Split always returns at least one element, so a
					// line without '=' becomes a key with an empty value.
					string[] payloadLines = payloadText.Split(new char[1] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string payloadLine in payloadLines)
					{
						string[] entry = payloadLine.Split(new char[1] { '=' }, 2);
						if (entry.Length >= 1)
						{
							// Values are trimmed but keys are not. Add throws ArgumentException if
							// a key repeats, ignoring case.
							attributes.Add(entry[0], entry.Length > 1 ? entry[1].Trim() : string.Empty);
						}
					}
				}
			}
			// Must come before any ParseUtcDate call so that dates are shifted by this payload's
			// skew.
			ReadClockSkew(attributes);
			string value;
			if (attributes.TryGetValue(Messages2.DS(), out value))
			{
				// Decoded with Encoding.Default. The Messages2.dE() source further down is decoded
				// as UTF-8 and used only when this one left planName empty.
				SetPlanName(Encoding.Default.GetString(Convert.FromBase64String(value)));
			}
			if (attributes.TryGetValue(Messages2.Ds(), out value))
			{
				SetIssuedAt(ParseUtcDate(value));
			}
			else if (defaultExpiry)
			{
				// Placing issuedAt 20 years ahead makes IsIssued return false.
				SetIssuedAt(DateTime.UtcNow.AddYears(20));
			}
			if (attributes.TryGetValue(Messages2.DT(), out value))
			{
				SetProduct(value);
				// The Version constructor throws on text that is not a version. Missing build and
				// revision parts (-1) are clamped to 0, so "2.1" becomes 2.1.0.0.
				Version version = new Version(value);
				SetAppVersion(new Version(version.Major, version.Minor, (version.Build > 0) ? version.Build : 0, (version.Revision > 0) ? version.Revision : 0));
			}
			if (attributes.TryGetValue(Messages2.Dt(), out value))
			{
				SetEdition(value);
			}
			if (attributes.TryGetValue(Messages2.DU(), out value))
			{
				// Items are not trimmed, so "a, b" yields "a" and " b".
				SetFeatures(value.Split(new char[1] { ',' }));
			}
			if (attributes.TryGetValue(Messages2.Du(), out value))
			{
				SetLastCheckUtc(ParseUtcDate(value));
			}
			if (attributes.TryGetValue(Messages2.DV(), out value))
			{
				SetNextCheckUtc(ParseUtcDate(value));
			}
			if (attributes.TryGetValue(Messages2.Dv(), out value))
			{
				SetStatusText(value);
			}
			if (attributes.TryGetValue(Messages2.DW(), out value))
			{
				float ratio = 0f;
				// Parsed with the current culture. On failure usageRatio keeps its earlier value.
				if (float.TryParse(value, out ratio))
				{
					SetUsageRatio(ratio);
				}
			}
			SetStatus(LicenseStatusMode.Unknown);
			if (attributes.TryGetValue(Messages2.Dw(), out value))
			{
				int statusValue = 0;
				if (int.TryParse(value, out statusValue))
				{
					// Any integer is cast, including ones that match no named LicenseStatusMode
					// value.
					SetStatus((LicenseStatusMode)statusValue);
				}
			}
			if (attributes.TryGetValue(Messages2.DX(), out value))
			{
				// int.Parse throws on a non-integer value, unlike the TryParse calls around it.
				SetSeats(int.Parse(value));
			}
			if (attributes.TryGetValue(Messages2.Dx(), out value))
			{
				// One attribute drives three fields: the offline flag, grace days when the value
				// is numeric, and forcing isTrial on for one specific value.
				SetIsOffline(value.Equals(Messages2.DY()));
				SetGraceDays(int.TryParse(value, out int graceDays) ? graceDays : 0);
				if (value.Equals(Messages2.aj()) && !GetIsTrial())
				{
					SetIsTrial(true);
				}
			}
			if (attributes.TryGetValue(Messages2.Dy(), out value))
			{
				SetCustomerName(value);
			}
			if (attributes.TryGetValue(Messages2.DZ(), out value))
			{
				SetModules(value.Split(new char[1] { ',' }));
			}
			if (attributes.TryGetValue(Messages2.Dz(), out value))
			{
				SetEmail(value);
			}
			if (attributes.TryGetValue(Messages2.dA(), out value))
			{
				SetTags(value.Split(new char[1] { ',' }));
			}
			else
			{
				// Ensures tags is never null after a load, which the Contains calls below rely on.
				SetTags(new string[0]);
			}
			if (attributes.TryGetValue(Messages2.da(), out value))
			{
				SetDeviceId(value.Replace(Messages2.dB(), Environment.NewLine).Replace(Messages2.db(), Messages2.F()));
			}
			if (attributes.TryGetValue(Messages2.dC(), out value))
			{
				SetLicenseKey(Encoding.UTF8.GetString(Convert.FromBase64String(value)));
			}
			if (attributes.TryGetValue(Messages2.dc(), out value))
			{
				// The Uri constructor throws on text that is not an absolute URI.
				SetActivationUrl(new Uri(Encoding.UTF8.GetString(Convert.FromBase64String(value))));
			}
			if (attributes.TryGetValue(Messages2.dD(), out value))
			{
				SetExpiresOn(ParseUtcDate(value));
			}
			if (attributes.TryGetValue(Messages2.dd(), out value))
			{
				SetAutoRenew(value == Messages2.DY());
			}
			if (attributes.TryGetValue(Messages2.dE(), out value) && string.IsNullOrEmpty(GetPlanName()))
			{
				SetPlanName(Encoding.UTF8.GetString(Convert.FromBase64String(value)));
			}
			if (attributes.TryGetValue(Messages2.de(), out value))
			{
				SetOrderNumber(value);
				// Any non-empty order number marks the record revoked.
				SetIsRevoked(!string.IsNullOrEmpty(value));
			}
			else
			{
				SetOrderNumber(null);
				SetIsRevoked(false);
			}
			if (attributes.TryGetValue(Messages2.dF(), out value))
			{
				SetIsPerpetual(value.Equals(Messages2.DY()));
			}
			else
			{
				SetIsPerpetual(false);
			}
			// Period end, grace end and subscription state are read only for perpetual records;
			// otherwise they keep earlier values.
			if (GetIsPerpetual())
			{
				if (attributes.TryGetValue(Messages2.df(), out value))
				{
					SetPeriodEnd(ParseUtcDate(value));
				}
				if (attributes.TryGetValue(Messages2.dG(), out value))
				{
					SetGraceEnd(ParseUtcDate(value));
				}
				// Defaults to Terminated. Only the three recognised values, compared
				// case-insensitively, change it.
				SetSubscriptionState(SubscriptionStatus.Terminated);
				if (attributes.TryGetValue(Messages2.dg(), out value))
				{
					if (string.Equals(value, Messages2.dH(), StringComparison.OrdinalIgnoreCase))
					{
						SetSubscriptionState(SubscriptionStatus.Active);
					}
					else if (string.Equals(value, Messages2.dh(), StringComparison.OrdinalIgnoreCase))
					{
						SetSubscriptionState(SubscriptionStatus.Cancelled);
					}
					else if (string.Equals(value, Messages2.dI(), StringComparison.OrdinalIgnoreCase))
					{
						SetSubscriptionState(SubscriptionStatus.Failed);
					}
				}
			}
			if (GetTags().Contains(Messages2.di()))
			{
				// Only ever set to true here, so a lock from an earlier load survives a reload
				// without the tag.
				SetIsLocked(true);
			}
			SetIsActivated(GetTags().Contains(Messages2.dJ()));
			if (attributes.ContainsKey(Messages2.dj()))
			{
				// Set only when the key exists, so an earlier value otherwise remains.
				SetIsSandbox(attributes[Messages2.dj()] == Messages2.DY());
			}
		}

		/// <summary>
		/// A null text is treated as empty, which yields a record with no attributes, empty tags,
		/// status Unknown and isTrial false.
		/// </summary>
		public static LicenseRecord FromPayload(string licenseText, string publicKey, bool defaultExpiry = false)
		{
			if (licenseText == null)
			{
				licenseText = string.Empty;
			}
			LicenseRecord record = new LicenseRecord();
			record.LoadLicense(licenseText, publicKey, defaultExpiry);
			// isBeta simply mirrors the defaultExpiry argument.
			record.SetIsBeta(defaultExpiry);
			return record;
		}

		public void ReadClockSkew(Dictionary<string, string> values)
		{
			// Reset first so that a missing or non-integer value leaves no skew from a previous
			// load. Example: "90" gives 90 minutes.
			clockSkew = TimeSpan.Zero;
			string text = string.Empty;
			if (values.TryGetValue(Messages2.dK(), out text))
			{
				int minutes = 0;
				if (int.TryParse(text, out minutes))
				{
					clockSkew = TimeSpan.FromMinutes(minutes);
				}
			}
		}

		public DateTime ParseUtcDate(string text)
		{
			// ParseExact throws FormatException when the text does not match the Messages2.dk()
			// format.
			DateTime dateTime = DateTime.ParseExact(text, Messages2.dk(), CultureInfo.InvariantCulture);
			dateTime -= clockSkew;
			// The kind is relabelled as Utc without conversion. Example: with 60 minutes of skew,
			// a parsed 12:00 becomes 11:00 UTC.
			return new DateTime(dateTime.Ticks, DateTimeKind.Utc);
		}
	}
}
