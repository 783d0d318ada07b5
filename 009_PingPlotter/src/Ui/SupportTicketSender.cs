/*
 * Builds support tickets from an exception bundle and sends them with diagnostics and files
 * attached. SendTextAsync and SendDataAsync make a bundle and go straight to
 * SendBundleWithFilesAsync. SendExceptionAsync goes through SendBundleAsync, which shows a dialog
 * until a name and a valid email are entered, saves them to platform settings, then sends on a
 * background task under a cancellable loading sheet. SendBundleWithFilesAsync gathers system-state
 * lines, each probe in its own try so one failure drops only its line, and checks cancellation
 * between steps. It then builds tags and attachments and hands them to the final send call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Controls;
using Seldevel.ExceptionManagement;
using System.IO;
using Newtonsoft.Json;
using AppShell;
using AppUi;
using App.Platform;
using PingPlotter.Mac;
using c;
using D;
using System.ComponentModel.DataAnnotations;
using LocalizationResources;
using ErrorReporting;

namespace Ui
{
	using Strings = LocalizationResources.Strings;
	public static class SupportTicketSender
	{
		/// <summary>
		/// Sends without showing any dialog; any failure is recorded with the exception reporter
		/// instead of reaching the caller.
		/// </summary>
		public static async Task SendTextAsync(string text)
		{
			try
			{
				// The default token never signals, so none of the cancellation checks in the send
				// path can stop this call.
				await SendBundleWithFilesAsync(ExceptionReporter.CreateBundle(new Exception(StringTable.GetString590())), default(CancellationToken), StringTable.GetString591() + text, StringTable.M(), StringTable.M());
			}
			catch (Exception ex)
			{
				ExceptionReporter.Current.RecordException(ex);
			}
		}
		
		/// <summary>
		/// Unlike SendTextAsync, this has no catch, so send failures propagate to the caller.
		/// </summary>
		public static async Task SendDataAsync(Seldevel.Controller.ISendSupportTicketArgs ticketSource)
		{
			var exceptionBundle = ExceptionReporter.CreateBundle(new Exception(ticketSource.Source));
			{
				// The web log becomes a text attachment later, but only if it is non-empty.
				exceptionBundle.WebLog = ticketSource.WebClientLog;
			}
			
			await SendBundleWithFilesAsync(exceptionBundle, CancellationToken.None, ticketSource.Name, ticketSource.Email, ticketSource.ProblemStatement);
		}
		
		public static async Task SendExceptionAsync(Exception ex)
		{
			try
			{
				// Cancelling the sending sheet surfaces as OperationCanceledException, which ends
				// here quietly; other exceptions propagate.
				await SupportTicketSender.SendBundleAsync(ExceptionReporter.CreateBundle(ex), StringTable.M());
			}
			catch ( OperationCanceledException ) { }
		}
		
		public static async Task SendBundleAsync(ExceptionBundle exceptionBundle, string DefaultDescription = "")
		{
			var supportView = new SupportTicketDialog(exceptionBundle);
			
			// With an empty default, the body keeps whatever the dialog itself put there.
			if( !string.IsNullOrEmpty( DefaultDescription ) )
			{
				supportView.SupportRequestForm.BodyInput.StringValue = DefaultDescription;
			}
			
			var loadingSheet = new SheetDialog<Action>(null, supportView, StringTable.M());

			string name, email, rawname;
			// The sheet is shown again after a copy action or a failed check; only a valid send
			// reaches the break.
			while ( true )
			{
				// The copy button carries a non-null action, so it runs and the sheet reappears;
				// the send button's action is null, which falls through to validation.
				Action promise = await loadingSheet.ShowAsync(Strings.DialogCancelButton, false, new[]{NamedValue<Action>.Create(StringTable.GetString592(), ()=> { PasteboardHelper.CopyToClipboard ( exceptionBundle.ToJson( Formatting.Indented ) ) ; }), NamedValue<Action>.Create(Strings.SupportTicketDialogSendNow, null ) } );
				if ( promise != null )
				{
					promise();
					continue;
				}
				
				// Switching to the first tab makes the form fields visible before help is anchored
				// to one of them.
				supportView.SelectFirstTab();
				
				name = supportView.SupportRequestForm.NameInput.StringValue;
				// Checks run in order: name, then empty email, then email format; the first
				// failure shows help on its field and re-shows the sheet.
				if( string.IsNullOrWhiteSpace( name ) )
				{
					ContextHelp.ShowHelpForView ( Strings.SupportTicketDialogNameRequired, supportView.SupportRequestForm.NameInput ) ;
					continue;
				}
				
				email = supportView.SupportRequestForm.EmailInput.StringValue;
				if( string.IsNullOrWhiteSpace( email ) )
				{
					ContextHelp.ShowHelpForView ( Strings.SupportTicketDialogEmailRequired, supportView.SupportRequestForm.EmailInput ) ;
					continue;
				}
				
				if( ! new EmailAddressAttribute().IsValid( email ) )
				{
					ContextHelp.ShowHelpForView ( Strings.SupportTicketDialogEmailInvalid, supportView.SupportRequestForm.EmailInput ) ;
					continue;
				}
				break;
			}
			
			// rawname takes the body text and is passed as the last string argument of
			// SendBundleWithFilesAsync.
			rawname = supportView.SupportRequestForm.BodyInput.StringValue;
			// The screenshot checkbox state is saved only when the bundle actually has a
			// screenshot.
			if ( exceptionBundle.Screenshot != null && AppDelegate.PlatformConfig() != null )
			{
				var shouldSend = supportView.Screenshot.ScreenshotButton.State == NSCellStateValue.On;
				AppDelegate.PlatformConfig().SupportTicketSendImage = shouldSend;
			}
			if( AppDelegate.PlatformConfig() != null )
			{
				AppDelegate.PlatformConfig().SupportTicketEmail = email;
				AppDelegate.PlatformConfig().SupportTicketName = name;
				// Settings are saved before sending, so the name and email persist even if the
				// send fails.
				AppDelegate.SaveSettingsFile() ;
			}
			
			var sending = LoadingSheet.Show( true, Strings.SupportTicketDialogSending, null ) ;
			CancellationToken ct = sending.CancelToken.Token;
			// The ticket dialog closes whenever the loading sheet's token is cancelled, whether by
			// the user or by the finally block below.
			ct.Register( () => loadingSheet.Close() );
			try
			{
				// Task.Run keeps the diagnostic work off the UI thread; the token lets a cancel
				// stop it at the next check.
				await Task.Run( () => SendBundleWithFilesAsync( exceptionBundle, ct, name, email, rawname ) );
			}
			finally
			{
				// Cancelling in finally dismisses the loading sheet and, through the registration,
				// the dialog, even when sending threw.
				sending.CancelToken.Cancel();
			}
			// Reached only on success, because exceptions from the send pass straight through the
			// finally.
			AlertDialog.ShowMessage(Strings.SupportTicketDialogSent);
		}

		public static async Task SendBundleWithFilesAsync(ExceptionBundle exceptionBundle, CancellationToken ct, string name = "", string email = "", string rawname = "")
		{
			var sysstate = exceptionBundle.SystemState;
			// A missing list is replaced by a local one that still feeds the tags below.
			if ( sysstate == null )
			{
				sysstate = new List<string>();
			}
			
			try
			{
				if( AppDelegate.LicenseService() != null )
					sysstate.AddRange( await ServerHealthReports.GetLicenseDebugInfo( AppDelegate.LicenseService(), ct ) ) ;
			}
			catch {}
			// Throws OperationCanceledException between probes, so a cancelled ticket stops before
			// anything is sent.
			ct.ThrowIfCancellationRequested();
			try
			{
				if ( AppDelegate.PingServer() != null )
					sysstate.Add( await ServerHealthReports.CheckDatabaseIntegrity( AppDelegate.PingServer(), ct ) ) ;
			}
			catch {}
			ct.ThrowIfCancellationRequested();
			try
			{
				if( AppDelegate.PingServer() != null )
				{
					var appDataInfo = await global::F.Fq.A( AppHost.GetAppDataPath( AppDelegate.ShouldCloseAdHocSessions() ), ct );
					if( !string.IsNullOrEmpty( appDataInfo ) )
						sysstate.Add( appDataInfo );
				}
			}
			catch {}
			try
			{
				if( AppDelegate.PingServer() != null )
				{
					var roamingInfo = await global::F.Fq.a( AppHost.GetAppDataPath( AppDelegate.ShouldCloseAdHocSessions() ), ct );
					if( !string.IsNullOrEmpty( roamingInfo ) )
						sysstate.Add( roamingInfo );
				}
			}
			catch {}
			
			try
			{
				// Up to three folder targets are checked: local, roaming and, when set, the custom
				// data folder, each with the same subfolder appended.
				var local_communications_folders = new List<ServerHealthReports.DiagnosticTarget>();
				var localFolder = new ServerHealthReports.DiagnosticTarget();
				localFolder.Title = StringTable.GetString594();
				localFolder.BasePath = Path.Combine( AppHost.GetAppDataPath ( false ), StringTable.Du() );
				local_communications_folders.Add( localFolder );
				var roamingFolder = new ServerHealthReports.DiagnosticTarget();
				roamingFolder.Title = StringTable.GetString595();
				roamingFolder.BasePath = Path.Combine( AppHost.GetAppDataPath ( true ), StringTable.Du() );
				local_communications_folders.Add( roamingFolder );
				// The inner try lets a failure to read the custom folder still leave the local and
				// roaming targets to be checked.
				try
				{
					var ohfolder = AppDelegate.PingServer().GetCustomDataFolder();
					if(!string.IsNullOrEmpty( ohfolder ))
					{
						var customFolder = new ServerHealthReports.DiagnosticTarget();
						customFolder.Title = StringTable.GetString596();
						customFolder.BasePath = Path.Combine( ohfolder, StringTable.Du() );
						local_communications_folders.Add( customFolder );
					}
				}
				catch {}
				
				var localAppData = await ServerHealthReports.CheckFileSets ( local_communications_folders, ct ) ;
				if(!string.IsNullOrEmpty( localAppData ))
					sysstate.Add( localAppData );
			}
			catch {}
			ct.ThrowIfCancellationRequested();
			try
			{
				// Unlike the other probes, a failure here is kept as a line carrying the exception
				// message instead of being dropped.
				var OhfolderPath = AppDelegate.PingServer().GetCustomDataFolder();
				if(!string.IsNullOrEmpty( OhfolderPath ))
					sysstate.Add( StringTable.GetString597() + OhfolderPath ) ;
			}
			catch(Exception ex) {  sysstate.Add( StringTable.GetString598() + ex.Message ) ; }
			
			ct.ThrowIfCancellationRequested();
			
			try
			{
				if( AppDelegate.PingServer() != null )
				{
					var USER_PATH = await ServerHealthReports.GetCollectorStatus ( AppDelegate.PingServer(), ct ) ;
					if(!string.IsNullOrEmpty( USER_PATH))
						sysstate.Add(USER_PATH);
				}
			}
			catch {}
			ct.ThrowIfCancellationRequested();
			// Records whether the service plist is present together with the ad hoc session flag.
			try
			{ sysstate.Add( string.Format( StringTable.GetString599(), ServiceInstaller.IsServicePlistPresent(), AppDelegate.ShouldCloseAdHocSessions() ) ) ; }
			catch{}
			
			ct.ThrowIfCancellationRequested();
			
			// The profile line always comes first, then the system-state lines; three state lines
			// give four tags.
			var tags = (new[] { StringTable.GetString600() + UserProfile.A().a().A() + StringTable.GetString601() + UserProfile.A().a().c() } ).Concat(sysstate).ToList();
			// Every tag, including the profile line, gets the same prefix.
			tags = tags.Select( p => StringTable.GetString593() + p ).ToList();
			
			// Not inside a try, so a failure here aborts the whole send.
			exceptionBundle.CloudConnectInfo = string.Join( Environment.NewLine, await ServerHealthReports.CollectAllDiagnostics( AppHost.GetAppDataPath( AppDelegate.ShouldCloseAdHocSessions() ), AppDelegate.PingServer(), ct ) ) ;

			List<global::c.cu.A> attachments = new List<global::c.cu.A>();
			if ( exceptionBundle.Screenshot != null ) attachments.Add( new global::c.cu.A( exceptionBundle.Screenshot, StringTable.GetString602(), exceptionBundle.Id + StringTable.GetString603() ) ); // Send screenshot if available
			// The bundle's zip is always added, so the attachment list is never empty.
			attachments.Add( new global::c.cu.A( exceptionBundle.ToZip(), StringTable.GetString604(), StringTable.GetString604() ) ); // Always send ZIP of exception

			// The four local locations mirror the four roaming ones below, differing only in the
			// true flag passed for roaming paths.
			var paths = new[] {
				new global::C.Cj( StringTable.GetString605() + ExceptionReporter.crashFolderName, Path.Combine( AppHost.GetLogDirectory ( false ), ExceptionReporter.crashFolderName ) ) ,
				new global::C.Cj( StringTable.GetString606(), Path.Combine( AppHost.GetAppDataPath ( false ), StringTable.GetString607() ) ),
				new global::C.Cj( StringTable.GetString608(), Path.Combine( AppHost.GetAppDataPath ( false ), StringTable.DS() ) ),
				new global::C.Cj( StringTable.GetString609(), Path.Combine( AppHost.GetLogDirectory ( false ), StringTable.C() ) )
			};
			
			var common_path_roaming = new[] {
				new global::C.Cj( StringTable.GetString610() + ExceptionReporter.crashFolderName, Path.Combine( AppHost.GetLogDirectory ( true ), ExceptionReporter.crashFolderName ) ) ,
				new global::C.Cj( StringTable.GetString611(), Path.Combine( AppHost.GetAppDataPath ( true ), StringTable.GetString607() ) ),
				new global::C.Cj( StringTable.GetString612(), Path.Combine( AppHost.GetAppDataPath ( true ), StringTable.DS() ) ),
				new global::C.Cj( StringTable.GetString613(), Path.Combine( AppHost.GetLogDirectory ( true ), StringTable.C() ) )
			};

			// Collecting these folders runs on a thread-pool task; a null result adds no
			// attachment.
			var resPayload = await Task.Run( () =>
			{
				return ExceptionReporter.Current.GetReportSender().A ( paths.Concat ( common_path_roaming ) ) ;
			});

			if ( resPayload != null ) attachments.Add( new global::c.cu.A ( resPayload.A(), StringTable.GetString614(), StringTable.GetString614() ) );
			if ( exceptionBundle.ZippedMasterFile != null ) attachments.Add( new global::c.cu.A ( exceptionBundle.ZippedMasterFile, StringTable.GetString615(), StringTable.GetString615() ) );
			
			if(!string.IsNullOrEmpty( exceptionBundle.WebLog )){
				using (var ms = new MemoryStream())
				using(var sw = new StreamWriter(ms)) {
					await sw.WriteAsync(exceptionBundle.WebLog);
					// StreamWriter buffers its output, so without this flush the memory stream
					// could be empty or truncated.
					await sw.FlushAsync();
					ms.Position = 0;
					// ToArray copies the whole stream whatever its Position, so the bytes are the
					// UTF-8 text of the web log.
					attachments.Add( new global::c.cu.A ( ms.ToArray(), StringTable.GetString616(), StringTable.GetString616() ) );
				}
			}

			// The same token is passed on, so a cancel can still stop the upload itself.
			await global::c.cu.SendAsync ( UserProfile.A().a(), SystemInfoReport.GetHardwareUuid(), name, email, exceptionBundle.ShortDisplayMessage, rawname, tags.ToArray(), attachments.ToArray(), ct ) ;
		}
	}
}
