/*
 * Holds the Mac menu rows for saved sessions and shares, plus a set of modal dialogs, most of them
 * built on LicenseDialogBase. The license dialogs find their controls among the LiteHtml view
 * elements once those exist. They rewrite a button caption from its format-string Value. They
 * report outcomes by setting a LicenseResult on the inherited resultSource, either before closing
 * or instead of closing. Both countdown dialogs run a repeating 100 ms NSTimer measured from
 * DateShown and invalidate it again in Closed. MessageDialog builds its window by hand and exposes
 * the clicked button's index as a task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using LiteHtmlSharp.Mac;
using App.Metrics;
using App.Platform;
using AppShell;
using Controls;
using PingPlotter.Mac;
using Ui;
using Seldevel.Persistence;
using Seldevel.Share;

namespace Menus
{
	/// <summary>
	/// Menu row whose base view shows the snapshot's target description and status text; the
	/// snapshot stays available through Snapshot.
	/// </summary>
	public class SessionMenuEntry : DeletableMenuView
	{
		private ISessionSnapshot snapshot;

		public ISessionSnapshot Snapshot { get { return snapshot; } protected set { snapshot = value; } }

		/// <summary>
		/// snapshot must be non-null, because the base call reads its members before the body runs.
		/// </summary>
		public SessionMenuEntry(NSMenu mainMenu, NSMenuItem menuItem, ISessionSnapshot snapshot)
			: base(mainMenu, menuItem, snapshot.TargetDescription, snapshot.DescribeStatus())
		{
			Snapshot = snapshot;
		}
	}

	public class DebugInfoTrigger : BetterModalController
	{
		/// <summary>
		/// Times of recent clicks; at most three remain between calls, because the oldest is
		/// dequeued once a fourth arrives.
		/// </summary>
		private readonly Queue<DateTime> recentClicks;
		private BetterModalController modalController;

		protected override BetterModalController CurrentInstance { get { return modalController; } set { modalController = value; } }

		public static DebugInfoTrigger Create()
		{
			var window = new DialogConfig(false, StringTable.GetString679(), StringTable.GetDialogStyles(), null);
			var controller = new DebugInfoTrigger(window);
			controller.Show();
			return controller;
		}

		private DebugInfoTrigger(DialogConfig window) : base(window)
		{
			recentClicks = new Queue<DateTime>();
			window.CommandClicked += Window_CopyrightTextWasClicked;
		}

		private bool Window_CopyrightTextWasClicked(string context)
		{
			if (context == StringTable.GetString680())
			{
				CopyrightTextClicked();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sliding window over the last four clicks: the fourth click dequeues the oldest and shows
		/// the info if that click lies within 1.5 s. Example: clicks at 0, 0.5, 1.0 and 1.6 s fail
		/// (1.6 s), but a fifth click at 1.9 s compares against 0.5 s (1.4 s) and succeeds.
		/// </summary>
		private void CopyrightTextClicked()
		{
			recentClicks.Enqueue(DateTime.UtcNow);
			if (recentClicks.Count < 4)
				return;
			DateTime firstClick = recentClicks.Dequeue();
			if (DateTime.UtcNow - firstClick <= TimeSpan.FromSeconds(1.5))
			{
				string infos = "";
				infos += StringTable.GetHardwareIdLabel() + SystemInfoReport.GetHardwareUuid();
				infos += StringTable.GetString681();
				infos += string.Join(System.Environment.NewLine, AppDelegate.LicenseService().GetDebugInfo(true, true));
				// Only leading and trailing '=' and '\n' characters are removed; inner ones stay.
				infos = infos.Trim(new char[] { '=', '\n' });
				AlertDialog.ShowTitledMessage(StringTable.GetDebugInfoTitle(), infos, NSAlertStyle.Informational);
			}
		}
	}

	public class SimpleDialog : BetterModalController
	{
		private BetterModalController modalController;

		protected override BetterModalController CurrentInstance { get { return modalController; } set { modalController = value; } }

		public static SimpleDialog Create()
		{
			var window = new DialogConfig(false, StringTable.GetString682(), StringTable.GetDialogStyles(), null);
			var controller = new SimpleDialog(window);
			controller.Show();
			return controller;
		}

		/// <summary>
		/// Hides the base Window with a typed view; the cast holds because the constructor only
		/// receives a DialogConfig.
		/// </summary>
		protected new DialogConfig Window
		{
			get { return (DialogConfig)window; }
		}

		private SimpleDialog(DialogConfig window)
			: base(window)
		{
		}
	}

	public class CountdownDialog : LicenseDialogBase
	{
		private bool isReminder;
		private NSTimer countDownTimer;
		private BetterModalController modalController;

		protected override BetterModalController CurrentInstance { get { return modalController; } set { modalController = value; } }

		/// <summary>
		/// Searched anew on every access and null until the custom tag views exist, which is why
		/// the caption is also written from CustomTagViewHasSetup.
		/// </summary>
		private LiteHtmlNSButton LicenseButton
		{
			get
			{
				return (LiteHtmlNSButton)GetWindow().LiteHtmlView.ViewElements.FirstOrDefault(x => x is LiteHtmlNSButton && ((LiteHtmlNSButton)x).ID == StringTable.CachedString998());
			}
		}

		/// <summary>
		/// Positive ShowWelcomeScreen values pass through; zero or negative values become 0, which
		/// keeps the constructor from starting the timer.
		/// </summary>
		private int TrialDaysToGo
		{
			get
			{
				if (AppDelegate.GeneralSettings().ShowWelcomeScreen > 0)
					return AppDelegate.GeneralSettings().ShowWelcomeScreen;
				else
					return 0;
			}
		}

		/// <summary>
		/// Rounded seconds until DateShown plus TrialDaysToGo seconds. Example: TrialDaysToGo 10
		/// and 3.4 s elapsed gives 6.6, which rounds to 7; after the span the value goes negative.
		/// </summary>
		private int CountDown
		{
			get { return (int)Math.Round((DateShown.AddSeconds(TrialDaysToGo) - DateTime.UtcNow).TotalSeconds); }
		}

		public CountdownDialog(bool isReminder)
			: base(AppDelegate.Instance().IsSentinelEnabled2() ? StringTable.CachedString954() : StringTable.CachedString953(), false, StringTable.GetDialogStyles())
		{
			this.isReminder = isReminder;
			// Losing key-window status while the countdown runs closes the dialog at once.
			GetWindow().DidResignKey += (sender, e) => { if (countDownTimer != null) ForceClose(); };
			GetWindow().LiteHtmlView.CustomTagViewHasSetup += v => { LicenseButtonCustomizeText(); };
			GetWindow().CloseRequested += StopCountDownTimer;
			// Starts only for reminders with a positive TrialDaysToGo.
			if (isReminder && TrialDaysToGo > 0)
				countDownTimer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromMilliseconds(100), t => CountDownTimerTick(t));
		}

		/// <summary>
		/// Does nothing once the timer is gone. Otherwise it clears isReminder, so CanClose turns
		/// true, before rewriting the caption, so the caption switches to the default text.
		/// </summary>
		private void StopCountDownTimer()
		{
			if (countDownTimer != null)
			{
				countDownTimer.Invalidate();
				countDownTimer = null;
				isReminder = false;
				LicenseButtonCustomizeText();
			}
		}

		protected override bool CanClose
		{
			get { return !isReminder; }
		}

		/// <summary>
		/// Fills the {0} in the button's Value with the remaining seconds while counting down and
		/// positive, otherwise with the default text. Example: Value "X {0}" with 7 s left becomes
		/// "X 7".
		/// </summary>
		private void LicenseButtonCustomizeText()
		{
			if (LicenseButton != null)
			{
				var seconds = CountDown;
				string showCountDown = isReminder && seconds > 0 ? seconds.ToString() : StringTable.GetDefaultButtonText();
				LicenseButton.Title = string.Format(LicenseButton.Value, showCountDown);
			}
		}

		/// <summary>
		/// Refreshes the caption ten times a second; ForceClose runs on the first tick where the
		/// rounded count is zero or less.
		/// </summary>
		private void CountDownTimerTick(NSTimer timer)
		{
			LicenseButtonCustomizeText();
			if (CountDown <= 0)
				ForceClose();
		}

		/// <summary>
		/// The null check means a timer already stopped by StopCountDownTimer is not invalidated
		/// twice.
		/// </summary>
		public override void Closed()
		{
			base.Closed();
			if (countDownTimer != null)
			{
				countDownTimer.Invalidate();
				countDownTimer = null;
			}
		}
	}

	/// <summary>
	/// License dialog that, on a server-down error, has no close button for about ten seconds and
	/// shows the remaining seconds on the license button.
	/// </summary>
	public class AutoCloseDialog : LicenseDialogBase
	{
		private readonly bool isServerDownError;
		private NSTimer countDownTimer;
		private BetterModalController modalController;

		protected override BetterModalController CurrentInstance { get { return modalController; } set { modalController = value; } }

		private LiteHtmlNSButton LicenseButton
		{
			get
			{
				return (LiteHtmlNSButton)GetWindow().LiteHtmlView.ViewElements.FirstOrDefault(x => x is LiteHtmlNSButton && ((LiteHtmlNSButton)x).ID == StringTable.CachedString998());
			}
		}
		
		/// <summary>
		/// Rounded seconds until ten seconds after DateShown. Example: at 9.6 s elapsed, 0.4 rounds
		/// to 0 and the window becomes closable.
		/// </summary>
		private int RemainingDays
		{
			get
			{
				return (int)Math.Round((DateShown.AddSeconds(10) - DateTime.UtcNow).TotalSeconds);
			}
		}

		public AutoCloseDialog(bool requiresLicenceCode, bool isServerDownError)
			: base(StringTable.CachedString955(), requiresLicenceCode, StringTable.GetDialogStyles())
		{
			this.isServerDownError = isServerDownError;
			GetWindow().LiteHtmlView.CustomTagViewHasSetup += v => { LicenseButtonCustomizeText(); };
			// Titled alone omits Closable; the tick adds it back when the count ends.
			if (isServerDownError)
			{
				GetWindow().StyleMask = NSWindowStyle.Titled;
				countDownTimer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromMilliseconds(100), t => CountDownTimerTick(t));
			}
		}

		private void LicenseButtonCustomizeText()
		{
			if (LicenseButton != null)
			{
				var seconds = RemainingDays;
				string showRemainingDays = isServerDownError && seconds > 0 ? seconds.ToString() : StringTable.GetDefaultButtonText();
				LicenseButton.Title = string.Format(LicenseButton.Value, showRemainingDays);
			}
		}

		/// <summary>
		/// Once the count reaches zero, the tick adds Closable and invalidates the timer; the field
		/// stays set, so Closed invalidates it again.
		/// </summary>
		private void CountDownTimerTick(NSTimer timer)
		{
			if (LicenseButton != null)
				LicenseButtonCustomizeText();
			if (RemainingDays <= 0)
			{
				GetWindow().StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable;
				countDownTimer.Invalidate();
			}
		}

		public override void Closed()
		{
			base.Closed();
			if (countDownTimer != null)
			{
				countDownTimer.Invalidate();
				countDownTimer = null;
			}
		}
	}

	public class LicenseKeyDialog : LicenseDialogBase
	{
		private BetterModalController modalController;

		protected override BetterModalController CurrentInstance { get { return modalController; } set { modalController = value; } }

		public LicenseKeyDialog()
			: base(StringTable.CachedString956(), true, StringTable.GetDialogStyles())
		{
			GetWindow().CommandClicked += WindowHTMLReady;
		}

		private bool WindowHTMLReady(string context)
		{
			if (context == StringTable.GetString675())
			{
				RevalidateLicenseAsync();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Validates the current license's key, username and email; whatever response returns is
		/// recorded as Succeeded, then the dialog closes.
		/// </summary>
		private async void RevalidateLicenseAsync()
		{
			var response = await AppDelegate.LicenseService().ValidateLicenseKey(AppDelegate.CurrentLicense().LicenseKeyCode, AppDelegate.CurrentLicense().Username, AppDelegate.CurrentLicense().Email, null);
			var result = new LicenseResult();
			result.SetAction(ResultKind.Succeeded);
			result.SetLicense(response);
			resultSource.TrySetResult(result);
			ForceClose();
		}
	}

	public class InfoDialog : LicenseDialogBase
	{
		private BetterModalController modalController;

		protected override BetterModalController CurrentInstance { get { return modalController; } set { modalController = value; } }

		public InfoDialog() : base(StringTable.CachedString957(), true, StringTable.GetDialogStyles())
		{
		}
	}

	public class LicenseEntryDialog : LicenseDialogBase
	{
		private BetterModalController modalController;

		protected override BetterModalController CurrentInstance { get { return modalController; } set { modalController = value; } }

		/// <summary>
		/// The first LiteHtml input; First throws if the view has none.
		/// </summary>
		private AppKit.NSTextField UsernameTextControl
		{
			get
			{
				return (AppKit.NSTextField)GetWindow().LiteHtmlView.ViewElements.First(c => c is LiteHtmlNSInput);
			}
		}

		/// <summary>
		/// The last LiteHtml input, which holds the key code; with a single input it is the same
		/// control as UsernameTextControl.
		/// </summary>
		private AppKit.NSTextField EmailTextControl
		{
			get
			{
				return (AppKit.NSTextField)GetWindow().LiteHtmlView.ViewElements.Last(c => c is LiteHtmlNSInput);
			}
		}

		public LicenseEntryDialog(bool completeOnStatus)
			: base(StringTable.CachedString958(), completeOnStatus, StringTable.GetDialogStyles())
		{
			GetWindow().CommandClicked += WindowHTMLReady;
			UsernameTextControl.BecomeFirstResponder();
			// Pressing Return in either field runs the same handler as the HTML OK command.
			UsernameTextControl.Activated += OkayClicked;
			EmailTextControl.Activated += OkayClicked;
			// Prefills only for a valid, non-free license with a key code; the username is cut to
			// 39 characters.
			if (!AppDelegate.CurrentLicense().IsFreeMode() && AppDelegate.CurrentLicense().IsValid() && !string.IsNullOrEmpty(AppDelegate.CurrentLicense().LicenseKeyCode))
			{
				EmailTextControl.StringValue = AppDelegate.CurrentLicense().LicenseKeyCode;
				if (!string.IsNullOrEmpty(AppDelegate.CurrentLicense().Username))
				{
					UsernameTextControl.StringValue = AppDelegate.CurrentLicense().Username.Length <= 39 ? AppDelegate.CurrentLicense().Username : AppDelegate.CurrentLicense().Username.Substring(0, 39);
				}
			}
		}

		private void OkayClicked(object sender, EventArgs args)
		{
			HandleOkayClickedAsync();
		}

		private bool WindowHTMLReady(string context)
		{
			if (context == StringTable.CachedString959())
			{
				HandleOkayClickedAsync();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks stop at the first failure, in this order: empty username, empty key, then
		/// CanApplyLicenseKey. Each failure focuses the field and shows a help bubble. Exceptions
		/// are shown against this window and not rethrown, so the dialog stays open.
		/// </summary>
		private async void HandleOkayClickedAsync()
		{
			try
			{
				var username = UsernameTextControl.StringValue;
				var key = EmailTextControl.StringValue;
				if (string.IsNullOrWhiteSpace(username))
				{
					UsernameTextControl.BecomeFirstResponder();
					var viewRect = UsernameTextControl.ConvertRectToView(UsernameTextControl.Bounds, null);
					var windowRect = GetWindow().ConvertRectToScreen(viewRect);
					ContextHelp.ShowHelp(LocalizationResources.Strings.LicenseEntryUsernameRequired, new CoreGraphics.CGPoint(windowRect.GetMidX(), windowRect.Bottom));
				}
				else if (string.IsNullOrWhiteSpace(key))
				{
					EmailTextControl.BecomeFirstResponder();
					var viewRect = EmailTextControl.ConvertRectToView(EmailTextControl.Bounds, null);
					var windowRect = GetWindow().ConvertRectToScreen(viewRect);
					ContextHelp.ShowHelp(LocalizationResources.Strings.LicenseEntryKeycodeRequired, new CoreGraphics.CGPoint(windowRect.GetMidX(), windowRect.Bottom));
				}
				else if (!AppDelegate.LicenseService().CanApplyLicenseKey(key, out var licenseError, out var inError))
				{
					EmailTextControl.BecomeFirstResponder();
					var viewRect = EmailTextControl.ConvertRectToView(EmailTextControl.Bounds, null);
					var windowRect = GetWindow().ConvertRectToScreen(viewRect);
					// Unlike the two bubbles above, this one points at the field's vertical
					// middle.
					ContextHelp.ShowHelp(inError, new CoreGraphics.CGPoint(windowRect.GetMidX(), windowRect.Bottom - windowRect.Height / 2));
				}
				else
				{
					// The reset is saved before contacting the server, so it persists even if
					// validation fails or throws.
					AppDelegate.GeneralSettings().HideMaintReminderTill = default(DateTime);
					AppDelegate.SettingsStore().SaveClientSettings(AppDelegate.SettingsStore().GetClientSettings());
					var response = await AppDelegate.LicenseService().ValidateLicenseKey(key, username, null, null);
					// An error blocks only when CanApplyLicenseKey flagged RequiresServerCheck;
					// the alert opens as a sheet and the dialog stays open.
					if (response.ExceptionBundle != null && licenseError.RequiresServerCheck)
					{
						var errorMessage = response.ExceptionBundle.ShortDisplayMessage;
						var alert = NSAlert.WithMessage(errorMessage, LocalizationResources.Strings.DialogOkayButton, null, null, LocalizationResources.Strings.LicenseServerCheckRequired);
						alert.BeginSheet(GetWindow());
						return;
					}
					var okay = true;
					var statusMode = response.Mode;
					// A mode change needs confirmation; if it is declined, nothing is applied and
					// the dialog stays open. statusMode equals response.Mode whenever the code
					// proceeds.
					if (AppDelegate.CurrentLicense().EffectiveMode != response.Mode)
					{
						if (LicenseManager.ShowModeSwitchConfirmation(response.Mode))
						{
							statusMode = response.Mode;
						}
						else
						{
							okay = false;
						}
					}
					if (okay)
					{
						// With completeOnStatus, the caller receives the response and status and
						// the dialog is not closed here; otherwise the response is applied and the
						// dialog closes.
						if (completeOnStatus)
						{
							var result = new LicenseResult();
							result.SetAction(ResultKind.Succeeded);
							result.SetLicense(response);
							result.SetStatus(statusMode);
							resultSource.TrySetResult(result);
						}
						else
						{
							response.Apply(statusMode);
							ForceClose();
						}
					}
				}
			}
			catch (Exception error)
			{
				ExceptionReporter.Current.ShowException(error, false, GetWindow(), null, null);
			}
		}
	}

	public class MessageDialog : BetterModalController
	{
		private List<NSButton> buttons;
		private TaskCompletionSource<int> resultSource;
		private NSTextView textView;
		private BetterModalController modalController;

		protected override BetterModalController CurrentInstance { get { return modalController; } set { modalController = value; } }

		/// <summary>
		/// Titled only, so it has no close button; it may grow taller to fit the message.
		/// </summary>
		public static MessageDialog Create(string title, string message, params string[] buttons)
		{
			var window = new AppKit.NSWindow(new CoreGraphics.CGRect(0, 0, 330, 155), NSWindowStyle.Titled, NSBackingStore.Buffered, false) { AutorecalculatesKeyViewLoop = true };
			var controller = new MessageDialog(window, title, message, buttons);
			controller.Show();
			return controller;
		}

		/// <summary>
		/// Completes with the zero-based index of the clicked label, or is cancelled when Closed
		/// runs first.
		/// </summary>
		public static Task<int> ShowAsync(string title, string message, params string[] buttons)
		{
			var controller = Create(title, message, buttons);
			return controller.ResultSource.Task;
		}

		public TaskCompletionSource<int> ResultSource
		{
			get { return resultSource; }
			private set { resultSource = value; }
		}

		private MessageDialog(AppKit.NSWindow window, string title, string message, params string[] buttons)
			: base(window)
		{
			this.buttons = new List<NSButton>();
			ResultSource = new TaskCompletionSource<int>();
			window.Title = title ?? AppDelegate.BundleVersion();
			for (int i = 0; i < buttons.Length; i++)
			{
				// Copied per iteration so each handler captures its own index.
				int buttIndex = i;
				var button = new NSButton();
				button.BezelStyle = NSBezelStyle.RegularSquare;
				button.Title = buttons[i];
				button.SizeToFit();
				var lastButton = this.buttons.LastOrDefault();
				// Lays buttons out right to left: the first ends 8 points before the right edge at
				// y 10, and each later one sits 8 points left of the previous one. Example: width
				// 330 with buttons 80 and 60 wide gives x 242, then 174.
				var point = (lastButton == null) ? new CoreGraphics.CGPoint(window.Frame.Width, 10) : lastButton.Frame.Location;
				point.X -= (button.Frame.Width + 8);
				button.SetFrameOrigin(point);
				// If closing reaches Closed, TrySetCanceled finds the task already completed and
				// does nothing.
				button.Activated += delegate
				{
					ResultSource.SetResult(buttIndex);
					ForceClose();
				};
				this.buttons.Add(button);
				window.ContentView.AddSubview(button);
			}
			// Needs at least one button, since First throws on an empty list; the text starts at
			// the first button's Frame.Bottom.
			textView = new NSTextView(new CoreGraphics.CGRect(0, this.buttons.First().Frame.Bottom, window.ContentView.Bounds.Width, window.ContentView.Bounds.Height - this.buttons.First().Frame.Bottom));
			textView.Editable = false;
			textView.BackgroundColor = NSColor.Clear;
			textView.AutoresizingMask = NSViewResizingMask.WidthSizable;
			textView.Value = message;
			textView.SizeToFit();
			textView.TextContainerInset = new CoreGraphics.CGSize(20, 20);
			// The window only grows, and only when the text plus the button area exceeds the
			// content height.
			var requiredHeight = textView.Frame.Height + this.buttons.First().Frame.Bottom;
			if (requiredHeight > window.ContentView.Bounds.Height)
			{
				var wFrame = window.Frame;
				wFrame.Height = requiredHeight;
				window.SetFrame(wFrame, true);
			}
			window.ContentView.AddSubview(textView);
		}

		/// <summary>
		/// A result already set by a button is kept, because TrySetCanceled leaves a completed task
		/// alone.
		/// </summary>
		public override void Closed()
		{
			ResultSource.TrySetCanceled();
		}
	}

	public class NoticeDialog : LicenseDialogBase
	{
		private BetterModalController modalController;

		protected override BetterModalController CurrentInstance { get { return modalController; } set { modalController = value; } }

		public NoticeDialog() : base(StringTable.CachedString962(), true, StringTable.GetDialogStyles())
		{
		}
	}

	public class ShareMenuEntry : DeletableMenuView
	{
		public ShareMenuEntry(NSMenu mainMenu, NSMenuItem menuItem, ShareEntry tuple)
			: base(mainMenu, menuItem, tuple.Target, tuple.DisplayDate)
		{

		}
	}
}
