/*
 * An NSOutlineView subclass that builds a fixed tree in its constructor: two top-level rows, one
 * unselectable and one editable, and a third row with two children. It attaches its own data
 * source, sharing the same ItemTree instance, and delegate, and shows a single headerless column.
 * When the delegate reports a selection change, the view looks up the selected row's item, fires
 * that item's Selected event and then its own ItemSelected. A right-click records the item under
 * the cursor before the context menu is built.
 */
using App.Platform;
using System;
using System.Collections.Generic;
using System.Reflection;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace PingPlotter.Mac
{
    [Obfuscation (ApplyToMembers = true)]
    public class SettingsOutlineView : NSOutlineView
    {
        public SettingsOutlineView ()
        {
            ItemTree = new SettingsOutlineItem ();
            ItemTree.Children = new List<SettingsOutlineItem> ();
            ItemTree.Children.Add (new SettingsOutlineItem () {
                Name = StringTable.ca (),
                Selectable = false
            });
            ItemTree.Children.Add (new SettingsOutlineItem () {
                Name = StringTable.cB (),
                Editable = true
            });
            SettingsOutlineItem headerItem = new SettingsOutlineItem () {
                Name = StringTable.cb (),
                Children = new List<SettingsOutlineItem> ()
            };
            headerItem.Children.Add (new SettingsOutlineItem () {
                Name = StringTable.cC (),
                Editable = false
            });
            headerItem.Children.Add (new SettingsOutlineItem () {
                Name = StringTable.cc (),
                Editable = true
            });
            ItemTree.Children.Add (headerItem);

            // Null removes the column header strip above the rows.
            HeaderView = null;

            DataSource = new SettingsOutlineDataSource (ItemTree);
            Delegate = new SettingsOutlineDelegate ();
            // Subscribing goes through the typed Delegate getter, so it has to come after the
            // delegate is assigned on the line above.
            Delegate.SelectionChanged += Delegate_SelectionChanged;
			
            MainColumn = new NSTableColumn (StringTable.cD ());
            MainColumn.ResizingMask = NSTableColumnResizing.Autoresizing;
            MainColumn.Editable = false;
            AddColumn (MainColumn);
        }

        /// <summary>
        /// Typed wrapper over the base property; the getter casts, so a data source of another type
        /// set on the base would throw InvalidCastException here.
        /// </summary>
        public SettingsOutlineDataSource DataSource
        {
            get
            {
                return (SettingsOutlineDataSource)base.DataSource;
            }
            set
            {
                base.DataSource = value;
            }
        }

        public SettingsOutlineDelegate Delegate
        {
            get
            {
                return (SettingsOutlineDelegate)base.Delegate;
            }
            set
            {
                base.Delegate = value;
            }
        }

        public NSTableColumn MainColumn { get; private set; }

        public SettingsOutlineItem ItemTree { get; private set; }

        public SettingsOutlineItem SelectedOutlineItem
        {
            get
            {
                // SelectedRow is -1 when nothing is selected, so this returns null rather than an
                // item.
                return ItemAtRow(SelectedRow) as SettingsOutlineItem;
            }
        }

        public event Action<SettingsOutlineItem> ItemSelected;

        private void Delegate_SelectionChanged()
        {
            SettingsOutlineItem selectedItem = SelectedOutlineItem;

            if (selectedItem != null)
            {
                // The item's own Selected event fires before the view-level ItemSelected event.
                selectedItem?.TriggerSelected();
                ItemSelected?.Invoke(selectedItem);
            }
        }

        private SettingsOutlineItem rightClickedOutlineItem;

        public SettingsOutlineItem RightClickedOutlineItem
        {
            get { return rightClickedOutlineItem; }
            private set { rightClickedOutlineItem = value; }
        }

        public override NSMenu MenuForEvent(NSEvent theEvent)
        {
            // A null view converts from window coordinates; GetRow returns -1 over empty space,
            // which leaves RightClickedOutlineItem null.
            CGPoint point = ConvertPointFromView(theEvent.LocationInWindow, null);
            nint row = GetRow(point);
            RightClickedOutlineItem = ItemAtRow(row) as SettingsOutlineItem;
            // The item is stored before the base call builds the menu, so menu handlers can read
            // RightClickedOutlineItem.
            return base.MenuForEvent(theEvent);
        }
    }
}
