/*
 * Hosts one HTML-driven screen inside a scroll view. It fetches pages and actions from the screen
 * service and exposes state and native callbacks to the page's document. Screens stack: NavigateTo
 * on a base view creates another ScreenView, slides it up over a dimming FadeOverlayView and links
 * the two. The base holds the stacked view in m_PreviousPage, and the stacked view holds the base
 * in m_NextPage. NavigateTo, LoadPage and Teardown on a stacked view are forwarded to its base,
 * which prunes and disposes the stacked view. WorkingStateData, EditableSettings and TraitTree are
 * copied onto each view they pass through and replaced from service results. The class also serves
 * IContentStore reads through the service and runs file and folder pickers that block until the
 * user chooses.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlertLog.Views;
using App.Platform;
using AppKit;
using AppShell;
using AppUi;
using Controls;
using CoreGraphics;
using Foundation;
using MetaUI;
using Newtonsoft.Json;
using ScreenService;
using Ui;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Utils;

namespace Menus
{
    public class ScreenView : NSView, IContentStore
    {
        /// <summary>
        /// Resources used in this screen.
        /// </summary>
        private static readonly string Resources = ScreenResources.Resources.GetString(StringTable.CachedString877(), true);

        /// <summary>
        /// Overlay for the <see cref="m_WebViewController"/> and <see cref="m_Animator" />
        /// </summary>
        private ScreenView m_PreviousPage;

        /// <summary>
        /// Overlay for the <see cref="m_WebViewController"/>.
        /// </summary>
        private FadeOverlayView m_Animator;

        /// <summary>
        /// Page that this one was pushed over.
        /// </summary>
        private ScreenView m_NextPage;

        /// <summary>
        /// When we need to visually nest a view.
        /// </summary>
        private NSScrollView m_WebViewController;

        /// <summary>
        /// Our controller for HTML to native code.
        /// </summary>
        private HtmlScrollView m_HtmlController;

        /// <summary>
        /// Our connection a service for sending screen requests and responses.
        /// </summary>
        private IScreenService m_ScreenService;

        /// <summary>
        /// The hosts trusted alert targets.
        /// </summary>
        public IEnumerable<AlertTarget> AlertTargets { get; set; }

        /// <summary>
        /// Editable settings for the Page and screen.
        /// </summary>
        public MetaSettings EditableSettings { get; set; }

        /// <summary>
        /// Page level data that is used for loop back.
        /// </summary>
        public ExpandoObject WorkingStateData { get; set; } = new ExpandoObject();

        /// <summary>
        /// A dictionary view over the same ExpandoObject as WorkingStateData, so writes through it
        /// add or replace members that travel with the next request.
        /// </summary>
        public IDictionary<string, object> WorkingStateDictionary => WorkingStateData;

        /// <summary>
        /// System provided traits such as BackgroundColor, TextColor...
        /// </summary>
        public MetaUI.TraitTree TraitTree  { get; set; }

        /// <summary>
        /// The current page loaded.
        /// </summary>
        public string PageName { get; set; }

        /// <summary>
        /// The params used to get this screen.
        /// </summary>
        public ExpandoObject RequestParams{ get; set; }

        /// <summary>
        /// The page used when no page is named.
        /// </summary>
        public string InitialPageName { get; set; }

        /// <summary>
        /// Native-handle constructor. It builds none of the scroll view, HTML controller or service
        /// reference; only the parameterless constructor creates those.
        /// </summary>
        public ScreenView(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Flipped coordinates put the origin at the top-left, so y grows downward. A frame at y =
        /// Bounds.Height therefore sits just below the visible area, which NavigateTo and
        /// ResizeSubviewsWithOldSize rely on.
        /// </summary>
        public override bool IsFlipped => true;

        /// <summary>
        /// True when no page has been named yet or the current page is the initial one; for
        /// example, a null PageName gives true.
        /// </summary>
        public bool IsInitialPage()
        {
            return string.IsNullOrEmpty(PageName) || PageName == InitialPageName;
        }

        /// <summary>
        /// Creates the scroll view that holds the HTML, hooks the HTML controller to it with this
        /// view as its content store, and takes the app-wide screen service. The scroll view starts
        /// at the current Bounds and follows later size changes through its autoresizing mask.
        /// </summary>
        public ScreenView()
        {
            AutoresizesSubviews = true;

            m_WebViewController = new NSScrollView(Bounds)
            {
                AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable
            };

            AddSubview(m_WebViewController);
            m_ScreenService = AppDelegate.ScreenService();
            m_HtmlController = new HtmlScrollView(m_WebViewController, this, Resources);
        }

        public override NSView NextKeyView
        {
            get
            {
                // While a stacked page is shown, this view's own scroll view has been removed.
                // When the key loop would lead to it, focus goes to the stacked page's scroll view
                // instead.
                if (m_PreviousPage != null && base.NextKeyView == m_WebViewController)
                {
                    return m_PreviousPage.m_WebViewController;
                }

                return base.NextKeyView;
            }
            set
            {
                // A null assignment is ignored, so the existing key-view link is kept.
                if (value != null)
                {
                    base.NextKeyView = value;
                }
            }
        }

        /// <summary>
        /// Load resource from the cached working region.
        /// </summary>
        public byte[] ReadBytes(string a_ResourceUri)
        {
            return m_ScreenService.GetBinaryResource(a_ResourceUri);
        }

        /// <summary>
        /// Load resource from the cached working region.
        /// </summary>
        public string ReadString(string a_ResourceUri)
        {
            return m_ScreenService.GetStringResource(a_ResourceUri);
        }

        /// <summary>
        /// Wraps the service's bytes in a MemoryStream. A null result from the service makes the
        /// MemoryStream constructor throw ArgumentNullException.
        /// </summary>
        public Stream OpenRead(string a_ResourceUri)
        {
            return new MemoryStream(m_ScreenService.GetBinaryResource(a_ResourceUri));
        }

        /// <summary>
        /// Returns a promise whose executor calls DoAction on a pool thread and settles the promise
        /// on the main thread. On success the promise resolves with the page HTML after any
        /// returned state has been applied.
        /// </summary>
        public Promise RunActionAsync(string a_Action, ExpandoObject a_Params)
        {
            return new Promise(
                (resolved, rejected) =>
                {
                    // on the main thread: the action's failure rejects the promise, or is shown when rejecting fails too
                    void RejectWith(Exception e)
                    {
                        try
                        {
                            rejected(new Exception(StringTable.CachedString982() + a_Action + StringTable.ColonSeparator() + e.Message));
                        }
                        catch (Exception inner)
                        {
                            ExceptionReporter.Current.ShowExceptionDialog(inner);
                        }
                    }

                    // Only the service call runs off the main thread. Every state update and every
                    // resolve or reject is marshalled back with BeginInvokeOnMainThread.
                    Task.Run(() =>
                        {
                            try
                            {
                                // A blank or whitespace action falls back to the initial page
                                // name, the same rule LoadPage uses.
                                if (string.IsNullOrWhiteSpace(a_Action))
                                {
                                    a_Action = InitialPageName;
                                }

                                var request = new ScreenRequest
                                {
                                    Page = a_Action,
                                    WorkingStateData = WorkingStateData,
                                    EditableSettings = EditableSettings,
                                    RequestParams = a_Params
                                };

                                var result = m_ScreenService.DoAction(request);
                                // A null result rejects with a message that carries the action
                                // name; no state is changed.
                                if (result == null)
                                {
                                    BeginInvokeOnMainThread(() => rejected(new Exception(StringTable.CachedString982() + a_Action)));
                                    return;
                                }

                                BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        // Only the parts of the result that are present replace
                                        // the current state, unlike LoadPage, which takes
                                        // WorkingStateData and EditableSettings as returned. Each
                                        // replaced value is republished into the document under
                                        // the same key LoadPage uses.
                                        if (result.WorkingStateData != null)
                                        {
                                            WorkingStateData = result.WorkingStateData;
                                            m_HtmlController.GetDocument().Add(StringTable.CachedString851(), WorkingStateData);
                                        }

                                        if (result.EditableSettings != null)
                                        {
                                            EditableSettings = result.EditableSettings;
                                            m_HtmlController.GetDocument().Add(StringTable.EditableSettingsKey(), EditableSettings);
                                        }

                                        if (!string.IsNullOrEmpty(result.SerializedTraits))
                                        {
                                            TraitTree = JsonConvert.DeserializeObject<MetaUI.TraitTree>(result.SerializedTraits);
                                            m_HtmlController.GetDocument().Add(StringTable.TraitTreeKey(), TraitTree);
                                        }

                                        var html = result.HTML.Trim('\uFEFF', '\u200B');
                                        resolved(html);
                                    }
                                    catch (Exception ex)
                                    {
                                        RejectWith(ex);
                                    }
                                });
                            }
                            catch (Exception e)
                            {
                                // Exceptions raised on the pool thread, including those from
                                // DoAction, are turned into a rejection on the main thread.
                                BeginInvokeOnMainThread(() => RejectWith(e));
                            }
                        })
                        .ContinueWith(t =>
                        {
                            // Runs only when the task itself faults, meaning an exception escaped
                            // the try block, for example from BeginInvokeOnMainThread.
                            if (t.Exception != null)
                            {
                                ExceptionReporter.Current.ShowExceptionDialog(t.Exception);
                            }
                        },
                        TaskContinuationOptions.OnlyOnFaulted);
                });
        }

        /// <summary>
        /// Same as Teardown without reloading the base page.
        /// </summary>
        public void CloseScreen()
        {
            Teardown(false);
        }

        /// <summary>
        /// On a stacked page, asks the base page to remove this view and, when a_KeepFocus is set,
        /// reload the base page's own screen. This view is disposed afterwards in every case; on a
        /// base page only the dispose runs.
        /// </summary>
        public void Teardown(bool a_KeepFocus = false)
        {
            if (m_NextPage != null)
            {
                m_NextPage.Prune(null);
                if (a_KeepFocus)
                {
                    m_NextPage.Reload();
                }
            }

            Dispose(true);
        }

        /// <summary>
        /// The HTML controller is disposed only on the explicit dispose path. The finalizer path,
        /// where disposing is false, returns early without calling the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            m_HtmlController?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// True exactly when this view is a stacked page with a base page behind it. The value is
        /// exposed to the document.
        /// </summary>
        private bool Cleanup()
        {
            return m_NextPage != null;
        }

        /// <summary>
        /// On a base page, creates, loads and slides in a new stacked page. On a stacked page,
        /// forwards the call so the base replaces the stacked page.
        /// </summary>
        public void NavigateTo(string a_Uri, ExpandoObject a_Params)
        {
            if (m_NextPage == null)
            {
                var newPage = new ScreenView();
                // AlertTargets must be set before LoadPage, which calls ToList on it.
                newPage.AlertTargets = AlertTargets;
                newPage.EditableSettings = EditableSettings;
                newPage.WorkingStateData = WorkingStateData;
                // The new page is given the full Bounds before loading; its final frame is set
                // once its document height is known.
                newPage.Frame = Bounds;
                // LoadPage runs while newPage.m_NextPage is still null, so the new page loads
                // itself instead of forwarding to this view. The back link is set only afterwards.
                newPage.LoadPage(a_Uri, a_Params);
                newPage.m_NextPage = this;
                newPage.m_WebViewController.WantsLayer = true;
                newPage.m_WebViewController.Layer.BackgroundColor = NSColor.WindowBackground.CGColor;

                var pageHeight = newPage.m_HtmlController.GetContainer().Document.Height();
                // If the page is smaller than the window it is stuck to the bottom.
                // Otherwise at window height it is scrollable.
                if (pageHeight < Bounds.Height)
                {
                    // For example, with Bounds height 600 and a page height of 200, the frame
                    // becomes (0, 400, width, 200), filling the bottom 200 points. A page height
                    // of 900 takes the else branch, fills Bounds and scrolls.
                    newPage.Frame = new CGRect(0, Bounds.Height - pageHeight, Bounds.Width, pageHeight);
                }
                else
                {
                    newPage.Frame = Bounds;
                }

                var endSpot = newPage.Frame;
                // Starts at the final size but at y = Bounds.Height, just below the view, then
                // animates over 0.35 s up to endSpot.
                newPage.Frame = new CGRect(0, Bounds.Height, endSpot.Width, endSpot.Height);
                NSAnimationContext.RunAnimation(
                    c =>
                    {
                        c.Duration = 0.35;
                        (newPage.Animator as ScreenView).Frame = endSpot;
                    }, null);

                // Swaps this view's content for the fade overlay with the new page on top of it.
                Prune(newPage);
                return;
            }

            // On a stacked page, the current state and traits are copied onto the base page and
            // the navigation runs there. The base then disposes this page and stacks a new one.
            m_NextPage.EditableSettings = EditableSettings;
            m_NextPage.WorkingStateData = WorkingStateData;
            m_NextPage.TraitTree = TraitTree;
            m_NextPage.NavigateTo(a_Uri, a_Params);
        }

        /// <summary>
        /// Loads a page into this view, replacing its HTML, state and bindings. Every failure is
        /// caught and shown in an exception dialog, so callers such as Reload, OpenPage and
        /// NavigateTo never see an exception.
        /// </summary>
        public void LoadPage(string a_Uri, ExpandoObject a_Params)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(a_Uri))
                {
                    a_Uri = InitialPageName;
                }

                // On a stacked page, the base loads the page into its own scroll view, which
                // prunes this one. Teardown then disposes this view.
                if (m_NextPage != null)
                {
                    m_NextPage.EditableSettings = EditableSettings;
                    m_NextPage.WorkingStateData = WorkingStateData;
                    m_NextPage.LoadPage(a_Uri, a_Params);
                    Teardown(false);
                    return;
                }

                // A base page first drops any stacked page so the newly loaded content is visible.
                Prune(null);
                // The name and params are stored before the request so that Reload repeats exactly
                // this load.
                PageName = a_Uri;
                RequestParams = a_Params;

                // Alert targets are written into the working state before the request so the
                // service receives them. The second entry is the first target, or null when the
                // list is empty. A null AlertTargets makes ToList throw into the catch below.
                WorkingStateDictionary[StringTable.CachedString848()] = AlertTargets.ToList();
                WorkingStateDictionary[StringTable.CachedString849()] = AlertTargets.FirstOrDefault();

                var request = new ScreenRequest
                {
                    Page = a_Uri,
                    WorkingStateData = WorkingStateData,
                    EditableSettings = EditableSettings,
                    RequestParams = a_Params
                };

                var result = m_ScreenService.GetPage(request);
                if (result == null)
                {
                    throw new Exception(StringTable.CachedString850() + a_Uri);
                }

                // Both values are taken as returned, even when null.
                WorkingStateData = result.WorkingStateData;
                EditableSettings = result.EditableSettings;
                if (!string.IsNullOrEmpty(result.SerializedTraits))
                {
                    TraitTree = JsonConvert.DeserializeObject<MetaUI.TraitTree>(result.SerializedTraits);
                }
                else
                {
                    TraitTree = null;
                }

                // After Refresh, the state, traits, this view and the native callbacks are
                // registered again on every load under StringTable keys, so the page's scripts can
                // reach them. RevealInFinder is registered under two keys.
                m_HtmlController.Refresh();
                m_HtmlController.GetDocument().Add(StringTable.EditableSettingsKey(), EditableSettings);
                m_HtmlController.GetDocument().Add(StringTable.CachedString851(), WorkingStateData);
                m_HtmlController.GetDocument().Add(StringTable.TraitTreeKey(), TraitTree);
                m_HtmlController.GetDocument().Add(StringTable.CachedString852(), (Action<string, ExpandoObject>)OpenPage);
                m_HtmlController.GetDocument().Add(StringTable.CachedString853(), (Action<string, ExpandoObject>)NavigateTo);
                m_HtmlController.GetDocument().Add(
                    StringTable.CachedString854(),
                    (Func<string, ExpandoObject, Promise>)RunActionAsync);
                m_HtmlController.GetDocument().Add(StringTable.CachedString855(), this);
                m_HtmlController.GetDocument().Add(StringTable.TeardownKey(), (Action<bool>)Teardown);
                m_HtmlController.GetDocument().Add(StringTable.CachedString856(), (Action<string>)ShowAlert);
                m_HtmlController.GetDocument().Add(
                    StringTable.CachedString857(),
                    (Func<string, string, string, string, ExpandoObject>)SendQuickEmail);
                m_HtmlController.GetDocument().Add(StringTable.CachedString858(), (Func<bool>)Cleanup);
                m_HtmlController.GetDocument().Add(StringTable.CachedString859(), (Action)Reload);
                m_HtmlController.GetDocument().Add(StringTable.CachedString860(), (Func<string, string, string>)RunPromptBlocking);
                m_HtmlController.GetDocument().Add(StringTable.PickDirectoryKey(), (Func<string>)PickDirectory);
                m_HtmlController.GetDocument().Add(StringTable.CachedString861(), (Func<string, string>)ChooseFilesBlocking);
                m_HtmlController.GetDocument().Add(StringTable.CachedString862(), (Func<string>)ResolveFileName);
                m_HtmlController.GetDocument().Add(StringTable.CachedString863(), (Func<string, bool>)RevealInFinder);
                m_HtmlController.GetDocument().Add(StringTable.CachedString864(), (Func<string, bool>)RevealInFinder);
                // This callback reports true when the process runs as root or when the app
                // delegate says ad hoc sessions should close.
                m_HtmlController.GetDocument().Add(
                    StringTable.CachedString831(),
                    (Func<bool>)(() => PrivilegeHelper.IsRunningAsRoot() || AppDelegate.ShouldCloseAdHocSessions()));
                m_HtmlController.GetDocument().Add(StringTable.CachedString865(), (Func<bool>)StartupLaunchSettings.IsLaunchEnabled);
                m_HtmlController.GetDocument().Add(StringTable.CachedString866(), (Action<bool>)StartupLaunchSettings.SetLaunchEnabled);
                m_HtmlController.GetDocument().Add(StringTable.CachedString867(), (Func<string, bool>)EnsureDirectory);

                // Load any scripts that need to be loaded for native components provided by the application.
                if (TraitTree != null)
                {
                    // For each script in the trait tree, a string built around TraitTree.Name is
                    // added to the document and then the script executes. All scripts run before
                    // the HTML is shown.
                    foreach (var script in TraitTree.Javascripts)
                    {
                        m_HtmlController.GetDocument().Add(StringTable.CachedString868() + TraitTree.Name + StringTable.CachedString869());
                        m_HtmlController.GetDocument().Execute(script);
                    }
                }

                // The HTML is shown only after every binding and script is in place, and then
                // focus moves to its first subview.
                m_HtmlController.NavigateTo(result.HTML);
                m_HtmlController.FocusFirstSubview();
            }
            catch (Exception e)
            {
                ExceptionReporter.Current.ShowExceptionDialog(e);
            }
        }

        /// <summary>
        /// With null, removes any stacked page and restores this view's own scroll view. With a
        /// page, disposes any existing stacked page, hides this view's scroll view, and shows the
        /// fade overlay with the replacement above it. At most one stacked page is kept at a time.
        /// </summary>
        private void Prune(ScreenView replacementPage)
        {
            if (replacementPage == null)
            {
                if (m_PreviousPage != null)
                {
                    // The overlay goes first, then the stacked page is removed and disposed, and
                    // this view's scroll view is re-added and refocused.
                    m_Animator.RemoveFromSuperview();
                    m_PreviousPage.ResignFirstResponder();
                    m_PreviousPage.RemoveFromSuperview();
                    m_PreviousPage.Dispose(true);
                    m_PreviousPage = null;
                    AddSubview(m_WebViewController);
                    m_HtmlController.FocusFirstSubview();
                }
            }
            else
            {
                // rid ourselves of the previous overlay page
                if (m_PreviousPage != null)
                {
                    // The earlier stacked page is disposed before the replacement takes its place.
                    m_PreviousPage.RemoveFromSuperview();
                    m_PreviousPage.Dispose(true);
                    m_PreviousPage = null;
                    m_Animator.RemoveFromSuperview();
                }

                // Once we nav to page we don't need to view the original, we either keep the animation controller or the
                // current view around. 
                m_WebViewController.ResignFirstResponder();
                m_WebViewController.RemoveFromSuperview();

                // The fade overlay is created once and reused. Re-adding it restarts its fade-in
                // through ViewDidMoveToSuperview.
                if (m_Animator == null)
                {
                    m_Animator = new FadeOverlayView();
                }

                m_Animator.Frame = Bounds;
                // The overlay is added before the replacement page, so the page lies above it in
                // subview order.
                AddSubview(m_Animator);

                m_PreviousPage = replacementPage;
                m_PreviousPage.m_HtmlController.FocusFirstSubview();

                AddSubview(m_PreviousPage);
            }
        }

        /// <summary>
        /// Keeps the stacked page's width equal to this view's width and reapplies NavigateTo's
        /// rule against the new height: pages shorter than the view sit at the bottom, others fill
        /// Bounds.
        /// </summary>
        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);
            if (m_PreviousPage != null)
            {
                var w = Bounds.Width;
                if (m_PreviousPage.Frame.Width != w)
                {
                    // The width is updated before the document height is read below.
                    m_PreviousPage.SetFrameSize(new CGSize(w, m_PreviousPage.Frame.Height));
                }

                var pageHeight = m_PreviousPage.m_HtmlController.GetContainer().Document.Height();
                // If the page is smaller than the window it is stuck to the bottom.
                // Otherwise at window height it is scrollable.
                if (pageHeight < Bounds.Height)
                {
                    m_PreviousPage.Frame = new CGRect(0, Bounds.Height - pageHeight, w, pageHeight);
                }
                else
                {
                    m_PreviousPage.Frame = Bounds;
                }
            }
        }

        public bool RevealInFinder(string path)
        {
            // Returns the workspace's result for selecting the path in Finder.
            return NSWorkspace.SharedWorkspace.SelectFile(path, string.Empty);
        }

        /// <summary>
        /// Returns true when the directory exists or is created. Any exception from CreateDirectory
        /// gives false, including one for a null or invalid path.
        /// </summary>
        public bool EnsureDirectory(string directory)
        {
            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs a modal single-folder chooser starting in the user's home folder, with new folders
        /// allowed. It returns the chosen path, or null when the panel is not confirmed with OK.
        /// </summary>
        public string PickDirectory()
        {
            var savePanel = NSOpenPanel.OpenPanel;
            savePanel.Prompt = StringTable.SelectFolderTitle();
            savePanel.CanChooseDirectories = true;
            savePanel.CanChooseFiles = false;
            savePanel.Title = StringTable.SelectFolderTitle();
            savePanel.AllowsMultipleSelection = false;
            savePanel.CanCreateDirectories = true;
            savePanel.ReleasedWhenClosed = true;
            savePanel.DirectoryUrl = new NSUrl(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            var result = savePanel.RunModal();
            if (result == (int) NSModalResponse.OK)
            {
                return savePanel.Url.Path;
            }
            else
            {
                return null;
            }
        }

        public string ChooseFilesBlocking(string a_Extensions)
        {
            // Splits on commas without trimming, so "png,jpg" gives {"png","jpg"} while "png, jpg"
            // keeps " jpg". Split runs outside the try, so a null argument throws to the caller.
            var extensions = a_Extensions.Split(',');
            try
            {
                // Blocks until the picker returns; any exception is shown in a dialog and an empty
                // string is returned.
                return PromptForFile(extensions).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                ExceptionReporter.Current.ShowExceptionDialog(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Blocks on the save dialog. Cancellation leaves the empty path; other exceptions
        /// propagate to the caller.
        /// </summary>
        public string RunPromptBlocking(string a_File, string a_SaveLocation)
        {
            var path = string.Empty;
            try
            {
                path = SavePath(a_File, a_SaveLocation).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
                // This is expected sometimes.
            }

            return path;
        }

        /// <summary>
        /// Blocks on the working-file picker. Cancellation gives an empty string; other exceptions
        /// propagate.
        /// </summary>
        public string ResolveFileName()
        {
            var path = string.Empty;
            try
            {
                path = WorkingDirectoryAsync().GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
                // This is expected sometimes.
            }

            return path;
        }

        private async Task<string> WorkingDirectoryAsync()
        {
            var extensions = new[]
            {
                StringTable.CachedString983(), StringTable.CachedString984(), StringTable.CachedString985(), StringTable.CachedString986()
            };
            var title = StringTable.CachedString987();
            var filePanel = new FilePicker(extensions, title, false, true, ResourceByteLoader.ResourceBasePath);
            var path = await filePanel.PickFileAsync();
            // The prefix check ignores case. Only the file name is returned, so a file picked at
            // <base>/sub/a.json comes back as "a.json".
            if (path.StartsWith(ResourceByteLoader.ResourceBasePath, StringComparison.OrdinalIgnoreCase))
            {
                // restricted to the BaseDirectory on drive.
                // Down scoping access rights and allow them to just select a relative location.
                return Path.GetFileName(path);
            }
            return path;
        }

        private async Task<string> SavePath(string a_SaveFile, string a_DefaultSaveLocation)
        {
            var filePanel = new SaveFileDialog(StringTable.CachedString988(), a_DefaultSaveLocation, new[] { a_SaveFile });
            return await filePanel.PickPathAsync();
        }

        private async Task<string> PromptForFile(params string[] exts)
        {
            var filePanel = new FilePicker(exts, StringTable.CachedString989(), false, true, null);
            return await filePanel.PickFileAsync();
        }

        public void ShowAlert(string a_Message)
        {
            // The alert is modal, so this call blocks until it is dismissed; focus is then
            // returned to the page.
            var alert = new NSAlert { MessageText = StringTable.CachedString870(), InformativeText = a_Message };
            alert.RunModal();
            m_HtmlController.FocusFirstSubview();
        }

        /// <summary>
        /// Repeats the last load with the stored page name and params. On a stacked page LoadPage
        /// forwards the load to the base page.
        /// </summary>
        public void Reload()
        {
            LoadPage(PageName, RequestParams);
        }

        private ExpandoObject SendQuickEmail(string toAddress, string subject, string messageBody, string actionName)
        {
            // The saved action setting, keyed from actionName, is copied into a SendEmail.
            var email = new SendEmail();
            MetaSetting action = EditableSettings[StringTable.CachedString871() + actionName + StringTable.AlertSuffix()];
            action.Save(email);

            IDictionary<string, object> request = new ExpandoObject();
            request[StringTable.CachedString872()] = StringTable.CachedString873();
            request[StringTable.CachedString874()] = actionName;
            // The service result's WorkingStateData is read as a dictionary. The nested values
            // become a string map in which non-string values turn into null, and a missing nested
            // object gives an empty map.
            var result = (IDictionary<string, object>)m_ScreenService.DoAction(new ScreenRequest { Page = StringTable.CachedString875(), WorkingStateData = WorkingStateData, EditableSettings = EditableSettings, RequestParams = (ExpandoObject)request }).WorkingStateData;
            var values = result[StringTable.CachedString876()] as ExpandoObject ?? new ExpandoObject();
            var settings = values.ToDictionary(p => p.Key, p => p.Value as string);

            // Builds an action request that carries the body, the first alert target's host and
            // session IDs, and a validation flag. First throws when AlertTargets is empty.
            Func<string, bool, string> buildRequest = (a_Body, a_Validate) =>
            {
                IDictionary<string, object> emailRequest = new ExpandoObject();
                emailRequest[StringTable.CachedString872()] = StringTable.CachedString990();
                emailRequest[StringTable.CachedString874()] = actionName;
                emailRequest[StringTable.CachedString991()] = a_Body;
                var target = AlertTargets.First();
                emailRequest[StringTable.CachedString992()] = target.HostID;
                emailRequest[StringTable.CachedString993()] = target.SessionID;
                emailRequest[StringTable.CachedString994()] = a_Validate;
                var response = (IDictionary<string, object>)m_ScreenService.DoAction(new ScreenRequest { Page = StringTable.CachedString875(), WorkingStateData = WorkingStateData, EditableSettings = EditableSettings, RequestParams = (ExpandoObject)emailRequest }).WorkingStateData;
                return response[StringTable.CachedString876()] as string;
            };

            return null;
        }

        /// <summary>
        /// Loads the page into this view in place, whereas NavigateTo stacks a new view over it.
        /// </summary>
        private void OpenPage(string a_Uri, ExpandoObject a_Params)
        {
            LoadPage(a_Uri, a_Params);
        }
    }
}
