// Stand-in for the macOS AppKit framework: menus and menu items. Nothing is shown; performing an item raises its Activated event.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSMenu : NSObject
    {
        readonly List<NSMenuItem> items = new List<NSMenuItem>();

        public NSMenu()
        {
        }

        public NSMenu(string title)
        {
            Title = title;
        }

        public NSMenu(IntPtr handle) : base(handle)
        {
        }

        public string Title { get; set; }

        public NSMenuDelegate Delegate { get; set; }

        public bool AutoEnablesItems { get; set; } = true;

        public NSMenuItem[] Items => items.ToArray();

        public nint Count => items.Count;

        public void AddItem(NSMenuItem newItem) => items.Add(newItem);

        public void RemoveItem(NSMenuItem item) => items.Remove(item);

        public NSMenuItem ItemAt(nint index) => items[(int)index];

        public void RemoveItemAt(nint index) => items.RemoveAt((int)index);

        public void InsertItem(NSMenuItem newItem, nint index) => items.Insert((int)index, newItem);

        public void RemoveAllItems() => items.Clear();

        public void PerformActionForItem(nint index) => items[(int)index].RaiseActivated();

        public void CancelTrackingWithoutAnimation()
        {
        }

        public bool PopUpMenu(NSMenuItem positioningItem, CGPoint location, NSView view) => false;

        public static void PopUpContextMenu(NSMenu menu, NSEvent theEvent, NSView view)
        {
        }
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem()
        {
        }

        public NSMenuItem(string title)
        {
            Title = title;
        }

        public NSMenuItem(string title, string charCode)
        {
            Title = title;
        }

        public NSMenuItem(string title, EventHandler handler) : this(title)
        {
            Activated += handler;
        }

        public NSMenuItem(IntPtr handle) : base(handle)
        {
        }

        public static NSMenuItem SeparatorItem => new NSMenuItem();

        public event EventHandler Activated;

        public string Title { get; set; } = string.Empty;

        public bool Enabled { get; set; } = true;

        public bool Hidden { get; set; }

        public bool Highlighted { get; internal set; }

        public NSCellStateValue State { get; set; }

        public nint Tag { get; set; }

        public NSMenu Submenu { get; set; }

        public NSView View { get; set; }

        internal void RaiseActivated() => Activated?.Invoke(this, EventArgs.Empty);
    }

    public class NSMenuDelegate : NSObject
    {
        public virtual void MenuWillOpen(NSMenu menu)
        {
        }

        public virtual void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
        {
        }
    }
}
