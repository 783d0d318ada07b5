/*
 * Shows a LiteHtml-rendered page inside an AppKit scroll view and lays native AppKit controls over
 * it for the page's form elements. The constructor builds the document view, hooks the LiteHtml
 * container's callbacks, watches the scroll view's bounds and frame so the visible viewport
 * follows scrolling and resizing, and creates the page engine that reports each generated control
 * element. OnControlGenerated picks a native control by element type, and AttachControl records it
 * in three lookup maps and binds element and control events in both directions. Stylesheets,
 * images and linked content are read through the content store, and Dispose removes the two
 * notification observers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using AngleSharp.Css.Dom;
using AngleSharp.Html.Parser;
using AngleSharp.Html.Dom;
using LiteHtmlSharp;
using LiteHtmlSharp.Mac;
using LiteHtmlSharp.CoreGraphics;
using AppUi;
using ContentPanel = Annotations.DomPageHost;
using AppShell;
using Menus;
using Controls;
using B;
using App.Platform;
using AlertLog.Views;
using Object = System.Object;

namespace Ui
{
    /// <summary>
    /// Owns the document view, the page engine and the overlaid native controls; callers must call
    /// Dispose to remove the notification observers that the constructor registers.
    /// </summary>
    public class HtmlScrollView : HostBase, IDisposable
    {
        /// <summary>
        /// Scroll view whose content view supplies the scroll offset and visible size that every
        /// viewport update uses.
        /// </summary>
        private NSScrollView scrollHost;
        /// <summary>
        /// Token returned by AddObserver, kept so Dispose can remove the bounds observer.
        /// </summary>
        private NSObject boundsObserver;
        private NSObject frameObserver;
        private LiteHtmlNSView htmlView;
        /// <summary>
        /// Native controls keyed by the element's LiteHtml tag ident; an element with an ident
        /// already present replaces the earlier entry, and the entry is removed when the element
        /// leaves the DOM.
        /// </summary>
        private Dictionary<int, IControlHost> controlsByTag = new Dictionary<int, IControlHost>();
        private IContentStore contentStore;
        private ContentPanel engine;
        private bool disposed;
        /// <summary>
        /// Every radio button created for the page is registered here.
        /// </summary>
        private RadioGroupRegistry radioGroups;
        /// <summary>
        /// Paired with elementsByControl so a control can be found from its element and back; the
        /// RemovedFromDom handler looks controls up through this map.
        /// </summary>
        private Dictionary<Seldevel.ScriptedDOMPage.ControlHtmlElement, IControlHost> controlsByElement = new Dictionary<Seldevel.ScriptedDOMPage.ControlHtmlElement, IControlHost>();
        private Dictionary<IControlHost, Seldevel.ScriptedDOMPage.ControlHtmlElement> elementsByControl = new Dictionary<IControlHost, Seldevel.ScriptedDOMPage.ControlHtmlElement>();

        public EngineCallback GetRenderer()
        {
            return engine.GetRenderer();
        }

        public void SetEngineCallback(EngineCallback callback)
        {
            engine.SetEngineCallback(callback);
        }

        public ContentPanel GetHtmlEngine()
        {
            return engine;
        }

        public bool IsHostReady()
        {
            return AppearanceMonitor.IsDarkMode();
        }

        /// <summary>
        /// Order matters: the document view must exist before the engine, because the engine wraps
        /// the view's LiteHtml container, and the container callbacks are hooked before the view
        /// becomes the scroll view's document.
        /// </summary>
        public HtmlScrollView(NSScrollView scrollView, IContentStore resourceResolver, string homePage)
        {
            contentStore = resourceResolver;
            scrollHost = scrollView;
            htmlView = new LiteHtmlNSView(
                new CoreGraphics.CGRect(
                    new CoreGraphics.CGPoint(
                        0, 0
                        ),
                    scrollView.ContentSize
                    ),
                homePage
                );
            // CSS imports and images are resolved through the content store rather than fetched by
            // LiteHtml itself.
            htmlView.LiteHtmlContainer.ImportCssRequest = OnImportCss;
            htmlView.LiteHtmlContainer.LoadImageCallback = OnLoadImage;
            htmlView.LiteHtmlContainer.DocumentSizeKnown += OnDocumentSizeKnown;
            htmlView.LiteHtmlContainer.AnchorClicked += OnAnchorClicked;
            htmlView.LiteHtmlContainer.RenderHtmlRequested += OnHtmlRenderRequested;
            scrollView.DocumentView = htmlView;
            scrollView.AutohidesScrollers = true;
            scrollView.HasHorizontalScroller = true;
            scrollView.HasVerticalScroller = true;
            // Views do not post bounds notifications unless asked, so this is what lets scrolling
            // reach OnBoundsChanged and keep the viewport in step with the scroll offset.
            scrollView.ContentView.PostsBoundsChangedNotifications = true;
            boundsObserver = NSNotificationCenter.DefaultCenter.AddObserver(NSView.BoundsChangedNotification, OnBoundsChanged, scrollView.ContentView);
            // Observed on the scroll view itself, so resizing the scroll view also refreshes the
            // viewport.
            frameObserver = NSNotificationCenter.DefaultCenter.AddObserver(NSView.FrameChangedNotification, OnViewFrameChanged, scrollView);

            // The engine gets the container, an invoker that runs work on the main thread through
            // the app delegate, and an empty type array.
            engine = new ContentPanel(
                htmlView.LiteHtmlContainer,
                new App.Metrics.ActionInvoker(AppDelegate.Instance().InvokeOnMainThread),
                new Type[0]
                );
            // Linked content is read from the content store by default; SetEngineCallback lets
            // callers swap in another callback later.
            engine.SetEngineCallback(new EngineCallback(OnLoadLinkContent));
            engine.SetControlGeneratedHandler(new Action<Seldevel.ScriptedDOMPage.ControlHtmlElement>(OnControlGenerated));
            // A reset from the page calls the app delegate's URL handler with null.
            engine.SetResetHandler(new System.Action(() => AppDelegate.Instance().OnUrlReceived(null)));
            // Two test-configuration handlers are set: one taking a url string and one taking no
            // arguments.
            engine.SetTestConfigurationHandler(new Action<string>(OnMagnetoConfigRequested));
            engine.SetTestConfigurationHandler(new System.Action(OnSentinelConfigRequested));
            engine.HelpRequested += OnHelpRequested;
            engine.HelpLinkRequested += OnHelpRequested;
            engine.AutoSentinelLinkRequested += OnAutoSentinelLinkRequested;
            radioGroups = new RadioGroupRegistry();

        }

        private void OnHelpRequested()
        {
            AppDelegate.Instance().OpenHelpPage();
        }


        /// <summary>
        /// Being async void, nothing can await this method, so every failure is caught here and
        /// shown in the exception dialog instead of escaping to the caller.
        /// </summary>
        private async void OnMagnetoConfigRequested(string url)
        {
            try
            {
                var configString = await AppDelegate.PingServer().TestMagnetoConfiguration(url);
                AlertDialog.ShowMessage(configString);
            }
            catch (Exception exception)
            {
                ExceptionReporter.Current.ShowExceptionDialog(exception);
            }
        }
        private async void OnSentinelConfigRequested()
        {
            try
            {
                var configString = await AppDelegate.PingServer().TestSentinelConfiguration();
                AlertDialog.ShowMessage(configString);
            }
            catch (Exception exception)
            {
                ExceptionReporter.Current.ShowExceptionDialog(exception);
            }
        }

        /// <summary>
        /// The fetched link is shown in a prompt and copied to the clipboard only when the user
        /// confirms; a failure in either await lands in the exception dialog.
        /// </summary>
        private async void OnAutoSentinelLinkRequested()
        {
            try
            {
                var link = await AppDelegate.PingServer().GetAutoSentinelConfigLink();
                var response = await PromptView.ShowPromptAsync(StringTable.GetString711(), StringTable.GetString712(), StringTable.PromptCopyLabel(), null, link);
                if (response.GetConfirmed())
                    PasteboardHelper.CopyToClipboard(link);
            }
            catch (Exception exception)
            {
                ExceptionReporter.Current.ShowExceptionDialog(exception);
            }
        }




        /// <summary>
        /// Subviews of the document view are the native controls added by AttachControl, so this
        /// focuses the first one that accepts first responder; the 1 ms timer defers the change to
        /// a later run-loop pass instead of the current call. Nothing happens when no subview
        /// accepts focus.
        /// </summary>
        public void FocusFirstSubview()
        {
            var firstResponder = htmlView.Subviews.FirstOrDefault(i => i.AcceptsFirstResponder());
            if (firstResponder != null)
            {
                NSTimer.CreateScheduledTimer(TimeSpan.FromMilliseconds(1), _ => firstResponder.BecomeFirstResponder());
            }
        }

        public FileWatch.ScriptEngine2 GetDocument()
        {
            return engine.GetDocument();
        }

        public void SetDocument(FileWatch.ScriptEngine2 loadingCompletedDecision)
        {
            engine.SetDocument(loadingCompletedDecision);
        }

        public LiteHtmlSharp.Container GetContainer()
        {
            return engine.GetContainer();
        }

        public void Refresh()
        {
            engine.Refresh();
        }

        public void NavigateTo(string htmlSnippetText)
        {
            engine.NavigateTo(htmlSnippetText);
        }

        #region lite_html container related

        /// <summary>
        /// LiteHtml asks for a render, and the document view reloads the given HTML.
        /// </summary>
        private void OnHtmlRenderRequested(string obj)
        {
            htmlView.LoadHtml(obj);
        }

        /// <summary>
        /// Once the document height is known the view is resized to the content view's width and
        /// that height so the scroll view can scroll through all of it; for example an 800-wide
        /// content view and a 2400-high document give an 800 by 2400 frame. The viewport is then
        /// reset and the engine updates layout so the overlaid controls are placed again.
        /// </summary>
        private void OnDocumentSizeKnown(LiteHtmlSize obj)
        {
            htmlView.SetFrameSize(new CoreGraphics.CGSize(scrollHost.ContentView.Bounds.Width, obj.Height));
            htmlView.SetViewport(new CoreGraphics.CGRect(scrollHost.ContentView.Bounds.Location, scrollHost.ContentView.Frame.Size));
            engine.UpdateLayout();
        }

        /// <summary>
        /// Viewport is the visible rectangle: origin from the content view's bounds, which moves
        /// with scrolling, and size from its frame; scrolled 300 down in a 600-high view it covers
        /// 300 to 900.
        /// </summary>
        private void OnViewFrameChanged(NSNotification aNotification)
        {
            htmlView.SetViewport(new CoreGraphics.CGRect(scrollHost.ContentView.Bounds.Location, scrollHost.ContentView.Frame.Size));
        }

        /// <summary>
        /// Same viewport calculation as the frame handler, run on every scroll.
        /// </summary>
        private void OnBoundsChanged(NSNotification notification)
        {
            htmlView.SetViewport(new CoreGraphics.CGRect(scrollHost.ContentView.Bounds.Location, scrollHost.ContentView.Frame.Size));
        }

        /// <summary>
        /// Only links starting with the external prefix, compared case-insensitively, are handed to
        /// the system to open; every other anchor is ignored here.
        /// </summary>
        private void OnAnchorClicked(string obj)
        {
            if (obj.StartsWith(StringTable.ExternalLinkPrefix(), StringComparison.OrdinalIgnoreCase))
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(obj));
        }

        /// <summary>
        /// Reads the image bytes from the content store, decodes them with NSImage and converts
        /// them to a CGImage at the image's own size, which LiteHtml receives together with that
        /// size.
        /// </summary>
        private LiteHtmlSharp.CoreGraphics.ImageHolder OnLoadImage(string arg)
        {
            var data = NSData.FromStream(contentStore.OpenRead(arg));
            var img = new NSImage(data);
            CoreGraphics.CGRect rect = new CoreGraphics.CGRect(new CoreGraphics.CGPoint(0, 0), img.Size);
            var cgImage = img.AsCGImage(ref rect, null, null);

            return new ImageHolder()
            {
                Image = cgImage,
                Size = img.Size
            };
        }

        /// <summary>
        /// The radio test must stay ahead of the checkable test, because radio elements are also
        /// handled as checkable elements (the radio attribute handler casts them to that type) and
        /// would otherwise get a checkbox. Elements matching none of these types get no native
        /// control.
        /// </summary>
        private void OnControlGenerated(Seldevel.ScriptedDOMPage.ControlHtmlElement controlElement)
        {
            if (controlElement is Seldevel.ScriptedDOMPage.TextBoxControlHtmlElement)
                CreateTextBoxControl(controlElement as Seldevel.ScriptedDOMPage.TextBoxControlHtmlElement);
            else if (controlElement is Seldevel.ScriptedDOMPage.RadioControlHtmlElement)
                CreateRadioButtonControl(controlElement as Seldevel.ScriptedDOMPage.RadioControlHtmlElement);
            else if (controlElement is Seldevel.ScriptedDOMPage.CheckableControlHtmlElement)
                CreateCheckboxControl(controlElement as Seldevel.ScriptedDOMPage.CheckableControlHtmlElement);
            else if (controlElement is Seldevel.ScriptedDOMPage.ButtonControlHtmlElement)
                CreateButtonControl(controlElement as Seldevel.ScriptedDOMPage.ButtonControlHtmlElement);
            else if (controlElement is Seldevel.ScriptedDOMPage.SelectControlHtmlElement)
                CreateSelectControl(controlElement as Seldevel.ScriptedDOMPage.SelectControlHtmlElement);
            else if (controlElement is Seldevel.ScriptedDOMPage.RangeControlHtmlElement)
                CreateRangeControl(controlElement as Seldevel.ScriptedDOMPage.RangeControlHtmlElement);
        }

        /// <summary>
        /// Registers the control in all three maps, adds it to the document view, and wires element
        /// changes to the control (position, size, focus, disabled state, removal, tooltip) and
        /// control events back to the element (focus and blur).
        /// </summary>
        private void AttachControl(IControlHost baseControl, Seldevel.ScriptedDOMPage.ControlHtmlElement controlElement)
        {
            controlsByTag[controlElement.LiteHtmlTagIdent] = baseControl;
            elementsByControl[baseControl] = controlElement;
            controlsByElement[controlElement] = baseControl;

            htmlView.AddSubview(baseControl.GetControl());


            // Positions from LiteHtml layout are in document-view coordinates, the same space the
            // control lives in as a subview.
            controlElement.RenderedPositionChanged += (sen, pos) => ViewExtensions.SetOrigin(baseControl, pos.X, pos.Y);
            controlElement.SizeChanged += (sen, size) =>
            {
                // A width of zero or less changes only the height, keeping the control's own
                // width.
                if (size.Width > 0)
                    ViewExtensions.SetSize(baseControl, size.Width, size.Height);
                else
                    ViewExtensions.SetHeight(baseControl, size.Height);
            };

            // Shared by the two focus handlers below: when the control asks to focus the element,
            // the element raises GainedFocus, and this flag stops that from making the control
            // first responder again.
            bool focusingFromCode = false;
            controlElement.GainedFocus += sen =>
            {
                if (!focusingFromCode)
                    baseControl.GetControl().Window.MakeFirstResponder(baseControl.GetControl());
            };
            controlElement.IsDisabledStateChanged += sen => baseControl.GetControl().Enabled = !sen.IsDisabled;

            // Removal detaches the native view and drops the tag entry; an element not found in
            // controlsByElement raises an exception with a string-table message.
            controlElement.RemovedFromDom += sen =>
            {
                IControlHost control;
                if (controlsByElement.TryGetValue(sen, out control))
                {
                    control.GetControl().RemoveFromSuperview();
                    controlsByTag.Remove(controlElement.LiteHtmlTagIdent);
                }
                else
                {
                    throw new Exception(StringTable.GetString713());
                }
            };

            // The closed handler focuses the element with the flag set, and the finally block
            // clears the flag even if Focus throws; the activated handler blurs the element.
            baseControl.AddClosedHandler(new ContextHandler<IControlHost>(button => { focusingFromCode = true; try { controlElement.Focus(); } finally { focusingFromCode = false; } }));
            baseControl.AddActivatedHandler(new ContextHandler<IControlHost>(btn => controlElement.Blur()));

            // Initial size and enabled state are copied once here; later changes arrive through
            // the events wired above.
            ViewExtensions.SetSize(baseControl, controlElement.Size.Width, controlElement.Size.Height);
            ViewExtensions.SetEnabled(baseControl, !controlElement.IsDisabled);

            // An empty or missing title gives a null tooltip, so no tooltip shows rather than an
            // empty one.
            ViewExtensions.SetToolTip(baseControl, string.IsNullOrEmpty(controlElement.HtmlElement.Title) ? null : controlElement.HtmlElement.Title);
            controlElement.AttributeChanged += (sen, element, attribute) =>
            {
                // Only a change to the string-table attribute name refreshes the tooltip from the
                // element's Title.
                if (attribute == StringTable.GetString714())
                    ViewExtensions.SetToolTip(baseControl, string.IsNullOrEmpty(element.Title) ? null : element.Title);
            };
        }
        /// <summary>
        /// Password inputs get a PasswordField; every other text element gets an EditableTextField,
        /// single-line unless the element is a text area.
        /// </summary>
        private void CreateTextBoxControl(Seldevel.ScriptedDOMPage.TextBoxControlHtmlElement containerControl)
        {
            if (containerControl.InputType == StringTable.PasswordInputType())
            {

                PasswordField textBox = new PasswordField();

                AttachControl(textBox, containerControl);

                containerControl.TextChanged += (sen, str) =>
                {
                    // Assignment is skipped when the text already matches; a null from the element
                    // becomes an empty string.
                    if (textBox.StringValue != str)
                        textBox.StringValue = str ?? string.Empty;
                };
                // Typed text reaches the element only when the field is activated, not on each
                // keystroke.
                textBox.AddActivatedHandler(new ContextHandler<ITypedControlHost>(btn => { containerControl.Text = textBox.StringValue; }));
            }
            else
            {
                EditableTextField textBox = new EditableTextField(!containerControl.IsTextArea);

                AttachControl(textBox, containerControl);

                containerControl.TextChanged += (sen, str) => textBox.StringValue = str ?? string.Empty;
                containerControl.PlaceHolderChanged += (sen, str) => textBox.PlaceholderString = str ?? string.Empty;
                textBox.AddActivatedHandler(new ContextHandler<ITypedControlHost>(btn => { containerControl.Text = textBox.StringValue; }));

                // Background and text colours use the system text colours so the field follows the
                // current appearance.
                textBox.DrawsBackground = true;
                textBox.AlphaValue = 1.0f;
                textBox.BackgroundColor = NSColor.TextBackground;
                textBox.TextColor = NSColor.Text;
                textBox.StringValue = containerControl.Text ?? String.Empty;
                textBox.PlaceholderString = containerControl.Placeholder ?? String.Empty;
            }
        }

        private void CreateRadioButtonControl(Seldevel.ScriptedDOMPage.RadioControlHtmlElement controlElement)
        {
            var radioButton = new RadioButton(controlElement.GroupName);

            AttachControl(radioButton, controlElement);

            controlElement.IsCheckedStateChanged += sen =>
            {
                radioButton.SetChecked(sen.IsChecked);
            };
            // Activation copies the button's checked state to the element, and the button joins
            // the radio registry before its initial state is applied from the element.
            radioButton.AddActivatedHandler(new ContextHandler<RadioButton>(control => { controlElement.IsChecked = radioButton.IsChecked(); })); radioGroups.Register(radioButton);
            radioButton.SetChecked(controlElement.IsChecked);

            // The radio's label is the element's value attribute.
            radioButton.Title = controlElement.HtmlElement.GetAttribute(StringTable.ValueAttributeName());

            controlElement.AttributeChanged += (sen, element, attribute) =>
            {
                if (attribute == StringTable.GetString715())
                    radioButton.Title = element.GetAttribute(StringTable.ValueAttributeName());
                else if (attribute == StringTable.GetString716())
                    ((Seldevel.ScriptedDOMPage.CheckableControlHtmlElement)sen).IsChecked = ((IHtmlInputElement)element).IsChecked;
            };

            ApplyDefaultFont(controlElement, radioButton);
        }

        private void CreateCheckboxControl(Seldevel.ScriptedDOMPage.CheckableControlHtmlElement controlElement)
        {
            var checkbox = new ToggleCheckButton();

            AttachControl(checkbox, controlElement);

            controlElement.IsCheckedStateChanged += sen => checkbox.SetChecked(sen.IsChecked);
            checkbox.AddActivatedHandler(new ContextHandler<ToggleCheckButton>(btn => { controlElement.IsChecked = checkbox.IsChecked(); }));
            checkbox.SetChecked(controlElement.IsChecked);
            // A missing value attribute gives the checkbox an empty title.
            var title = controlElement.HtmlElement.GetAttribute(StringTable.ValueAttributeName()) ?? string.Empty;
            checkbox.Title = title;

            controlElement.AttributeChanged += (sen, element, attribute) =>
            {
                if (attribute == StringTable.GetString715())
                {
                    checkbox.Title = element.GetAttribute(StringTable.ValueAttributeName());
                }
            };

            ApplyDefaultFont(controlElement, checkbox);
        }

        private void CreateButtonControl(Seldevel.ScriptedDOMPage.ButtonControlHtmlElement controlElement)
        {
            var buttonControl = new FocusButton();

            AttachControl(buttonControl, controlElement);

            controlElement.ValueChanged += (sen, val) => buttonControl.Title = val;
            // Activating the native button forwards a click to the element, and the button title
            // tracks the element's value.
            buttonControl.AddActivatedHandler(new ContextHandler<FocusButton>(btn => { controlElement.Click(); }));
            buttonControl.Title = controlElement.Value;
        }
        private void CreateSelectControl(Seldevel.ScriptedDOMPage.SelectControlHtmlElement controlElement)
        {
            var selectControl = new ComboBoxWithHistory();

            AttachControl(selectControl, controlElement);

            // Rebuilds the list from the element's options, then reapplies the selected index and
            // editability; it runs on every OptionsChanged and once at creation only when options
            // exist.
            Action optionSetup = () =>
            {
                var options = controlElement.GetOptions();
                selectControl.ClearItems();
                foreach (var option in options)
                {
                    selectControl.AddItem(option.Text, option.Value, option.Selected);
                }
                selectControl.SelectOrClear(controlElement.SelectedOptionIndex);
                selectControl.Editable = controlElement.IsEditable;
            };

            controlElement.OptionsChanged += sen => optionSetup();
            controlElement.SelectedIndexChanged += sen => selectControl.SelectIndex(controlElement.SelectedOptionIndex);

            if (controlElement.OptionCount > 0)
                optionSetup();

            selectControl.SelectionChanged += delegate
            {
                // The selected index is cast to int for the element; editable combo boxes also
                // copy the current text.
                controlElement.SelectedOptionIndex = (int)selectControl.SelectedIndex;
                if (controlElement.IsEditable)
                {
                    controlElement.Text = selectControl.StringValue;
                }
            };
            selectControl.AddActivatedHandler(new ContextHandler<ComboBoxWithHistory>(ctrl => { controlElement.Text = selectControl.StringValue; }));
            controlElement.TextChanged += (sen, arg) =>
            {
                selectControl.StringValue = arg ?? String.Empty;
            };
            // Selection, editability and text are applied again after the handlers are wired, so
            // the initial state is set even when there were no options to build.
            selectControl.SelectOrClear(controlElement.SelectedOptionIndex);
            selectControl.Editable = controlElement.IsEditable;
            selectControl.StringValue = controlElement.Text ?? String.Empty;
        }
        private void CreateRangeControl(Seldevel.ScriptedDOMPage.RangeControlHtmlElement controlElement)
        {
            NotifyingSlider rangeControl = new NotifyingSlider();

            AttachControl(rangeControl, controlElement);

            // Element step changes map to the slider's AltIncrementValue.
            controlElement.ValueChanged += (sen, newVal) => rangeControl.DoubleValue = newVal;
            controlElement.MinChanged += (sen, newVal) => rangeControl.MinValue = newVal;
            controlElement.MaxChanged += (sen, newVal) => rangeControl.MaxValue = newVal;
            controlElement.StepChanged += (sen, newVal) => rangeControl.AltIncrementValue = newVal;

            // Min and max are set before the value, so the value is applied against the element's
            // range and not the slider's previous one.
            rangeControl.MinValue = controlElement.Min;
            rangeControl.MaxValue = controlElement.Max;
            rangeControl.AltIncrementValue = controlElement.Step;

            rangeControl.DoubleValue = controlElement.Value;
            rangeControl.TickMarkPosition = NSTickMarkPosition.Below;

            rangeControl.AddActivatedHandler(new ContextHandler<NotifyingSlider>(delegate
            {
                // Activation writes the slider's FloatValue back to the element.
                controlElement.Value = rangeControl.FloatValue;
            }));
        }

        /// <summary>
        /// Font and colour come from the LiteHtml container's default font name, size and colour,
        /// so radios and checkboxes match the page's default text.
        /// </summary>
        private void ApplyDefaultFont(Seldevel.ScriptedDOMPage.ControlHtmlElement controlElement, AttributedButtonBase visualControl)
        {
            var container = (LiteHtmlSharp.CoreGraphics.CGContainer)controlElement.LiteHtmlContainer;
            int defaultFontSize = container.DefaultFontSize;
            string defaultFontName = container.DefaultFontName;
            var defaultFontColor = container.DefaultFontColor;

            ICssStyleDeclaration hel = controlElement.HtmlElement.GetStyle();

            visualControl.Font = NSFont.FromFontName(defaultFontName, defaultFontSize);
            visualControl.SetTextColor(defaultFontColor);
        }

        #endregion

        /// <summary>
        /// The flag makes repeat calls do nothing; only the two notification observers are removed.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                NSNotificationCenter.DefaultCenter.RemoveObserver(frameObserver);
                NSNotificationCenter.DefaultCenter.RemoveObserver(boundsObserver);
            }
        }

        #region Resource loading.

            /// <summary>
            /// Returns the stylesheet text that the content store holds for the requested url.
            /// </summary>
            private string OnImportCss(string url, string baseurl)
            {
                return contentStore.ReadString(url);
            }

            /// <summary>
            /// Linked content is read from the content store the same way as stylesheets.
            /// </summary>
            private string OnLoadLinkContent(string link)
            {
                return contentStore.ReadString(link);
            }

        #endregion
    }
}
