using System;
using CoreGraphics;
using Foundation;
using App.Platform;
using LiteHtmlSharp.Mac;

namespace Ui
{
	/// <summary>
	/// Special class for LiteHtml container unique to Mac OSX
	/// </summary>
	public class HtmlPanelView : LiteHtmlNSView
	{
		/// <summary>
		/// Refresh interval in seconds.
		/// </summary>
		private const int refreshSeconds = 30;

		/// <summary>
		/// Refresh interval in seconds after a notification was shown.
		/// </summary>
		private const int refreshSecondsOffLicenseFile = 60;

		/// <summary>
		/// The lite html man.
		/// </summary>
		private HtmlWindowHost m_liteHtmlMan;

		/// <summary>
		/// The refresh timer.
		/// </summary>
		private NSTimer m_refreshTimer;

        /// <summary>
        /// The m_notification page url.
        /// </summary>
        String m_notificationPageUrl = StringTable.bL();

        /// <summary>
        /// The page url.
        /// </summary>
        public String PageUrl;

		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlPanelView"/> class.
		/// </summary>
		public HtmlPanelView() 
            : base(CGRect.Empty, HtmlWindowHost.DefaultStyleSheet)
		{
            // The page key is chosen once, at construction. Free mode keeps the default key, and
            // any other license switches to the alternate one.
            if (!global::AppShell.AppDelegate.CurrentLicense().IsFreeMode())
            {
                m_notificationPageUrl = StringTable.bl();
            }
            PageUrl = StringTable.bI() + m_notificationPageUrl + StringTable.BV();

			m_liteHtmlMan = new HtmlWindowHost(null, this, m_notificationPageUrl, StringTable.BV());

            // This timer fires every 30 seconds.
            m_refreshTimer = NSTimer.CreateRepeatingScheduledTimer(
               TimeSpan.FromSeconds(refreshSeconds), (timer) =>
               {
                   OnTimer(timer);
               });
		}

        /// <summary>
        /// Raises the timer event.
        /// </summary>
        /// <param name="timer">Timer.</param>
        private void OnTimer(NSTimer timer)
        {
            Superview.NeedsLayout = true;
            // If the view has moved off the notification page, for example through NavigateTo, it
            // returns to PageUrl and restarts at 30 seconds. That replaces the 60-second interval
            // NavigateTo set. Otherwise the same page is just reloaded.
            if (!m_liteHtmlMan.CurrentUrl.Contains(m_notificationPageUrl))
            {
                m_liteHtmlMan.HandleAnchorClicked(PageUrl);

                // The old timer is invalidated before it is replaced, so only one timer ever
                // drives OnTimer.
                m_refreshTimer?.Invalidate();
                m_refreshTimer?.Dispose();
                m_refreshTimer = NSTimer.CreateRepeatingScheduledTimer(
                   TimeSpan.FromSeconds(refreshSeconds), (localTimer) =>
                   {
                       OnTimer(localTimer);
                   });
            }
            else
            {
                m_liteHtmlMan.Reload();
            }
        }

        /// <summary>
        /// Update notification text
        /// </summary>
        public void NavigateTo(string alertString)
		{
            string newContentURL = StringTable.bM() + alertString + StringTable.BV();

			// Asking for the page already shown leaves both the page and the timer alone, so
			// repeated calls do not restart the 60-second countdown.
			if (m_liteHtmlMan.CurrentUrl != newContentURL)
			{
                m_liteHtmlMan.HandleAnchorClicked(newContentURL);

				Superview.NeedsLayout = true;

                m_refreshTimer?.Invalidate();
                m_refreshTimer?.Dispose();
                m_refreshTimer = NSTimer.CreateRepeatingScheduledTimer(
                TimeSpan.FromSeconds(refreshSecondsOffLicenseFile), (timer) =>
                {
                    OnTimer(timer);
                });
			}
		}

		/// <summary>
		/// Releases the unmanaged resources reference by the instance
		/// and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">If set to <c>true</c> allows freeing managed resources in addition to unmanaged ones.</param>
		protected override void Dispose (bool disposing)
		{
			base.Dispose(disposing);

            // The timer holds a callback into this view, so it is stopped here to end further
            // OnTimer calls.
            if(m_refreshTimer != null)
            {
			    m_refreshTimer.Invalidate();
			    m_refreshTimer = null;    
            }
		}
	}
}
