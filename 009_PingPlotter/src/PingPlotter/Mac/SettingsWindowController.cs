/*
 * Runs the settings window. It loads a SettingsViewModel from the app's license, ping server and
 * settings store, shows an outline of settings sections and an HTML page in the content view's
 * scroll view, and loads the page for whichever outline item is selected. BuildOutlineView decides
 * which sections appear from the license mode and prompt state. The outline's right-click menu
 * edits named ping configs, and each edit rebuilds the outline. Save persists the view model,
 * closes and broadcasts the change; Cancel only closes, and HTML engine events trigger
 * cloud-connect, data-folder and feedback actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using AppKit;
using Foundation;
using CoreGraphics;
using Seldevel.ExceptionManagement;
using Seldevel.ViewModel;
using Seldevel.Licensing;
using AppShell;
using Controls;
using Menus;
using Ui;
using AlertLog.Views;
using RemotePingServer = e.eI;
using static App.Platform.StringTable;

namespace PingPlotter.Mac
{
	#region SettingsWindowController
	[ObfuscationAttribute(ApplyToMembers = true)]
	public partial class SettingsWindowController : NSWindowController
    {
        /// <summary>
        /// Created in Init; holds the settings being edited until Save.
        /// </summary>
        private SettingsViewModel _viewModel;
        /// <summary>
        /// Hosts the HTML settings page; disposed when the window closes.
        /// </summary>
        private HtmlScrollView _scriptedPage;
        /// <summary>
        /// Context menu shared by every named config row.
        /// </summary>
        private NSMenu _itemMenu;
        private SettingsOutlineItem _context;

		#region Computed Properties
        public new SettingsWindow Window
        {
            get { return (SettingsWindow)base.Window; }
            set { base.Window = value; }
        }

        public new SettingsWindowContentController ContentViewController
        {
            get { return (SettingsWindowContentController)base.ContentViewController; }
            set { base.ContentViewController = value; }
        }

        public SettingsWindowContentView ContentView => ContentViewController.View;

        public SettingsOutlineView OutlineView => ContentView.OutlineView;

        public event Action Closing;
        #endregion

        #region Constructors
        public SettingsWindowController(string header = null)
        {
            ShouldCloseDocument = true;

            this.Window = new SettingsWindow();
            this.Window.WillClose += HandleWindowClose;
            // The window is created with a zero frame, so its initial 800 by 600 size and position
            // are set here.
            this.Window.SetFrame(new CGRect(10, 10, 800, 600), true);
            this.Window.Title = SettingsHtml();

            // Init runs after the window exists because it reaches the content view through the
            // content controller that SettingsWindow creates.
            Init(header);
        }

        private void HandleWindowClose()
        {
            // Unsubscribing first matters: Window.Close below raises WillClose again, and without
            // this the page would be disposed and the window closed a second time.
            this.Window.WillClose -= HandleWindowClose;

            _scriptedPage.Dispose();

            // Drops the window from the application's Windows menu before closing; this.Close then
            // raises Closing.
            NSApplication.SharedApplication.RemoveWindowsItem(this.Window);
            this.Window.ReleasedWhenClosed = true;
            this.Window.Close();
            this.Close();
        }

        private void Init(string headerToSelect)
        {                            
            // The license is passed as a function, so the view model reads the current license
            // each time instead of a fixed one.
            _viewModel = new SettingsViewModel(() => AppDelegate.CurrentLicense(), AppDelegate.PingServer(),
                AppDelegate.SettingsStore());
            _viewModel.Load();
            _viewModel.PingTypeChanged += ViewModel_PingTypeChanged;

            _scriptedPage = new HtmlScrollView(ContentView.PageScrollView, ScreenResourceLoader.Instance, SettingsWindowController.MasterCss);
            // Resources the page's engine requests are read through the same ScreenResourceLoader
            // used for the page.
            _scriptedPage.SetEngineCallback(new B.EngineCallback(path => ScreenResourceLoader.Instance.ReadString(path)));

            _scriptedPage.GetHtmlEngine().BuyCloudConnect += ManageCloudConnect;
            _scriptedPage.GetHtmlEngine().DisableCloudConnect += DisableCloudConnect;
            _scriptedPage.GetHtmlEngine().BrowseCustomDataFolder += PromptForNewCustomDataFolder;
            _scriptedPage.GetHtmlEngine().SubmitFeedback += SubmitFeedback;

            // The menu has to exist before BuildOutlineView, which attaches _itemMenu to each
            // named config row.
            SetupItemMenu();
            BuildOutlineView();

            OutlineView.ItemSelected += OutlineView_ItemSelected;

            ContentView.ButtonSave.Activated += ButtonSave_Activated;
            ContentView.ButtonCancel.Activated += ButtonCancel_Activated;

            // Settings changed elsewhere close this window, with the close marshalled onto the
            // main thread, where AppKit window calls belong.
            AppDelegate.PingServer().SettingsChangedEvent += args =>
            {
                BeginInvokeOnMainThread(() => Close());
            };

            // Selects the row whose name matches the requested header, or the first row when none
            // matches.
            OutlineView.SelectRow(GetHeadersIndex(headerToSelect), false);
        }

        private async void SubmitFeedback()
        {
            ExceptionBundle bundle;
            // Builds a support bundle from the ping server with a screenshot and master file; if
            // any of that throws, the catch below falls back to an empty bundle with system state
            // and a screenshot.
            try
            {
                bundle = AppDelegate.PingServer().CreateSupportTicketExceptionBundle(null);
                ExceptionBundleExtensions.CaptureScreenshot(bundle);
                ExceptionBundleExtensions.CaptureMasterFile(bundle);

                // Only when the ping server is an e.eI is a second bundle with system state and
                // thread stacks attached; any failure there is ignored and the main bundle goes
                // without it.
                if (AppDelegate.PingServer() is global::e.eI)
                {
                    try
                    {
                        var emptyException = new ExceptionBundle(new EmptySupportException());
                        ExceptionBundleExtensions.EnsureSystemState(emptyException);
                        ExceptionBundleExtensions.CaptureThreadStacks(emptyException);

                        bundle.ClientBoundaryExceptionBundle = emptyException;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                bundle = new ExceptionBundle(new EmptySupportException());
                ExceptionBundleExtensions.EnsureSystemState(bundle);
                ExceptionBundleExtensions.CaptureScreenshot(bundle);
            }

            try
            {
                // Adding the persisted settings is optional; on failure the bundle is sent without
                // them.
                bundle.SerializedSettings = AppDelegate.SettingsStore().GetPersistedSettingsDump();
            }
            catch
            {
                // no serialized settings this time
            }

            try
            {
                // Only cancellation is caught here; other send errors leave this method.
                await SupportTicketSender.SendBundleAsync(bundle, GetString709());
            }
            catch (OperationCanceledException)
            {
                // just don't do anything
            }
        }

        private void DisableCloudConnect()
        {
            // The window closes only if the user confirms clearing the cloud configuration.
            if (AppDelegate.Instance().ConfirmClearCloudConfig(EmptyText())) Close();
        }

        private void PromptForNewCustomDataFolder()
        {
            if (AlertDialog.ConfirmOkCancel(LocalizationResources.Strings.DataDirectoryChangedTitle, LocalizationResources.Strings.DataDirectoryChangedMessage))
            {
                // Pending edits are saved before the app relaunches, otherwise they would be lost
                // with the restart.
                _viewModel.Save();
                A.ScanCommandRunner.RelaunchWithDelay(NSBundle.MainBundle.BundlePath, ExceptionReporter.Current.ShowExceptionDialog);
            }
        }

        private nint GetHeadersIndex(string header)
        {
            // Linear scan over visible rows with ordinal comparison; it reaches nested rows
            // because BuildOutlineView expands every item. A null or unknown header returns 0, the
            // first row.
            for (nint i = 0; i < OutlineView.RowCount; i++)
            {
                var item = (SettingsOutlineItem)OutlineView.ItemAtRow(i);
                if (string.Equals(item.Name, header))
                {
                    return i;
                }
            }

            return 0;
        }

        private void ButtonSave_Activated(object sender, EventArgs e)
        {
            // Saves before closing, and broadcasts only after saving so listeners read the saved
            // values.
            _viewModel.Save();
            Close();
            AppDelegate.GeneralSettings().BroadcastChange();
        }

        protected override void Dispose(bool disposing)
        {
            _scriptedPage?.Dispose();
            base.Dispose(disposing);
        }

        public override void Close()
        {
            // Raises Closing after the base close; Save, Cancel and the window's own close path
            // all end here.
            base.Close();
            Closing?.Invoke();
        }

        private void ButtonCancel_Activated(object sender, EventArgs e)
        {
            Close();
        }

        //
        // Right click (context) menu
        //
        private void SetupItemMenu()
        {
            _itemMenu = new NSMenu();
            // Auto-enabling is off so the Enabled flags set by the menu delegate below stick;
            // otherwise AppKit would recompute them.
            _itemMenu.AutoEnablesItems = false;

            // Handles removing configs
            var miRemove = new NSMenuItem(ConfigRemove());
            _itemMenu.AddItem(miRemove);
            miRemove.Activated += (s, e) =>
            {
                var contextItem = OutlineView.RightClickedOutlineItem;
                if (contextItem != null)
                {
                    // A config is identified by the value stored under the GetString710() key of
                    // its client root.
                    _viewModel.RemoveConfigID(contextItem.NamedConfigClientRoot[GetString710()].ValueStr);

                    BuildOutlineView();

                    // The previously selected row may be gone after a removal, so selection falls
                    // back to the first row and the page is reloaded for whatever is selected.
                    if (OutlineView.SelectedOutlineItem == null)
                        OutlineView.SelectRow(0, false);

                    LoadSettingsPage(OutlineView.SelectedOutlineItem);
                }
            };

            // Handle adding new configs
            var miAdd = new NSMenuItem(MenuAddConfigName());
            _itemMenu.AddItem(miAdd);
            miAdd.Activated += (s, e) =>
            {
                // Adding does not depend on the clicked row; the view model creates a config and
                // the outline is rebuilt to show it.
                _viewModel.CreateNewConfig();
                BuildOutlineView();
            };

            var miClone = new NSMenuItem(ConfigClone());
            _itemMenu.AddItem(miClone);
            miClone.Activated += (s, e) =>
            {
                var contextItem = OutlineView.RightClickedOutlineItem;
                if (contextItem != null)
                {
                    _viewModel.CloneConfigID(contextItem.NamedConfigClientRoot[GetString710()].ValueStr);
                    BuildOutlineView();
                }
            };

            var miMoveUp = new NSMenuItem(MoveConfigNameUp());
            _itemMenu.AddItem(miMoveUp);
            miMoveUp.Activated += (s, e) =>
            {
                var contextItem = OutlineView.RightClickedOutlineItem;
                if (contextItem != null)
                {
                    _viewModel.MoveConfigUp(contextItem.NamedConfigClientRoot[GetString710()].ValueStr);
                    BuildOutlineView();
                }
            };

            var miMoveDown = new NSMenuItem(ConfigMoveDownName());
            _itemMenu.AddItem(miMoveDown);
            miMoveDown.Activated += (s, e) =>
            {
                var contextItem = OutlineView.RightClickedOutlineItem;
                if (contextItem != null)
                {
                    _viewModel.MoveConfigDown(contextItem.NamedConfigClientRoot[GetString710()].ValueStr);
                    BuildOutlineView();
                }
            };

            // Refreshes Remove, Move Up and Move Down just before the menu opens; Add and Clone
            // stay enabled. With no right-clicked item the previous states are kept.
            _itemMenu.Delegate = new MenuWillOpenDelegate(() =>
            {
                var contextItem = OutlineView.RightClickedOutlineItem;
                if (contextItem != null)
                {
                    miRemove.Enabled = _viewModel.CanRemoveConfig(contextItem.NamedConfigClientRoot);
                    miMoveUp.Enabled = _viewModel.CanMoveConfigUp(contextItem.NamedConfigClientRoot);
                    miMoveDown.Enabled = _viewModel.CanMoveConfigDown(contextItem.NamedConfigClientRoot);
                }
            });
        }

        private void BuildOutlineView()
        {
            // Plugin settings hold the client side and ping config settings the server side of
            // each named config; index 0 of each serves as the default config.
            var pluginSettings = _viewModel.Settings.GetSetting(PluginsName(), null);
            var pingConfigsSettings = _viewModel.Settings.GetSetting(PingConfigsName(), null);

            _viewModel.CurrentConfigMeta = pingConfigsSettings.Children[0];

            LicenseStatusMode status = AppDelegate.CurrentLicense().EffectiveMode;
            bool isPromptingBuy = AppDelegate.Instance().HandleDefaultConfig();
            bool isPromptingET = AppDelegate.Instance().IsSentinelEnabled2();

            var rootItem = OutlineView.ItemTree;
            // The tree is rebuilt from scratch on every call.
            rootItem.Children.Clear();

            if (status != LicenseStatusMode.Sidekick)
            {
                rootItem.Children.Add(new SettingsOutlineItem { Name = LicensingName(), TemplateName = TemplateLicenseName() });
                rootItem.Children.Add(new SettingsOutlineItem { Name = CloudConnectName(), TemplateName = TemplateCloudConnectName() });
            }

            // Show getting pro button if not already pro or at trial prompt
            SettingsOutlineItem outline;

            // Get Pro appears only for a Free license with neither prompt active; when
            // isPromptingET is true the license key entry appears instead, whatever the mode.
            if (!isPromptingBuy && !isPromptingET && status == LicenseStatusMode.Free)
            {
                outline = new SettingsOutlineItem { Name = GetProName(), TemplateName = TemplateGetProName() };
                rootItem.Children.Add(outline);
            }
            else if (isPromptingET)
            {
                outline = new SettingsOutlineItem { Name = LicenseKeyName(), TemplateName = TemplateLicenseKeyName() };
                rootItem.Children.Add(outline);
            }

            // Example: a Pro license with a non-Free, non-Sidekick status, no prompts and two
            // named configs yields License, Cloud Connect, Ping Types, then each config with its
            // default and packet-type children: 2 + 1 + 2 × 3 = 9 rows once expanded.
            if (status == LicenseStatusMode.Sidekick)
            {
                // Only configure the default config now.
                rootItem.Children.Add(new SettingsOutlineItem {
                    Name = DefaultPingConfigName(), TemplateName = TemplatePingConfigName(),
                    NamedConfigServerRoot = pingConfigsSettings.Children[0],
                    NamedConfigClientRoot = pluginSettings.Children[0]
                });
            }
            else if (AppDelegate.CurrentLicense().IsProMode())
            {
                rootItem.Children.Add(new SettingsOutlineItem() { Name = PingTypesName(), TemplateName = TemplatePingTypesName() });

                foreach (var serverConfig in pingConfigsSettings.Children)
                {
                    // The client config is paired with its server config by matching id; First
                    // throws InvalidOperationException if no client config carries that id.
                    var clientConfig = pluginSettings.Children.First(c => c[GetString710()].ValueStr == serverConfig[GetString710()].ValueStr);

                    var namedConfigOutlineItem = new SettingsOutlineItem {
                        Name = clientConfig[PingConfigName()].Value.ToString(), Editable = true, TemplateName = TemplateNamedPingConfigName(),
                        NamedConfigServerRoot = serverConfig, NamedConfigClientRoot = clientConfig, Menu = _itemMenu,
                        Children = new List<SettingsOutlineItem>()
                    };

                    namedConfigOutlineItem.Children.Add(new SettingsOutlineItem {
                        Name = DefaultPingConfigName(), TemplateName = TemplatePingConfigName(),
					    NamedConfigServerRoot = serverConfig, NamedConfigClientRoot = clientConfig
                    });
					namedConfigOutlineItem.Children.Add(new SettingsOutlineItem {
                        Name = PacketTypeName(), TemplateName = TemplatePacketTypeName(),
					    NamedConfigServerRoot = serverConfig, NamedConfigClientRoot = clientConfig,
                        MergePacketType = true
                    });

                    // Renaming a config updates this row's label in place without rebuilding the
                    // tree.
                    clientConfig[PingConfigName()].OnChange += changedName =>
                    {
                        namedConfigOutlineItem.Name = changedName.ValueStr;
                        OutlineView.ReloadItem(namedConfigOutlineItem, false);
                    };

                    rootItem.Children.Add(namedConfigOutlineItem);
                }
            }
            else
            {
                // Only configure the default config now.
                rootItem.Children.Add(new SettingsOutlineItem {
                    Name = DefaultPingConfigName(), TemplateName = TemplatePingConfigName(),
                    NamedConfigServerRoot = pingConfigsSettings.Children[0],
                    NamedConfigClientRoot = pluginSettings.Children[0]
                });
                // Without Pro only the default config is offered, plus an edit entry that uses the
                // packet-type template with MergePacketType set.
                rootItem.Children.Add(new SettingsOutlineItem {
                    Name = EditPingConfigName(), TemplateName = TemplatePacketTypeName(),
					NamedConfigServerRoot = pingConfigsSettings.Children[0], NamedConfigClientRoot = pluginSettings.Children[0],
                    MergePacketType = true
                });
            }

            OutlineView.NoteNumberOfRowsChanged();
            OutlineView.ReloadData();
            // Expanding from the root with children true opens every level, so nested rows count
            // in RowCount and can be selected by GetHeadersIndex.
            OutlineView.ExpandItem(null, true);
        }

        private void OutlineView_ItemSelected(SettingsOutlineItem item)
        {
            LoadSettingsPage(item);
        }

        private string BrowseFolder()
        {
            var highlightedFolder = NSOpenPanel.OpenPanel;
            highlightedFolder.Prompt = ChooseName();
            highlightedFolder.CanChooseDirectories = true;
            highlightedFolder.CanChooseFiles = false;
            highlightedFolder.Title = ChooseName();
            highlightedFolder.AllowsMultipleSelection = false;
            highlightedFolder.CanCreateDirectories = true;
            highlightedFolder.ReleasedWhenClosed = true;

            // The panel starts in the user's application-data folder and allows only one directory
            // to be chosen.
            highlightedFolder.DirectoryUrl = new NSUrl(Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData));

            var result = highlightedFolder.RunModal();

            // 1 is the OK response; cancelling returns null.
            if (result == 1)
            {
                return highlightedFolder.Url.Path;
            }

            return null;
        }

        private void ViewModel_ReloadPage()
        {
            // Page reloads are marshalled to the main thread and happen only when a context item
            // is set.
            BeginInvokeOnMainThread(() =>
            {
                if (_context != null)
                {
                    LoadSettingsPage(_context);
                }
            });
        }

        /// <summary>
        /// Any ping type change reloads the current page.
        /// </summary>
        private void ViewModel_PingTypeChanged(string obj)
        {
            ViewModel_ReloadPage();
        }

        private void ManageCloudConnect()
        {
            // Handles the engine's BuyCloudConnect event by opening the help page.
            AppDelegate.Instance().OpenHelpPage();
        }

        /// <summary>
        /// Loaded once when the type initializes and passed to each settings page created by Init.
        /// </summary>
        private static readonly string MasterCss = ScreenResources.Resources.GetString(MasterCssName(), true);

        private string GetPingTypeTemplate()
        {
            return _viewModel.PingTypeTemplate;
        }
		#endregion
	}
	#endregion
}
