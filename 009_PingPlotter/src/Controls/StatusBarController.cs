/*
 * Controls an optional menu-bar icon and its menu. One shared instance is created by Initialize,
 * which first disables any earlier instance. SetEnabled adds the system status item when enabled
 * and removes it when disabled. The menu holds a hide/show windows entry, a separator and quit.
 * Its hide entry title is reset each time the menu opens, so it always describes what clicking it
 * will do.
 */
using System;

using AppKit;
using CoreGraphics;

namespace Controls
{
    public class StatusBarController
    {
        private static StatusBarController _instance;
        private bool _enabled;
        private NSStatusItem _statusItem;
        private Ui.ActionMenuItem _menu;
        private Ui.ActivatableMenuItem _hideWindowsItem;
        private Ui.ActivatableMenuItem _quitItem;

        public static StatusBarController GetInstance()
        {
            return _instance;
        }

        private static void SetInstance(StatusBarController i)
        {
            _instance = i;
        }

        public bool IsEnabled()
        {
            return _enabled;
        }

        /// <summary>
        /// Changes are applied only on transitions, so repeated calls with the same value never add
        /// a second icon. If CreateStatusItem finds no image, the flag stays true with no status
        /// item, and a later SetEnabled(true) retries.
        /// </summary>
        public void SetEnabled(bool i)
        {
            _enabled = i;

            if (IsEnabled() && GetStatusItem() == null)
                CreateStatusItem();
            else if (!IsEnabled() && GetStatusItem() != null)
            {
                NSStatusBar.SystemStatusBar.RemoveStatusItem(GetStatusItem());

                SetStatusItem(null);
            }
        }

        public NSStatusItem GetStatusItem()
        {
            return _statusItem;
        }

        private void SetStatusItem(NSStatusItem i)
        {
            _statusItem = i;
        }

        public Ui.ActionMenuItem GetMenu()
        {
            return _menu;
        }

        private void SetMenu(Ui.ActionMenuItem i)
        {
            _menu = i;
        }

        public Ui.ActivatableMenuItem GetHideWindowsItem()
        {
            return _hideWindowsItem;
        }

        private void SetHideWindowsItem(Ui.ActivatableMenuItem i)
        {
            _hideWindowsItem = i;
        }

        public Ui.ActivatableMenuItem GetQuitItem()
        {
            return _quitItem;
        }

        private void SetQuitItem(Ui.ActivatableMenuItem i)
        {
            _quitItem = i;
        }

        /// <summary>
        /// The menu is built before SetEnabled, so a status item created here receives a complete
        /// menu. Its root title is the bundle version.
        /// </summary>
        public StatusBarController()
        {
            SetMenu(new Ui.ActionMenuItem(AppShell.AppDelegate.BundleVersion(), null));
            
            SetHideWindowsItem(new Ui.ActivatableMenuItem(LocalizationResources.Strings.StatusBarMenuHideWindows));
            SetQuitItem(new Ui.ActivatableMenuItem(LocalizationResources.Strings.MenuAppQuit));

            GetMenu().AddItem(GetHideWindowsItem());
            GetMenu().AddItem(NSMenuItem.SeparatorItem);
            GetMenu().AddItem(GetQuitItem());

            SetEnabled(AppShell.AppDelegate.GeneralSettings().IconInToolTray);

            GetMenu().AddWillOpen(UpdateHideWindowsTitle);
            GetHideWindowsItem().Activated += OnHideWindowsActivated;
            GetQuitItem().Activated += OnQuitActivated;
        }

        /// <summary>
        /// Disabling the old instance first removes its icon from the system status bar. Without
        /// this, re-initializing would leave two icons.
        /// </summary>
        public static void Initialize()
        {
            if (GetInstance() != null)
                GetInstance().SetEnabled(false);

            SetInstance(new StatusBarController());
        }

        /// <summary>
        /// When no instance exists, Initialize is enough, because the new instance's constructor
        /// already applies the IconInToolTray setting.
        /// </summary>
        public static void RefreshIcon()
        {
            if (GetInstance() == null)
            {
                Initialize();

                return;
            }

            GetInstance().SetEnabled(AppShell.AppDelegate.GeneralSettings().IconInToolTray);
        }

        void CreateStatusItem()
        {
            var image = NSImage.ImageNamed("statusbar-icon.png");

            if (image == null)
                return;

            // The image is scaled to 18 by 18 to fit the square status item.
            image.Size = new CoreGraphics.CGSize(18, 18);

            SetStatusItem(NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square));

            GetStatusItem().Image = image;

            GetStatusItem().Menu = GetMenu() as AppKit.NSMenu;
            GetStatusItem().HighlightMode = true;
        }

        private void OnQuitActivated(object i, EventArgs j)
        {
            AppShell.AppDelegate.QuitApplication();
        }

        private void UpdateHideWindowsTitle()
        {
            GetInstance().GetHideWindowsItem().Title = AppShell.AppDelegate.IsBackgroundOnly() ? LocalizationResources.Strings.StatusBarMenuShow : LocalizationResources.Strings.StatusBarMenuHideWindows;
        }

        /// <summary>
        /// This handler toggles between states. When not background-only, it orders out every open
        /// window and enters background-only mode; otherwise it shows all windows again.
        /// </summary>
        private void OnHideWindowsActivated(object i, EventArgs j)
        {
            if (!AppShell.AppDelegate.IsBackgroundOnly())
            {
                foreach (var o in AppShell.AppDelegate.OpenWindows())
                    o.Window.OrderOut(AppShell.AppDelegate.Instance());

                AppShell.AppDelegate.SetBackgroundOnly(true);
            }
            else
            {
                AppShell.AppDelegate.ShowAllWindows();
            }
        }
    }
}
