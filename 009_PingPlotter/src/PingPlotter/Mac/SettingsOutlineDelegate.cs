/*
 * Decides how each outline row looks and behaves, building a new text cell per row from the item's
 * name, flags and menu, and allowing selection and editing only where the item's flags permit.
 * Selection changes are passed on as a parameterless SelectionChanged event for the view to
 * resolve.
 */
using App.Platform;
using AppKit;
using Foundation;
using System;
using System.Reflection;

namespace PingPlotter.Mac
{
    [Obfuscation (ApplyToMembers = true)]
    public class SettingsOutlineDelegate : NSOutlineViewDelegate
    {
        public override NSCell GetCell(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            SettingsOutlineItem settingsItem = item as SettingsOutlineItem;

            NSTextFieldCell returnCell = new NSTextFieldCell(settingsItem.Name);
            returnCell.Selectable = settingsItem.Selectable;
            returnCell.Editable = settingsItem.Editable;

            // The cell menu is replaced only when the item has one, so other rows keep the cell's
            // default.
            if (settingsItem.Menu != null)
            {
                returnCell.Menu = settingsItem.Menu;
            }
            
            return returnCell;
        }

        public override bool ShouldSelectItem(NSOutlineView outlineView, NSObject item)
        {
            SettingsOutlineItem settingsItem = item as SettingsOutlineItem;

            return settingsItem.Selectable;
        }

        public event Action SelectionChanged;

        public override void SelectionDidChange(NSNotification notification)
        {
            SelectionChanged?.Invoke();
        }

        public override bool ShouldEditTableColumn(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            // Items that are not SettingsOutlineItem are never editable.
            return (item as SettingsOutlineItem)?.Editable ?? false;
        }
    }
}
