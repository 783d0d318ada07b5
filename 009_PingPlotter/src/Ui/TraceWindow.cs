/*
 * A resizable, closable, miniaturizable window on the main screen. It exposes typed wrappers for
 * its content view, its delegate and its trace controller. While BetterModalController enforces
 * modality, the window refuses key and main status and asks that controller to reorder its
 * windows. When the window does become key, any open dialogs from that controller are closed.
 */
using AppKit;
using System;
using System.Reflection;
using Foundation;
using PingPlotter.Mac;

namespace Ui
{
	public class TraceWindow : NSWindow
	{
		/// <summary>
		/// Set only through the ContentViewController setter, so Controller() returns the last
		/// assigned controller without casting the base property.
		/// </summary>
		private TraceWindowController _ContentViewController = null;
		[Obfuscation(Exclude = true)]
		new public TraceWindowController ContentViewController { get { return (TraceWindowController)base.ContentViewController; } set { base.ContentViewController = _ContentViewController = value; } }

		public TraceWindowController Controller()
		{
			return _ContentViewController;
		}

		[Obfuscation(Exclude = true)]
		new public BaseTraceWindowContentView ContentView { get { return (BaseTraceWindowContentView)base.ContentView; } set { base.ContentView = value; } }
		[Obfuscation(Exclude = true)]
		new public TraceWindowDelegate Delegate { get { return (TraceWindowDelegate)base.Delegate; } set { base.Delegate = value; } }

		/// <summary>
		/// The window starts with an empty frame, so its size and position must be set after
		/// construction.
		/// </summary>
		public TraceWindow() : base(CoreGraphics.CGRect.Empty, NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable, NSBackingStore.Buffered, false, NSScreen.MainScreen)
		{
			AutorecalculatesKeyViewLoop = true;
		}

		public override void BecomeKeyWindow()
		{
			base.BecomeKeyWindow();
			BetterModalController.CloseAll();
		}

		public override bool CanBecomeKeyWindow { 
			get {
				// This getter is also how modal ordering is restored: each key-status query made
				// while modality is enforced re-sorts the windows before it refuses.
				if(BetterModalController.IsModalityEnforced)
				{
					BetterModalController.EnforceOrdering();
					return false;
				}
			 	return true; 
			} 
		}
		public override bool CanBecomeMainWindow { 
			get {
				if(BetterModalController.IsModalityEnforced)
				{
					BetterModalController.EnforceOrdering();
					return false;
				}
			 	return true; 
		 } }
	}
}
