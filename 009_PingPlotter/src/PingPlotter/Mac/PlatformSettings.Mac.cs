/*
 * Holds Mac-specific preferences that are persisted through SerializableSettings. Most properties
 * carry a text value in their SerializableSetting attribute; for example, "0:00:00:02.5000000"
 * read as a TimeSpan is 2.5 seconds. The constructor passes a string-table value to the base and
 * dates both version-check times a year back. It also seeds the target history with a JSON array.
 * TargetHistoryList reads that history as a list, parsing JSON and falling back to a comma split.
 */
using System;
using Seldevel.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Seldevel.ViewModel;

namespace PingPlotter.Mac {
	[System.Reflection.Obfuscation (ApplyToMembers=true)]
	public class PlatformSettings : SerializableSettings {
		const string EmptyDate = null;

		/// <summary>
		/// Stored as raw JSON text; TargetHistoryList is the list form over the same field.
		/// </summary>
		string targetHistory;
		[SerializableSetting]
		public string TargetHistory {
			get { return targetHistory; }
			set { targetHistory = value; }
		}

		bool debugMode;
		[SerializableSetting ("false")]
		public bool DebugMode {
			get { return debugMode; }
			set { debugMode = value; }
		}

		string supportTicketEmail;
		[SerializableSetting ("")]
		public string SupportTicketEmail {
			get { return supportTicketEmail; }
			set { supportTicketEmail = value; }
		}

		string supportTicketName;
		[SerializableSetting ("")]
		public string SupportTicketName {
			get { return supportTicketName; }
			set { supportTicketName = value; }
		}

		bool supportTicketSendImage;
		[SerializableSetting ("true")]
		public bool SupportTicketSendImage {
			get { return supportTicketSendImage; }
			set { supportTicketSendImage = value; }
		}

		string lastCheckedVersionNumber;
		[SerializableSetting ("")]
		public string LastCheckedVersionNumber {
			get { return lastCheckedVersionNumber; }
			set { lastCheckedVersionNumber = value; }
		}

		DateTime lastVersionCheckDate;
		[SerializableSetting]
		public DateTime LastVersionCheckDate {
			get { return lastVersionCheckDate; }
			set { lastVersionCheckDate = value; }
		}

		TimeSpan defaultTraceInterval;
		[SerializableSetting ("0:00:00:02.5000000")]
		public TimeSpan DefaultTraceInterval {
			get { return defaultTraceInterval; }
			set { defaultTraceInterval = value; }
		}

		NotifyVersionMethod notifyVersionMethod;
		[SerializableSetting ("0")]
		public NotifyVersionMethod NotifyVersionMethod {
			get { return notifyVersionMethod; }
			set { notifyVersionMethod = value; }
		}

		DateTime delayVersionNotificationTill;
		[SerializableSetting]
		public DateTime DelayVersionNotificationTill {
			get { return delayVersionNotificationTill; }
			set { delayVersionNotificationTill = value; }
		}

		string lastVersionCheckResults;
		[SerializableSetting ("")]
		public string LastVersioncheckResults {
			get { return lastVersionCheckResults; }
			set { lastVersionCheckResults = value; }
		}

		string shareHistory;
		[SerializableSetting ("")]
		public string ShareHistory {
			get { return shareHistory; }
			set { shareHistory = value; }
		}

		public PlatformSettings() : base(App.Platform.StringTable.V ()) {
			// Dating both values a year back puts them in the past as soon as the settings object
			// is created.
			LastVersionCheckDate = DateTime.Now.AddYears (-1);
			DelayVersionNotificationTill = DateTime.Now.AddYears (-1);

			// Seven default targets from the string table, stored as a JSON array string.
			var jsonArray = new JArray (new[] { App.Platform.StringTable.v (), App.Platform.StringTable.W (), App.Platform.StringTable.w (), App.Platform.StringTable.X (), App.Platform.StringTable.x (), App.Platform.StringTable.Y (), App.Platform.StringTable.y () });
			TargetHistory = jsonArray.ToString (); //map default targets
		}

		public List<string> TargetHistoryList {
			get {
				try {
					// If the text is not valid JSON, for example a,b, deserialization throws and
					// the catch splits the text on commas instead.
					return JsonConvert.DeserializeObject<List<string>> (TargetHistory);
				} catch {
					return new List<string> (TargetHistory.Split (','));
				}
			}
			set {
				// The setter replaces the text with a new JSON array, so later reads take the JSON
				// path.
				TargetHistory = new JArray (value).ToString ();
			}
		}
	}
}
