/*
 * Builds the settings window's content view in code instead of loading it from a nib, and sizes it
 * with the window through width and height autoresizing.
 */
using AppKit;
using CoreGraphics;
using Foundation;


namespace PingPlotter.Mac
{
	#region ViewController
	[System.Reflection.ObfuscationAttribute(ApplyToMembers=true)]
	public class SettingsWindowContentController : NSViewController
    {
        /// <summary>
        /// The cast throws if base.View holds another view type.
        /// </summary>
        public new SettingsWindowContentView View
        {
            get { return (SettingsWindowContentView)base.View; }
            set { base.View = value; }
        }

        public override void LoadView()
        {
            View = new SettingsWindowContentView();
            View.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
        }
	}
	#endregion
}
