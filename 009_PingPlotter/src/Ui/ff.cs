/*
 * Receives URLs that the operating system hands to the app, sorts them by kind, and acts on
 * license and maintenance state in the UI. UrlEventHandler registers once with the Apple event
 * manager, turns each URL into a c.PowerUpLink and either raises a static event or, when nobody is
 * subscribed, parks the value in a static field for later pickup. LicenseManager applies a link
 * through the license service, queuing the result in a TaskCompletionSource while startup is still
 * running. MaintenanceBannerView builds a strip with a message, a renew button and a
 * MaintenanceMenu whose items save reminder settings, recheck the license or open pages, then
 * raise its refresh event.
 */
using System;
using Seldevel.Licensing;
using System.Threading.Tasks;
using LocalizationResources;
using AppKit;
using Foundation;
using AppShell;
using Controls;
using App.Platform;
using Menus;
using Ui;

namespace Ui
{
    using Strings = LocalizationResources.Strings;
    public class UrlEventHandler : Foundation.NSObject
    {
        private const string HandleUrlSelector = "handleGetURLEvent:withReplyEvent:";

        /// <summary>
        /// The one registered object, created by EnsureInstance; the constructor is private, so
        /// this static field is the only reference the class itself keeps.
        /// </summary>
        private static UrlEventHandler instance;

        private static event Action<c.PowerUpLink> powerUpReceived;
        private static event Action<c.PowerUpLink> otherUrlReceived;
        /// <summary>
        /// Filled only when a matching URL arrives with no powerUpReceived subscriber;
        /// GetLastPowerUp reads it without clearing it, so the same link can be read again.
        /// </summary>
        private static c.PowerUpLink lastPowerUp;

        private static event Action<string> textReceived;
        private static string lastText;

        /// <summary>
        /// Holds a link that matched neither of the known kinds and found no otherUrlReceived
        /// subscriber.
        /// </summary>
        private static c.PowerUpLink pendingUrl;

        public static void AddPowerUpHandler(Action<c.PowerUpLink> handler)
        {
            powerUpReceived += handler;
        }

        public static void RemovePowerUpHandler(Action<c.PowerUpLink> handler)
        {
            powerUpReceived -= handler;
        }

        public static void AddOtherUrlHandler(Action<c.PowerUpLink> handler)
        {
            otherUrlReceived += handler;
        }

        public static void RemoveOtherUrlHandler(Action<c.PowerUpLink> handler)
        {
            otherUrlReceived -= handler;
        }

        public static c.PowerUpLink GetLastPowerUp()
        {
            return lastPowerUp;
        }

        public static void SetLastPowerUp(c.PowerUpLink link)
        {
            lastPowerUp = link;
        }

        /// <summary>
        /// This overload takes a string handler, so it subscribes to textReceived rather than
        /// powerUpReceived; the compiler picks it by the delegate type passed in.
        /// </summary>
        public static void AddPowerUpHandler(Action<string> handler)
        {
            textReceived += handler;
        }

        public static void RemovePowerUpHandler(Action<string> handler)
        {
            textReceived -= handler;
        }

        public static string GetLastText()
        {
            return lastText;
        }

        public static void SetLastText(string text)
        {
            lastText = text;
        }

        public static c.PowerUpLink GetPendingUrl()
        {
            return pendingUrl;
        }

        public static void SetPendingUrl(c.PowerUpLink link)
        {
            pendingUrl = link;
        }

        private UrlEventHandler()
        {
            // Binds this object to the Get URL Apple event of the Internet class; the selector
            // must match the Export attribute on HandleGetUrlEvent or the event can't be
            // delivered.
            ObjCRuntime.Selector operand = new ObjCRuntime.Selector("handleGetURLEvent:withReplyEvent:");
            Foundation.NSAppleEventManager.SharedAppleEventManager.SetEventHandler((Foundation.NSObject)this, operand, Foundation.AEEventClass.Internet, Foundation.AEEventID.GetUrl);
        }

        /// <summary>
        /// Calling it more than once does nothing after the first call, so only one object is
        /// registered with the event manager.
        /// </summary>
        public static void EnsureInstance()
        {
            if (instance == null)
            {
                instance = new UrlEventHandler();
            }
        }

        [Foundation.ExportAttribute("handleGetURLEvent:withReplyEvent:")]
        private void HandleGetUrlEvent(Foundation.NSAppleEventDescriptor appleEvent, Foundation.NSAppleEventDescriptor replyEvent)
        {
            // keyDirectObject ('----')
            string url = appleEvent.ParamDescriptorForKeyword(757935405u).StringValue;
            // Links for which A() returns false are dropped before dispatch, and nothing is
            // stored.
            c.PowerUpLink link = new c.PowerUpLink(url);
            if (!link.A())
            {
                return;
            }
            // B() is compared against values from StringTable: one value goes to the link events,
            // two others to the text channel, and anything else goes to the other-URL path.
            if (link.B() == StringTable.bt())
            {
                if (powerUpReceived != null)
                {
                    powerUpReceived(link);
                }
                else
                {
                    // With no subscriber the link is kept rather than lost, and a later subscriber
                    // can fetch it through GetLastPowerUp.
                    lastPowerUp = link;
                }
            }
            else if (link.B() == StringTable.bU() || link.B() == StringTable.bu())
            {
                if (textReceived != null)
                {
                    // The text channel gets the raw URL string, not the parsed link.
                    textReceived(url);
                }
                else
                {
                    lastText = url;
                }
            }
            else if (otherUrlReceived != null)
            {
                otherUrlReceived(link);
            }
            else
            {
                pendingUrl = link;
            }
        }
    }

    public class LicenseManager
    {
        private TaskCompletionSource<ILicense> pendingLicense;

        public LicenseManager()
        {
        }

        /// <summary>
        /// RunModal on this legacy alert returns 1 for the default button, the first one named
        /// (Close), so true means the user chose to close, and Cancel gives false.
        /// </summary>
        public static bool ShowCloseConfirmation()
        {
            nint result = AppKit.NSAlert.WithMessage(AppDelegate.BundleVersion(), Strings.DialogCloseButton, Strings.DialogCancelButton, null, StringTable.bV())
                .RunModal();
            if (result == 1)
            {
                return true;
            }
            return false;
        }

        public static bool ShowModeSwitchConfirmation(LicenseStatusMode newMode)
        {
            // The newMode argument isn't used; the alert shows a fixed restart prompt, and OK
            // (return 1) gives true.
            nint result = AppKit.NSAlert.WithMessage(StringTable.s(), Strings.DialogOkayButton, Strings.DialogCancelButton, null, Strings.SwitchModeRestartPrompt)
                .RunModal();
            if (result == 1)
            {
                return true;
            }
            return false;
        }

        public static void ShowLicenseWindow(bool userRequested)
        {
            // A non-free effective mode that comes from the bundle gets the auto-closing dialog;
            // it is told to close itself only when the user didn't ask for the window.
            if (AppDelegate.CurrentLicense().EffectiveMode != LicenseStatusMode.Free && AppDelegate.CurrentLicense().Source == EntitlementSource.Bundle)
            {
                new AutoCloseDialog(false, !userRequested).Show();
            }
            else if (userRequested || AppDelegate.GeneralSettings().ShowWelcomeScreen > 0 || AppDelegate.GeneralSettings().ShowWelcomeScreen == -2 || AppDelegate.CurrentLicense().IsFreeMode())
            {
                new CountdownDialog(!userRequested).Show();
            }
        }

        public async Task<ILicense> WaitForLicenseAsync()
        {
            // Returns null at once if no link has been handled before startup completed, because
            // only that branch creates pendingLicense.
            if (pendingLicense != null)
            {
                return await pendingLicense.Task;
            }
            return null;
        }

        public async void HandlePowerUpUrlAsync(Uri url)
        {
            if (!AppDelegate.IsStartupComplete())
            {
                // Created before the await so that WaitForLicenseAsync, called during startup, has
                // a task to wait on while the license service works.
                pendingLicense = new TaskCompletionSource<ILicense>();
                try
                {
                    ILicense iLicense = await AppDelegate.LicenseService().HandlePowerUpUrl(url);
                    AppDelegate.LicenseService().ApplyLicense(iLicense.GetLicenseChecksum(), iLicense.EffectiveMode);
                    // The license is applied to the service right away, but the app-wide apply is
                    // left to whoever awaits pendingLicense.
                    pendingLicense.TrySetResult(iLicense);
                }
                catch (Exception ex)
                {
                    // Completes with null rather than an exception, so waiters always resume and
                    // must check for null.
                    pendingLicense.TrySetResult(null);
                    ExceptionReporter.Current.ShowExceptionDialog(ex);
                }
            }
            else
            {
                try
                {
                    ILicense license = await AppDelegate.LicenseService().HandlePowerUpUrl(url);
                    AppDelegate.LicenseService().ApplyLicense(license.GetLicenseChecksum(), license.EffectiveMode);
                    ((NSObject)AppDelegate.Instance()).InvokeOnMainThread((Action)async delegate
                    {
                        try
                        {
                            // If the new license's mode differs from the current effective mode,
                            // the user must confirm the switch; declining leaves the current
                            // license in place.
                            if (AppDelegate.CurrentLicense().EffectiveMode != license.Mode)
                            {
                                if (ShowModeSwitchConfirmation(license.Mode))
                                {
                                    await AppDelegate.ApplyLicenseAsync(license);
                                }
                            }
                            else
                            {
                                await AppDelegate.ApplyLicenseAsync(license);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    });
                }
                catch (Exception ex2)
                {
                    // The null-conditional covers the case where no pre-startup call ever created
                    // pendingLicense; TrySetResult does nothing if the task already finished.
                    pendingLicense?.TrySetResult(null);
                    ExceptionReporter.Current.ShowExceptionDialog(ex2);
                }
            }
        }
    }

    public class CloseButtonWindow : AppKit.NSWindow
    {
        public CloseButtonWindow() : 
            base(CoreGraphics.CGRect.Empty, AppKit.NSWindowStyle.Titled | AppKit.NSWindowStyle.Closable | AppKit.NSWindowStyle.Resizable, AppKit.NSBackingStore.Buffered, false)
        {
            // A 30×30 button at the content view's origin that asks the window to close through
            // PerformClose.
            NSButton nSButton = new NSButton(new CoreGraphics.CGRect(0f, 0f, 30f, 30f));
            ((NSControl)nSButton).Activated += OnCloseButtonClicked;
            ContentView.AddSubview((NSView)nSButton);
            base.WindowShouldClose = ShouldClose;
            base.WillClose += OnWillClose;
        }

        private void OnWillClose(object sender, System.EventArgs e)
        {
            System.Console.WriteLine(StringTable.bv());
        }

        private void OnCloseButtonClicked(object sender, System.EventArgs e)
        {
            System.Console.WriteLine(StringTable.bW());
            PerformClose((Foundation.NSObject)this);
        }

        /// <summary>
        /// Returning false cancels the close, so both this button and the title-bar close box only
        /// log and leave the window open; OnWillClose runs only for closes that bypass this check.
        /// </summary>
        private bool ShouldClose(Foundation.NSObject sender)
        {
            System.Console.WriteLine(StringTable.bw());
            return false;
        }
    }

    public class MaintenanceBannerView : AppKit.NSView
    {
        /// <summary>
        /// Used to centre the message vertically; with IsFlipped true, y counts down from the top.
        /// </summary>
        public const float BannerHeight = 30f;

        private event System.Action refreshRequested;
        private MaintenanceMenu menu;
        private ActionSegmentedControl segmentedControl;
        private ReadOnlyTextView2 messageView;

        public override bool IsFlipped => true;

        public void AddRefreshHandler(System.Action handler)
        {
            refreshRequested += handler;
        }

        public void RemoveRefreshHandler(System.Action handler)
        {
            refreshRequested -= handler;
        }

        public MaintenanceBannerView()
        {
            WantsLayer = true;
            Layer.BackgroundColor = NSColor.Clear.CGColor;
            Layer.BorderWidth = 1f;
            Layer.BorderColor = NSColor.Black.CGColor;
            // The accent colour exists from macOS 10.14, so older systems keep the black border.
            if (Foundation.NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new Foundation.NSOperatingSystemVersion(10, 14, 0)))
            {
                Layer.BorderColor = NSColor.ControlAccentColor.CGColor;
            }
            messageView = new ReadOnlyTextView2(StringTable.M());
            ((NSView)messageView).Frame = new CoreGraphics.CGRect(0f, (BannerHeight - ((NSView)messageView).Frame.Height) / 2f, 0f, ((NSView)messageView).Frame.Height);
            ((NSView)messageView).AutoresizingMask = (AppKit.NSViewResizingMask.WidthSizable | AppKit.NSViewResizingMask.MaxXMargin);
            base.AddSubview((NSView)messageView);
            menu = new MaintenanceMenu();
            segmentedControl = new ActionSegmentedControl();
            // Segment 0 carries the renew label; segment 1 carries an image and the maintenance
            // menu.
            segmentedControl.SegmentCount = 2;
            // OnSegmentSelected takes no argument, so it opens the renew page for every selection
            // the control reports.
            segmentedControl.AddSelectionHandler(OnSegmentSelected);
            segmentedControl.SegmentStyle = AppKit.NSSegmentStyle.SmallSquare;
            segmentedControl.SetImage(AppDelegate.LoadImage(StringTable.av()), 1);
            segmentedControl.SetMenu((NSMenu)((MenuBase)menu).GetMenu(), 1);
            SetRenewLabel(Strings.MaintenanceMenuRenewNow);
            AddSubview((NSView)segmentedControl);
            menu.GetHideNotificationItem().Activated += OnHideNotification;
            menu.GetRemindInWeekItem().Activated += OnRemindInWeek;
            menu.GetNeverRemindItem().Activated += OnNeverRemind;
            menu.GetVisitAccountItem().Activated += OnVisitAccount;
            menu.GetRecheckStatusItem().Activated += OnRecheckStatus;
            menu.GetWhatIsMaintenanceItem().Activated += OnWhatIsMaintenance;
            // With maintenance active, the three reminder-related items are hidden, leaving Hide,
            // Visit Account and Recheck.
            menu.GetRemindInWeekItem().Hidden = AppDelegate.CurrentLicense().IsMaintenanceActive();
            menu.GetNeverRemindItem().Hidden = AppDelegate.CurrentLicense().IsMaintenanceActive();
            menu.GetWhatIsMaintenanceItem().Hidden = AppDelegate.CurrentLicense().IsMaintenanceActive();
        }

        public string GetMessage()
        {
            return messageView.Value;
        }

        public void SetMessage(string message)
        {
            messageView.Value = message;
        }

        public string GetRenewLabel()
        {
            return segmentedControl.GetLabel(0);
        }

        /// <summary>
        /// Sizes the control to its label within a 200×22 box and pins it 3 points from the right
        /// and top, so for a 600-wide banner and a 97-wide control x = 600 − 97 − 3 = 500.
        /// </summary>
        public void SetRenewLabel(string label)
        {
            segmentedControl.SetLabel(label, 0);
            nfloat width = ((NSControl)segmentedControl).SizeThatFits(new CoreGraphics.CGSize(200f, 22f)).Width;
            ((NSView)segmentedControl).Frame = new CoreGraphics.CGRect(Frame.Width - width - 3f, 3f, width, 25f);
            ((NSView)segmentedControl).AutoresizingMask = NSViewResizingMask.MinXMargin;
            ((NSView)segmentedControl).AutoresizesSubviews = false;
        }

        private void OpenRenewPage()
        {
            string url = global::b.AccountLinks.F(AppDelegate.CurrentLicense());
            AppKit.NSWorkspace.SharedWorkspace.OpenUrl(new Foundation.NSUrl(url));
        }

        private void OnSegmentSelected()
        {
            OpenRenewPage();
        }

        private void OnHideNotification(object sender, System.EventArgs e)
        {
            // Subscribers rebuild or remove the banner; the banner itself only raises the event.
            refreshRequested();
        }

        private void OnRemindInWeek(object sender, System.EventArgs e)
        {
            // The hide date is stored on GeneralSettings, then the store's client settings object
            // is written back so the date is saved.
            AppDelegate.GeneralSettings().HideMaintReminderTill = DateTime.Now + (TimeSpan.FromDays(7.0));
            AppDelegate.SettingsStore().SaveClientSettings(AppDelegate.SettingsStore().GetClientSettings());
            refreshRequested();
        }

        private void OnNeverRemind(object sender, System.EventArgs e)
        {
            // 36500 days, about a hundred years, acts as "never" while still being a real date.
            AppDelegate.GeneralSettings().HideMaintReminderTill = DateTime.Now + (TimeSpan.FromDays(36500.0));
            AppDelegate.SettingsStore().SaveClientSettings(AppDelegate.SettingsStore().GetClientSettings());
            refreshRequested();
        }

        private void OnVisitAccount(object sender, System.EventArgs e)
        {
            OpenRenewPage();
        }

        private async void OnRecheckStatus(object sender, System.EventArgs e)
        {
            // Revalidates the stored key, username and email with a null fourth argument, applies
            // the returned checksum and mode, then asks subscribers to refresh.
            ILicense iLicense = await AppDelegate.LicenseService().ValidateLicenseKey(AppDelegate.CurrentLicense().LicenseKeyCode, AppDelegate.CurrentLicense().Username, AppDelegate.CurrentLicense().Email, null);
            AppDelegate.LicenseService().ApplyLicense(iLicense.GetLicenseChecksum(), iLicense.EffectiveMode);
            refreshRequested();
        }

        private void OnWhatIsMaintenance(object sender, System.EventArgs e)
        {
            AppKit.NSWorkspace.SharedWorkspace.OpenUrl(new Foundation.NSUrl(StringTable.bX()));
        }

        public override void ViewDidChangeEffectiveAppearance()
        {
            // The layer holds a resolved CGColor, so it is set again after an appearance change;
            // the border colour is not reset here.
            Layer.BackgroundColor = NSColor.Clear.CGColor;
            base.ViewDidChangeEffectiveAppearance();
        }
    }
}

namespace Menus
{
    using Strings = LocalizationResources.Strings;
    public class MaintenanceMenu : MenuBase
    {
        private ActivatableMenuItem hideNotificationItem = new ActivatableMenuItem(Strings.MaintenanceMenuHideNotification);

        private ActivatableMenuItem remindInWeekItem = new ActivatableMenuItem(Strings.MaintenanceMenuRemindInWeek);

        private ActivatableMenuItem neverRemindItem = new ActivatableMenuItem(Strings.MaintenanceMenuNeverRemind);

        /// <summary>
        /// Each separator is kept in its own field so its getter returns the same instance that
        /// BuildItems adds.
        /// </summary>
        private NSMenuItem firstSeparatorItem = NSMenuItem.SeparatorItem;

        private ActivatableMenuItem visitAccountItem = new ActivatableMenuItem(Strings.MaintenanceMenuVisitAccount);

        private ActivatableMenuItem recheckStatusItem = new ActivatableMenuItem(Strings.MaintenanceMenuRecheckStatus);

        private NSMenuItem secondSeparatorItem = NSMenuItem.SeparatorItem;

        private ActivatableMenuItem whatIsMaintenanceItem = new ActivatableMenuItem(Strings.MaintenanceMenuWhatIsMaintenance);

        public ActivatableMenuItem GetHideNotificationItem()
        {
            return hideNotificationItem;
        }

        public ActivatableMenuItem GetRemindInWeekItem()
        {
            return remindInWeekItem;
        }

        public ActivatableMenuItem GetNeverRemindItem()
        {
            return neverRemindItem;
        }

        public NSMenuItem GetFirstSeparatorItem()
        {
            return firstSeparatorItem;
        }

        public ActivatableMenuItem GetVisitAccountItem()
        {
            return visitAccountItem;
        }

        public ActivatableMenuItem GetRecheckStatusItem()
        {
            return recheckStatusItem;
        }

        public NSMenuItem GetSecondSeparatorItem()
        {
            return secondSeparatorItem;
        }

        public ActivatableMenuItem GetWhatIsMaintenanceItem()
        {
            return whatIsMaintenanceItem;
        }

        protected override void BuildItems()
        {
            // The order of this array is the order shown: three reminder items, a separator, two
            // account items, a separator, then the help link.
            AddItems(new AppKit.NSMenuItem[8]
            {
                (AppKit.NSMenuItem)GetHideNotificationItem(),
                (AppKit.NSMenuItem)GetRemindInWeekItem(),
                (AppKit.NSMenuItem)GetNeverRemindItem(),
                (AppKit.NSMenuItem)GetFirstSeparatorItem(),
                (AppKit.NSMenuItem)GetVisitAccountItem(),
                (AppKit.NSMenuItem)GetRecheckStatusItem(),
                (AppKit.NSMenuItem)GetSecondSeparatorItem(),
                (AppKit.NSMenuItem)GetWhatIsMaintenanceItem()
            });
        }

        public MaintenanceMenu()
        : base()
        {
            // With auto-enable off, AppKit doesn't enable or disable items through the responder
            // chain; each item keeps its own Enabled and Hidden state.
            GetMenu().AutoEnablesItems = false;
        }
    }
}
