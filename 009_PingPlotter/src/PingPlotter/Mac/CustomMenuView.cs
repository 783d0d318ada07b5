using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

namespace PingPlotter.Mac
{
    /// <summary>
    /// A base class that deals with commonalities between the different menu views.
    /// Exists so we don't have to write all the styling code 6 times in different ways.
    ///
    /// Drawing a custom NSView in the menu takes over _all_ mouse events, forcing us to emulate some default behavior.
    /// In this case that's a mouseUp event that dismisses the menu.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public abstract class CustomMenuView : NSView
    {
        /// <summary>
        /// Row height shared by the frame and by subclasses' button frames.
        /// </summary>
        protected const float Height = 20;
        protected const float LeftPadding = 23;

        protected NSMenu _menu;
        protected NSMenuItem _menuItem;

        private NSColor textColor = NSColor.Text;
        protected NSColor TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        private NSColor textColorHighlighted = NSColor.SelectedMenuItemText;
        protected NSColor TextColorHighlighted
        {
            get { return textColorHighlighted; }
            set { textColorHighlighted = value; }
        }

        private NSColor background = NSColor.Clear;
        protected NSColor Background
        {
            get { return background; }
            set { background = value; }
        }

        private NSColor backgroundHighlighted = NSColor.SelectedMenuItem;
        protected NSColor BackgroundHighlighted
        {
            get { return backgroundHighlighted; }
            set { backgroundHighlighted = value; }
        }

        private NSFont font;
        protected NSFont Font {
            get { return font; }
            set { font = value; }
        }

        public CustomMenuView(NSMenu menu, NSMenuItem menuItem)
        {
            _menu = menu;
            _menuItem = menuItem;
            // A size of 0 asks AppKit for the default menu bar font size.
            Font = NSFont.MenuBarFontOfSize(0);

            // Width stays 0 until SetWidth is called.
            SetFrameSize(new CGSize(0, Height));
        }

        /// <summary>
        /// Finds this view's own index in the menu to perform its action. If the view is not in the
        /// menu, nothing happens and the menu stays open.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            NSMenuItem[] items = _menu.Items;
            for (int i = 0; i < items.Length; i++) {
                if (items[i].View != null && items[i].View.Equals(this))
                {
                    _menu.PerformActionForItem((nint)i);
                    // Closes the menu after the action, as a standard item would on mouse-up.
                    _menu.CancelTrackingWithoutAnimation();
                    return;
                }
            }
        }

        public virtual void SetWidth(float width)
        {
            SetFrameSize(new CGSize(width, Height));
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            var context = NSGraphicsContext.CurrentContext.GraphicsPort;

            if (_menuItem.Highlighted) {
                context.SetFillColor(NSColor.SelectedMenuItem.CGColor);
                context.FillRect(dirtyRect);
            } else {
                // Clears the rect when not highlighted, so an earlier highlight does not linger.
                context.SetFillColor(NSColor.Clear.CGColor);
                context.FillRect(dirtyRect);
            }
        }

        /// <summary>
        /// The narrowest width at which the subclass's content fits.
        /// </summary>
        public abstract float MinWidth { get; }
    }
}
