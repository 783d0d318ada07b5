/*
 * Offers to rename the existing database file to the old-database name, and asks again after a
 * failed rename, a bug report or opening help. MoveDatabaseAsync does the rename with retries and
 * reports a final failure.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Controls;

namespace AppUi {
	public class DatabaseMigration {
		public const string HelpUrl = "http://help.example/kb/125";
		static string DatabasePath() => Path.Combine(AppShell.AppHost.AppDataDirectory, "ping-plotter.db");
		static string OldDatabasePath () => Path.Combine(AppShell.AppHost.AppDataDirectory, "ping-plotter.old.db");
    enum PromptChoice {
      Migrate,
      Ignore,
      ReportError,
      OpenHelp
    }

		/// <summary>
		/// Returns false when there is nothing to migrate or the rename succeeded, and true when
		/// the user ignores it. No prompt is shown if no database exists or an old-named file is
		/// already present.
		/// </summary>
		public static async Task<bool> PromptLegacyMigrationAsync()
		{
			if (!File.Exists(DatabasePath()) || File.Exists(OldDatabasePath ())) {
        return false;
      }
      PromptChoice result = await AlertDialog.ShowSheetWithButtonsAsync<PromptChoice> (null, new CancellationTokenSource (), NSAlertStyle.Informational, AppShell.AppDelegate.BundleVersion(), App.Platform.StringTable.CachedString772(), new NamedValue<PromptChoice>[] { NamedValue<PromptChoice>.Create(Utils.Strings.OK, PromptChoice.Migrate), NamedValue<PromptChoice>.Create(Utils.Strings.Cancel, PromptChoice.Ignore), NamedValue<PromptChoice>.Create(Utils.Strings.ReportBug, PromptChoice.ReportError), NamedValue<PromptChoice>.Create(Utils.Strings.OldDataBaseHowToUprade, PromptChoice.OpenHelp) });
			switch (result) {
				case PromptChoice.Migrate:
					if (await MoveDatabaseAsync()) {
						return false;
					}
					return await PromptLegacyMigrationAsync();
				case PromptChoice.Ignore:
					return true;
				case PromptChoice.ReportError:
					try {
						await Ui.SupportTicketSender.SendBundleAsync(Ui.ExceptionReporter.CreateBundle(new PingPlotter.Mac.OldDatabaseSupportException()), "");
					}
					catch (OperationCanceledException) {}
					return await PromptLegacyMigrationAsync();
				case PromptChoice.OpenHelp:
					// The next prompt is started before the help page opens, so the sheet stays up
					// while the user reads it.
					var promise = PromptLegacyMigrationAsync ();
					NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl("http://help.example/30/mac"));
					return await promise;
				default:
					return true;
			}
		}

		/// <summary>
		/// Tries the rename up to five times with 200 ms pauses, about one second of waiting in
		/// all. A missing source counts as success because the file is already gone.
		/// </summary>
		static async Task<bool> MoveDatabaseAsync()
		{
			Exception lastError = null;
			for (int i = 0; i < 5; i++)
			{
				try
				{
					if (!File.Exists(DatabasePath()))
					{
						return true;
					}
					File.Move(DatabasePath(), OldDatabasePath ());
					return true;
				}
				catch (Exception error) {
          lastError = error;
          await TimerDelay.Delay (TimeSpan.FromMilliseconds (200));
				}
      }

      try {
        await Ui.ExceptionReporter.ReportExceptionAsync(new Exception(Utils.Strings.OldDataBaseCouldNotRename, lastError));
      }
      catch {}

      return false;
		}
	}
}
