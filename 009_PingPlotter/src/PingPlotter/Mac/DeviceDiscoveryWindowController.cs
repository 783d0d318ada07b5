using System;
using AppKit;
using Foundation;

namespace PingPlotter.Mac
{
	/// <summary>The local devices window's controller (one at a time, kept by the AppDelegate).</summary>
	public class DeviceDiscoveryWindowController : NSWindowController
	{
		public DeviceDiscoveryWindowController()
			: base(new DeviceDiscoveryWindow())
		{
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public new DeviceDiscoveryWindow Window
		{
			get { return (DeviceDiscoveryWindow)base.Window; }
		}
	}

	/// <summary>Tells the local devices window when it closes.</summary>
	public class DeviceDiscoveryWindowDelegate : NSWindowDelegate
	{
		public event Action WillCloseEvent;

		public override void WillClose(NSNotification notification)
		{
			WillCloseEvent?.Invoke();
		}
	}
}
