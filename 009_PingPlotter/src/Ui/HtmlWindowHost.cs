using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using LiteHtmlSharp;
using LiteHtmlSharp.Mac;
using PingPlotter.Mac;
using LiteHtmlSharp.CoreGraphics;
using App.Platform;
using AlertLog.Views;
using B;
using Seldevel.Licensing;

namespace Ui
{
	/// <summary>
	/// Handles setting up and populating LiteHtmlNSView.
	/// </summary>
	public partial class HtmlWindowHost
	{
		/// <summary>
		/// The default style sheet.
		/// </summary>
		public static readonly String DefaultStyleSheet = ScreenResources.Resources.GetString(StringTable.bK(), true);

		/// <summary>
		/// The reference to the parent window.
		/// </summary>
		private NSWindow m_window;
		
		/// <summary>
		/// The container.
		/// </summary>
		private LiteHtmlNSView m_container;

		/// <summary>
		/// The initial url.
		/// </summary>
		private string m_initialUrl;

		/// <summary>
		/// Gets the current url.
		/// </summary>
		/// <value>The url.</value>
		public string CurrentUrl
		{
			get { return m_currentUrl; }
		}

		/// <summary>
		/// Initial localization key.
		/// </summary>
		private string m_initialLocalizationKey;

		/// <summary>
		/// Provides page content, style sheets and images.
		/// </summary>
		private ResourceProvider m_screenUtils;

		/// <summary>
		/// Occurs when an app link names a host that is not handled here
		/// </summary>
		public event Action<string> HostRequested;

		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlWindowHost"/> class.
		/// </summary>
		/// <param name="window">Window.</param>
		/// <param name="container">Container.</param>
		/// <param name="initialLocalizationKey">Initial Localization Key.</param>
		/// <param name="initialUrl">Initial Url.</param>
		/// <param name="customValues">Custom values.</param>
		public HtmlWindowHost(NSWindow window, LiteHtmlNSView container, string initialLocalizationKey, string initialUrl = "/index.html", Dictionary<string, object> customValues = null)
		{
			m_window = window;
			m_container = container;
			m_initialLocalizationKey = initialLocalizationKey;
			m_initialUrl = initialUrl;
			m_screenUtils = new ResourceProvider();

			m_htmlClassHandler = new LinkResolver();
			m_htmlClassHandler.En = global::b.AccountLinks.d(global::AppShell.AppDelegate.CurrentLicense());
			m_htmlClassHandler.EP = initialLocalizationKey;
			m_htmlClassHandler.EO = initialLocalizationKey;
			m_htmlClassHandler.Eo = StringTable.BZ();

			// TemplateValues must be filled before ShowPage, because LoadUrl renders with them.
			TemplateValues = new Dictionary<string, object>();
			TemplateValues.Add(StringTable.Bz(), global::AppShell.AppDelegate.CurrentLicense());
			TemplateValues.Add(StringTable.bA(), m_htmlClassHandler);
			TemplateValues.Add(StringTable.ba(), new LicenseTypeShim());
			TemplateValues.Add(StringTable.bB(), new SubscriptionStatusShim());
			// Functions are stored instead of strings, so templates see current values each time a
			// page is rendered.
			TemplateValues.Add(StringTable.bb(), new Func<string>(GetLicenseStatusPage));
			TemplateValues.Add(StringTable.bC(), new Func<string>(GetMagnetoSentinelPage));
			TemplateValues.Add(StringTable.bc(), new Func<string>(NetworkClientTypeString));
			TemplateValues.Add(StringTable.bD(), new Func<string>(NetworkSentinelTypeString));

			if(customValues != null)
			{
				foreach(var keyData in customValues)
				{
					// Add throws ArgumentException on a duplicate key, including a custom key that
					// matches a built-in one.
					TemplateValues.Add(keyData.Key, keyData.Value);
				}
			}

			// Handlers are attached before the first page loads, so events raised while loading it
			// can reach them.
			container.LiteHtmlContainer.ImportCssRequest = ImportCss;
			container.LiteHtmlContainer.LoadImageCallback = LoadImage;
			container.LiteHtmlContainer.DocumentSizeKnown += OnDocumentSizeKnown;
			container.LiteHtmlContainer.AnchorClicked += HandleAnchorClicked;
			container.LiteHtmlContainer.CaptionDefined += (caption) => 
			{
				SetTitle(caption);
			};

			ShowPage();
		}

        /// <summary>
        /// Gets the license status page, shown only in dark mode.
        /// </summary>
        /// <returns>The page string.</returns>
        public string GetLicenseStatusPage()
        {
            if (AppearanceMonitor.IsDarkMode())
            {
                return StringTable.bd();
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the page for the enabled Magneto or Sentinel server.
        /// </summary>
        /// <returns>The page string.</returns>
        public string GetMagnetoSentinelPage()
        {
            // When both are enabled, the Magneto page takes precedence.
            var isMagnetoEnabled = global::AppShell.AppDelegate.PingServer().IsMagnetoEnabled();
            var isSentinelEnabled = global::AppShell.AppDelegate.PingServer().IsSentinelEnabled();

            if (isMagnetoEnabled)
            {
                return StringTable.bE();
            }
            if (isSentinelEnabled)
            {
                return StringTable.be();
            }

            return string.Empty;
        }

		/// <summary>
		/// Shows the page.
		/// </summary>
		private void ShowPage()
		{
			if(m_window != null)
			{
				int width, height;
				// Without a window, as in the panel view, no size is applied. OnDocumentSizeKnown
				// may resize the window again once layout is done.
				m_screenUtils.A(m_initialLocalizationKey, out width, out height);

				m_window.SetContentSize(new CGSize(width, height));
			}

			LoadUrl(StringTable.bI() + m_initialLocalizationKey + m_initialUrl);
		}

		/// <summary>
		/// Reloads the current url.
		/// </summary>
		public void Reload()
		{
			LoadUrl(m_currentUrl);
		}

		/// <summary>
		/// Loads the url.
		/// </summary>
		/// <param name="url">URL.</param>
		private void LoadUrl(string url)
		{
			// The URL is recorded before rendering, so Reload repeats it even if the render fails.
			m_currentUrl = url;
			string content = m_screenUtils.A(url, TemplateValues);

			m_container.LoadHtml(content);

			if(m_container.Superview != null)
			{
				m_container.Superview.NeedsLayout = true;
			}
		}

		/// <summary>
		/// Sets the title.
		/// </summary>
		/// <param name="newTitle">New title.</param>
		private void SetTitle(string newTitle)
		{
			if(m_window != null)
			{
				m_window.Title = newTitle;
			}
		}

		/// <summary>
		/// Handles a clicked anchor.
		/// </summary>
		/// <param name="url">URL.</param>
		public void HandleAnchorClicked(string url)
		{
            Uri parsedUri = null;

            // Relative or unparseable URLs are ignored without notice.
            if (Uri.TryCreate(url, UriKind.Absolute, out parsedUri))
            {
                if (parsedUri.Scheme == StringTable.BI())
                {
                    string host = parsedUri.Host;
                    if (host == StringTable.bi() || host == StringTable.bJ())
                    {
                        // Close requests do nothing when this host has no window.
                        if(m_window != null)
                        {
                            m_window.PerformClose(global::AppShell.AppDelegate.Instance());    
                        }
                    }
                    else if (host == StringTable.bj())
                    {
                        OpenSettings();
                    }
                    else
                    {
                        // Hosts not handled here go to HostRequested subscribers. With no
                        // subscribers, the link does nothing.
                        if (HostRequested != null)
                        {
                            HostRequested(parsedUri.Host);
                        }
                    }
                }
                else if (parsedUri.Scheme == StringTable.BG())
                {
                    // Only this scheme is rendered inside the view. Every other absolute URL is
                    // opened outside the app.
                    LoadUrl(url);
                }
                else
                {
                    var uriShim = m_htmlClassHandler.A(parsedUri);
                    // A null result from the resolver keeps the original URI.
                    if (uriShim != null)
                    {
                        parsedUri = uriShim;
                    }

                    NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(parsedUri.ToString()));
                }
            }
		}

        /// <summary>
        /// Opens the settings.
        /// </summary>
        private void OpenSettings()
        {
            // One window at a time
            NSObject obj = global::AppShell.AppDelegate.Instance();
            // Window work is marshalled to the main thread, because AppKit windows must be handled
            // there.
            obj.InvokeOnMainThread(() =>
            {
                if (m_window != null)
                {
                    m_window.PerformClose(global::AppShell.AppDelegate.Instance());
                }
                // Any earlier settings window is closed first, so at most one stays open.
                if (m_settingsWindow != null)
                {
                    m_settingsWindow.Close();
                }

                m_settingsWindow = new SettingsWindowController(StringTable.bk());

                WindowPlacement.CenterWindow(m_settingsWindow.Window);
                m_settingsWindow.Window.MakeKeyAndOrderFront(global::AppShell.AppDelegate.Instance());
                // Clearing the field on close stops the next OpenSettings from closing a window
                // that is already gone.
                m_settingsWindow.Closing += RemoveClosedSettingsWindow;
            });
        }

        private void RemoveClosedSettingsWindow()
        {
            m_settingsWindow = null;
        }

		/// <summary>
		/// Resizes the window once the document size is known.
		/// </summary>
		/// <param name="size">Size.</param>
		void OnDocumentSizeKnown(LiteHtmlSize size)
		{
			if(m_window != null)
			{
				m_window.SetContentSize(size.ToCGSize());
			}
		}

		/// <summary>
		/// Loads a css file given a uri
		/// </summary>
		/// <returns>The css content.</returns>
		/// <param name="importUrl">Import URL.</param>
		private string ImportCss(string importUrl, String data)
		{
			return m_screenUtils.c(importUrl);
		}

		/// <summary>
		/// Loads an image given a uri
		/// </summary>
		/// <param name="imageUrl">Image URL.</param>
		private ImageHolder LoadImage(string imageUrl)
		{
            NSImage image = m_screenUtils.GetImage(imageUrl);
            // This assumes GetImage returns an image. A null result throws NullReferenceException
            // here.
            CGRect imageRect = new CGRect(new CGPoint(0f, 0f), image.Size);
            CGImage cgImage = image.AsCGImage(ref imageRect, (NSGraphicsContext)null, (NSDictionary)null);
            return new ImageHolder { Image = cgImage, Size = image.Size };
		}

        /// <summary>
        /// The current page.
        /// </summary>
        private string m_currentUrl;
        
        /// <summary>
        /// The settings window controller.
        /// </summary>
        private SettingsWindowController m_settingsWindow;

        /// <summary>
        /// Gets the values available to the page templates.
        /// </summary>
        /// <value>The template values.</value>
        public Dictionary<string, object> TemplateValues { get; private set; }

        /// <summary>
        /// The link resolver.
        /// </summary>
        private LinkResolver m_htmlClassHandler;
	}
}
