/*
 * Window for the device discovery screen that owns a DeviceDiscoveryView and its view model. Its
 * typed Delegate and ContentView properties cast the base values, and closing the window disposes
 * the view model through the delegate's WillCloseEvent.
 */
namespace PingPlotter.Mac
{
	using AppKit;
	using CoreGraphics;
	using Foundation;
	using App.Platform;


	[System.Reflection.Obfuscation(ApplyToMembers=true)]	// Don't obfuscate names because they are exposed to ObjCRuntime.
	public class DeviceDiscoveryWindow : NSWindow
	{
		private static CGRect DEFAULT_SIZE = new CGRect(0, 0, 900, 600);
		private static CGSize MIN_SIZE = new CGSize(500, 300);
		public new DeviceDiscoveryWindowDelegate Delegate
		{
			get => (DeviceDiscoveryWindowDelegate)base.Delegate;
			set => base.Delegate = value;
		}
		public new DeviceDiscoveryView ContentView
		{
			get => (DeviceDiscoveryView)base.ContentView;
			set => base.ContentView = value;
		}
		
		
		/// <summary>
		/// Starts at 900 by 600 points, can shrink to 500 by 300, and is created at once rather
		/// than deferred.
		/// </summary>
		public DeviceDiscoveryWindow() : base(DEFAULT_SIZE, NSWindowStyle.Titled|NSWindowStyle.Closable|NSWindowStyle.Resizable|NSWindowStyle.TexturedBackground, NSBackingStore.Buffered, false)
		{
			this.AutorecalculatesKeyViewLoop = true;
			this.TitlebarAppearsTransparent = true;
			this.Title = StringTable.GetString437();
			this.MinSize = MIN_SIZE;
			this.Delegate = new DeviceDiscoveryWindowDelegate();
			this.ContentView = new DeviceDiscoveryView();
			// The delegate must be assigned before this subscription, because the typed Delegate
			// getter reads it back from the base property.
			this.Delegate.WillCloseEvent += Delegate_WillCloseEvent;
		}
		private void Delegate_WillCloseEvent()
		{
			ContentView.ViewModel.Dispose();
		}
		
		public override void PerformClose(NSObject sender)
		{
			base.PerformClose(sender);
		}
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
