/*
 * Provides the settings window: a titled, closable, miniaturizable window created with a zero
 * frame. Its content comes from a SettingsWindowContentController, and it reports closing through
 * a WillClose event raised by a private delegate.
 */
using System;
using System.Reflection;

using AppKit;
using Foundation;
using CoreGraphics;

namespace PingPlotter.Mac
{
	#region SettingsWindow

	[ObfuscationAttribute(ApplyToMembers = true)]
	public class SettingsWindow : NSWindow
	{
        #region Constructors
        public SettingsWindow() : base(CGRect.Empty, NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable,
            NSBackingStore.Buffered, false, NSScreen.MainScreen)
        {
            AutorecalculatesKeyViewLoop = true;
            ContentViewController = new SettingsWindowContentController();
            BackgroundColor = NSColor.WindowBackground;

            // The delegate must be assigned before the cast on the next line subscribes to it; its
            // WillCloseEvent is forwarded to this window's WillClose.
            Delegate = new CloseDel();
            (Delegate as CloseDel).WillCloseEvent += () => WillClose?.Invoke();

            this.ReleasedWhenClosed = true;
        }
        #endregion

        public new SettingsWindowContentController ContentViewController
        {
            // These casts throw InvalidCastException if a controller or view of another type is
            // assigned through the base property.
            get { return (SettingsWindowContentController)base.ContentViewController; }
            set { base.ContentViewController = value; }
        }

        public new SettingsWindowContentView ContentView
        {
            get { return (SettingsWindowContentView)base.ContentView; }
            set { base.ContentView = value; }
        }

        public event Action WillClose;

        private new CloseDel Delegate
        {
            get => (CloseDel)base.Delegate;
            set => base.Delegate = value;
        }

        class CloseDel : NSWindowDelegate
        {
            public event Action WillCloseEvent;

            public override void WillClose(NSNotification notification) => WillCloseEvent?.Invoke();

            /// <summary>
            /// Closing is always allowed; nothing is checked before the window closes.
            /// </summary>
            public override bool WindowShouldClose(NSObject sender)
            {
                return true;
            }
        }
	}

	#endregion
}
