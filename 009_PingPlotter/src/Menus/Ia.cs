using System;
using AlertLog.Views;
using App.Platform;
using AppKit;
using AppShell;
using Ui;

namespace Menus
{
	using Strings = LocalizationResources.Strings;

	/// <summary>
	/// The main menu (the menu bar): the application menu (About, Preferences…), File, Window and Help, whose items call
	/// the app's actions. The all-targets summary is offered in Pro mode only, as summaries are.
	/// </summary>
	public class Ia
	{
		private static Ia instance;

		private readonly NSMenu mainMenu = new NSMenu();

		private readonly NSMenuItem allTargetsItem;

		private static PingPlotter.Mac.SettingsWindowController settingsWindow;

		public static Ia Instance()
		{
			return instance;
		}

		/// <summary>Makes the main menu and puts it in the menu bar.</summary>
		public static void Create()
		{
			instance = new Ia();
			NSApplication.SharedApplication.MainMenu = instance.mainMenu;
			instance.Refresh();
		}

		private Ia()
		{
			AddMenu(AppDelegate.BundleVersion(),
				Item(StringTable.GetString587(), () => DebugInfoTrigger.Create()),
				Item(Strings.MenuAppPreferences, ShowSettings),
				NSMenuItem.SeparatorItem,
				Item(Strings.MenuAppHide, AppDelegate.HideApplication),
				Item(Strings.MenuAppHideOthers, AppDelegate.HideOtherApplications),
				Item(Strings.MenuAppShowAll, AppDelegate.ShowAllWindows),
				NSMenuItem.SeparatorItem,
				Item(Strings.MenuAppQuit, AppDelegate.QuitApplication));
			AddMenu(Strings.MenuFile,
				Item(Strings.MenuFileNewTraceWindow, () => AppDelegate.CreateTraceWindow()),
				Item(StringTable.SessionManagerTitle(), () => AppDelegate.ShowPanelLauncher(null)),
				NSMenuItem.SeparatorItem,
				Item(StringTable.CachedString893, () => LayoutPersistence.RunWorkspaceAsync()),
				Item(StringTable.CachedString888, LayoutPersistence.ExportRunningSquadAsync));
			allTargetsItem = Item(Strings.MenuWindowAllTargetsSummary, OpenAllTargetsSummary);
			AddMenu(Strings.MenuWindow,
				allTargetsItem,
				Item(StringTable.GetString455(), () => AppDelegate.ShowAlertLog(null)),
				Item(StringTable.GetString437(), ShowLocalDevices));
			AddMenu(StringTable.J(),
				Item(Strings.MenuHelpPingPlotter, () => AppDelegate.Instance().OpenHelpPage()));
		}

		/// <summary>Brings the items up to date with the licence.</summary>
		public void Refresh()
		{
			allTargetsItem.Hidden = !AppDelegate.CurrentLicense().IsProMode();
		}

		private void AddMenu(string title, params NSMenuItem[] items)
		{
			var menu = new NSMenu(title);
			foreach (NSMenuItem item in items)
			{
				menu.AddItem(item);
			}
			mainMenu.AddItem(new NSMenuItem(title) { Submenu = menu });
		}

		private static NSMenuItem Item(string title, Action action)
		{
			var item = new ActivatableMenuItem(title);
			item.Activated += (sender, e) => action();
			return item;
		}

		private static async void OpenAllTargetsSummary()
		{
			try
			{
				await AppDelegate.OpenAllTargetsSummaryAsync();
			}
			catch (Exception e)
			{
				ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		/// <summary>The settings window, one at a time.</summary>
		private static void ShowSettings()
		{
			if (settingsWindow == null)
			{
				settingsWindow = new PingPlotter.Mac.SettingsWindowController();
				WindowPlacement.CenterWindow(settingsWindow.Window);
				settingsWindow.Closing += () => settingsWindow = null;
			}
			settingsWindow.Window.MakeKeyAndOrderFront(AppDelegate.Instance());
		}

		private static void ShowLocalDevices()
		{
			if (AppDelegate.DeviceDiscoveryWindow() == null)
			{
				var controller = new PingPlotter.Mac.DeviceDiscoveryWindowController();
				controller.Window.Delegate.WillCloseEvent += () => AppDelegate.DeviceDiscoveryWindow(null);
				AppDelegate.DeviceDiscoveryWindow(controller);
			}
			AppDelegate.DeviceDiscoveryWindow().Window.MakeKeyAndOrderFront(AppDelegate.Instance());
		}
	}
}
