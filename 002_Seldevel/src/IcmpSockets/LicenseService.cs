/*
 * Keeps the program's license state: a current license record, records registered by checksum, an
 * entitlement set loaded from the state holder, and a stored token that is read on first use. Key
 * validation builds a record from the key, a record from any stored payload, and a server record
 * through SendLicenseRequestAsync, then returns one of them. Server requests are spaced by
 * RefreshInterval and count failures, and GetNextRefreshTime uses that count to widen the refresh
 * window. Applying a registered record makes it current, saves the stored token and raises
 * LicenseApplied, which in turn raises LicenseValidated.
 */
using System;
using Remoting;
using System.Threading.Tasks;
using System.Collections.Generic;
using Seldevel.Licensing;
using IcmpSockets;
using DeviceDiscovery;
using System.Collections.Specialized;
using Caching;
using ErrorReporting;

namespace IcmpSockets
{
	public class LicenseService: RemotableService, ILicenseService, IDisposable
	{
		/// <summary>
		/// Records added by RegisterLicense, keyed by their checksum; the local-transaction methods
		/// look records up here and throw when a key is absent.
		/// </summary>
		Dictionary<string, LicenseRecord> instances = new Dictionary<string, LicenseRecord>();
		/// <summary>
		/// The record that GetCurrent returns; it is created in the constructor and replaced by
		/// ApplyLicense.
		/// </summary>
		LicenseRecord singleton;
		IStateHolder storage;
		/// <summary>
		/// Cached token from the state holder, read on first use by Platform or
		/// GetStoredEffectiveMode; it is null until then.
		/// </summary>
		LicenseToken storedLicense;
		public event Action<Exception> ErrorOccurred;
		/// <summary>
		/// Count of consecutive failed server requests; a successful post resets it to zero, and
		/// IsRetrying and GetNextRefreshTime read it.
		/// </summary>
		int failedRequests;
		/// <summary>
		/// Holds DateTime's default value before the first request, so the first request never
		/// waits for RefreshInterval.
		/// </summary>
		DateTime lastRequestTime;
		public event LicenseHandler LicenseApplied;
		public event LicenseHandler LicenseValidated;
		public event LicenseHandler RemoteLicenseApplied;
		IRemoteClient transport = new DefaultRequestTransport ();
		EntitlementSet entitlements = new EntitlementSet ();
		bool enabled = true;
		public TimeSpan RefreshInterval = TimeSpan.FromSeconds (7);
		public ClientSettings2 Settings { get; private set; } = new ClientSettings2 ();
		public LicenseService (IStateHolder stateHolder, Remoting.IServerTransport serverTransport = null) : base (serverTransport, aka.Messages2.ik (), true)
		{
			Settings.A (LogUnexpectedException);
			storage = stateHolder;
			// Items are copied only when the holder returns a non-null sequence.
			if (stateHolder.GetItems () != null) {
				foreach (IPayload item in stateHolder.GetItems ()) {
					entitlements.A (item);
				}
			}
			singleton = new LicenseRecord (this);
			singleton.B (AppEnvironment.Current ().GetMachineId ());
			// Because of this subscription, every LicenseApplied event also raises
			// LicenseValidated with the same license.
			LicenseApplied += OnService;
		}
		public bool IsRetrying {
			get { return failedRequests > 0; }
		}
		public LicenseStatusMode CurrentMode {
			get { return singleton.EffectiveMode; }
		}
		public EntitlementSet ActiveEntitlements {
			get {
				// While disabled this property yields null, but GetEntitlements still returns the
				// set.
				if (!enabled) {
					return null;
				}
				return entitlements;
			}
		}
		public EntitlementSet GetEntitlements ()
		{
			return entitlements;
		}
		public LicenseToken Platform {
			get {
				if (storedLicense == null) {
					// A null state from the holder becomes a new token, so Platform never returns
					// null.
					storedLicense = storage.GetState () ?? new LicenseToken ();
				}
				return storedLicense;
			}
		}
		public void SetTransport (IRemoteClient client)
		{
			transport = client;
		}
		public void SetEnabled (bool a)
		{
			enabled = a;
		}
		public void SetStaticToken (string token)
		{
			LicenseRecord.Va = token;
		}
		public void AddEntitlement (IPayload payload)
		{
			entitlements.A (payload);
		}
		public bool CanApplyLicenseKey (string j, out KeyApplyResult ec, out string msg)
		{
			return LicenseRecord.A (j, out ec, out msg);
		}
		public ILicense GetCurrent ()
		{
			return singleton;
		}
		public ILicense GetRemoteLicense ()
		{
			return new RemoteLicense (singleton);
		}
		/// <summary>
		/// Throws ArgumentException unless the host matches and both query values are present;
		/// otherwise the key is validated with no extra data and no location.
		/// </summary>
		public Task<ILicense> HandlePowerUpUrl(Uri url){
			NameValueCollection collection = QueryParser.Parse (url.Query);
			string key = collection [aka.Messages2.FC ()];
			string ec = collection [aka.Messages2.Jg ()];
			if (url.Host != aka.Messages2.fr () || key == null || ec == null) {
				throw new ArgumentException (aka.Messages2.JH ());
			}
			return ValidateLicenseKey (key, ec, null, null);
		}
		public void SetEffectiveMode (LicenseStatusMode mode)
		{
			Platform.StatusMode = mode;
			// The token is saved right after the change, so the state holder keeps the new mode.
			storage.SetState (Platform);
		}
		public LicenseStatusMode GetStoredEffectiveMode ()
		{
			if (storedLicense == null) {
				storedLicense = storage.GetState () ?? new LicenseToken ();
			}
			return storedLicense.StatusMode;
		}
		#region local transaction
		LicenseRecord FindLinked (string KEY)
		{
			if (!instances.TryGetValue (KEY, out LicenseRecord db))
				throw new Exception (aka.Messages2.Jh () + KEY);
			return db;
		}
		public void ContinueOveruse(string KEY)
		{
			LicenseRecord el = FindLinked (KEY);
			el.ContinueOveruse ();
		}
		public void RefreshFromServer (string KEY)
		{
			LicenseRecord el = FindLinked (KEY);
			el.RefreshFromServer ();
		}

		public void ApplyLicense (string KEY, LicenseStatusMode type)
		{
			LicenseRecord el = FindLinked (KEY);
			// Unknown means the stored mode from Platform is used instead.
			if (type == LicenseStatusMode.Unknown) {
				type = Platform.StatusMode;
			}
			el.c (type);

			// The record becomes current before the token is saved and the event is raised, so
			// handlers that call GetCurrent see it.
			singleton = el;
			storage.SetState (Platform);
			if (LicenseApplied != null) {
				LicenseApplied (el);
			}
		}

		/// <summary>
		/// Unlike ApplyLicense, this leaves the current license unchanged and raises no event; it
		/// only calls D and saves the token.
		/// </summary>
		public void ApplyLicenseOnRestart (string KEY, LicenseStatusMode type)
		{
			if (!instances.TryGetValue (KEY, out LicenseRecord el))
				throw new Exception (aka.Messages2.Jh () + KEY);
			el.D (type);
			storage.SetState (Platform);
		}
		#endregion
		#region online transaction
		public ILicense ChangeEffectiveMode (LicenseStatusMode type)
		{
			singleton.Apply (type);
			return singleton;
		}
		#endregion
		#region services
		public ILicense ValidateLicense(){
			LicenseRecord el = new LicenseRecord (this);
			el.x ();
			return el;
		}
		#endregion
		public void AddEntitlementPeriod (System.DateTime n, System.DateTime f, System.DateTime fb)
		{
			entitlements.A (n, f, fb);
		}
		public async void ActivateLicenseKeyAsync(string a, string ec, string ex)
		{
			try {
				ILicense license = await ValidateLicenseKey (a, ec, ex, null).ConfigureAwait (false);
				RaiseLicenseUpdated (license);
			} catch (Exception err) {
				if (ErrorOccurred != null) {
					ErrorOccurred (err);
				}
			}
		}
		public async Task<ILicense> ValidateLicenseKey(string a, string ec, string ex, string loc)
		{
			// The key is trimmed and upper-cased, and null becomes empty; for example " ab-12 "
			// becomes "AB-12".
			a = a == null ? string.Empty : a.Trim ().ToUpper ();
			ILicense configuration = null;
			LicenseRecord linkedLicense = new LicenseRecord (this);
			LicenseRecord remoteLicense = new LicenseRecord (this);
			linkedLicense.A (a, ec);
			// The second record is filled only when the stored token has a payload.
			if (Platform.HasPayload ()) {
				remoteLicense.x ();
			}
			// Keys rejected as InvalidKeyString or WrongProduct are returned without contacting
			// the server.
			if (linkedLicense.InvalidReason == InvalidReason.InvalidKeyString || linkedLicense.InvalidReason == InvalidReason.WrongProduct) {
				configuration = linkedLicense;
			} else {
				// Server validation starts at once; when the local record is valid, the caller
				// waits at most two seconds for it.
				Task<ILicense> inside = ValidateKeyCoreAsync (a, ec, ex, loc);
				if (linkedLicense.IsValid ()) {
					Task delay = Task.Delay (TimeSpan.FromSeconds (2));
					// If the server takes longer, the local record is returned and FlowThrough
					// keeps watching the pending task, raising RemoteLicenseApplied if it later
					// yields a Bundle-sourced result.
					if (await Task.WhenAny (inside, delay).ConfigureAwait (false) == delay) {
						FlowThrough (inside);
						configuration = linkedLicense;
					}
				}
				if (configuration == null) {
					configuration = await inside.ConfigureAwait (false);
					// A result whose source is not Bundle is passed into both local records
					// through ExceptionBundle, and the local record is returned instead.
					if (configuration.Source != EntitlementSource.Bundle) {
						linkedLicense.A (configuration.ExceptionBundle);
						remoteLicense.A (configuration.ExceptionBundle);
						configuration = linkedLicense;
					}
				}
			}
			// A valid stored-payload record for the same key replaces a chosen result that is
			// invalid.
			if (remoteLicense.InvalidReason == InvalidReason.None && remoteLicense.LicenseKeyCode == a && configuration.InvalidReason != InvalidReason.None) {
				configuration = remoteLicense;
			}
			return configuration;
		}
		/// <summary>
		/// Doesn't throw: failures are recorded on the returned record, and only exceptions other
		/// than ServerRejectedException also go to ErrorOccurred. A null server record leaves the
		/// record with just its machine id set.
		/// </summary>
		async Task<ILicense> ValidateKeyCoreAsync(string key, string ec, string ex, string loc = null)
		{
			LicenseRecord license = new LicenseRecord (this);
			license.B (AppEnvironment.Current ().GetMachineId ());
			try {
				DeviceDiscovery.LicenseRecord record = await SendLicenseRequestAsync (key, ec, ex, false, loc).ConfigureAwait (false);
				if (record != null) {
					license.A (record, key, ec);
				}
			} catch (Exception err) {
				if (!(err is ServerRejectedException)) {
					LogUnexpectedException (err);
				}
				license.A (err);
			}
			return license;
		}
		public void RaiseLicenseUpdated(ILicense lj)
		{
			if (RemoteLicenseApplied != null) {
				RemoteLicenseApplied (lj);
			}
		}
		public void RegisterLicense (LicenseRecord license)
		{
			// Dictionary.Add throws if a record with the same checksum is already registered.
			instances.Add (license.GetLicenseChecksum (), license);
		}
		public DateTime GetNextRefreshTime (DateTime requested)
		{
			// The window grows by ten minutes per failure, capped at 100 failures: 0 failures give
			// 5 minutes, 3 give 35, and 100 or more give 1005.
			int minutes = 5 + Math.Min (failedRequests, 100) * 10;
			DateTime limit = DateTime.UtcNow.AddMinutes (minutes);
			// Returns the earlier of the two times; for example, a requested time two hours ahead
			// with no failures gives now plus five minutes.
			if (!(requested < limit)) {
				return requested;
			}
			return limit;
		}
		public Task<string> PostRequestAsync (string request, bool flag)
		{
			return transport.FetchTextAsync (request, flag);
		}
		public Task PostAsync (string request)
		{
			return transport.SubmitAsync (request);
		}
		async void FlowThrough(Task<ILicense> t){
			try {
				ILicense configuration = await t.ConfigureAwait (false);
				if (configuration.Source == EntitlementSource.Bundle) {
					RaiseLicenseUpdated (configuration);
				}
			}catch(Exception err){
				if (ErrorOccurred != null) {
					ErrorOccurred (err);
				}
			}
		}
		public async Task<DeviceDiscovery.LicenseRecord> SendLicenseRequestAsync (string key, string ec, string ex, bool anonymous, string flag = null)
		{
			Dictionary<string, string> data = new Dictionary<string, string> ();
			data [aka.Messages2.dT ()] = ec;
			data [aka.Messages2.mZ ()] = key;
			data [aka.Messages2.mz ()] = AppEnvironment.Current ().GetMachineId ();
			data [aka.Messages2.KH ()] = AppEnvironment.Current ().GetVersion ();
			data [aka.Messages2.NA ()] = aka.Messages2.Na () + AppEnvironment.Current ().GetBuild ();
			data [aka.Messages2.Dz ()] = ex;
			// When present, the flag is used as an extra field name with a fixed value.
			if (!String.IsNullOrEmpty (flag)) {
				data [flag] = aka.Messages2.DY ();
			}
			// Anonymous requests leave out the field built from the machine name and user name.
			if (!anonymous) {
				data [aka.Messages2.NB ()] = AppEnvironment.Current ().GetMachineName () + aka.Messages2.JV () + AppEnvironment.Current ().GetUserName ();
			}
			string result = string.Empty;
			try {
				// With the default seven-second interval, a request made three seconds after the
				// previous one waits four seconds.
				TimeSpan time = DateTime.UtcNow - lastRequestTime;
				if (time < RefreshInterval) {
					TimeSpan wait = RefreshInterval - time;
					await Task.Delay (wait).ConfigureAwait (false);
				}
				lastRequestTime = DateTime.UtcNow;
				result = await transport.PostFormAsync (data).ConfigureAwait (false);
				failedRequests = 0;
			} catch (Exception err) {
				// Every transport failure raises the failure count and, after a short pause, is
				// rethrown wrapped in ServerRejectedException.
				failedRequests++;
				await Task.Delay (TimeSpan.FromMilliseconds (10)).ConfigureAwait (false);
				throw new ServerRejectedException (err);
			}

			// The response is parsed with the value stored by SetStaticToken.
			return DeviceDiscovery.LicenseRecord.FromPayload (result, LicenseRecord.Va, true);
		}
		/// <summary>
		/// Reloads only when a token is already cached; if the holder then returns null, Platform
		/// reads the state again on its next use.
		/// </summary>
		public void RefreshStoredState(){
			if (storedLicense != null) {
				storedLicense = storage.GetState ();
			}
		}
		#region Dispose
		public override void Dispose ()
		{
			base.Dispose ();
			// The current record is disposed after the base service.
			singleton?.Dispose ();
		}
		#endregion
		#region Debugging
		/// <summary>
		/// Returns the current record's lines followed by one line built from Settings.
		/// </summary>
		public string[] GetDebugInfo (bool includeAppstate = true, bool includeVerificationKey = true)
		{
			List<string> data = new List<string>();
			LicenseRecord el = (LicenseRecord)GetCurrent();
			data.AddRange (el.A (true, true));
			data.Add (aka.Messages2.JI () + Settings.B ());
			return data.ToArray ();
		}
		#endregion
		#region encapsulation methods / accessors
		/// <summary>
		/// Also registered with Settings in the constructor, so errors reported there reach
		/// ErrorOccurred.
		/// </summary>
		void LogUnexpectedException(Exception err){
			ErrorOccurred?.Invoke (err);
		}
		void OnService(ILicense license){
			LicenseValidated?.Invoke (license);
		}
		#endregion
	}
}
