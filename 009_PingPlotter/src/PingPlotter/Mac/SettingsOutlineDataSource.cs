/*
 * Models a tree of outline entries and serves it to an AppKit outline view. Each
 * SettingsOutlineItem carries a display name, an optional child list, editable and selectable
 * flags, a context menu and some template and config fields, and raises events when it is renamed
 * or selected. The data source answers the outline view's queries by treating a null or foreign
 * parent as the root ItemTree, so the root itself is never shown and its children form the top
 * level. A rename committed in the view arrives through SetObjectValue, which hands the text to
 * PerformEdit on the matching item.
 */
using App.Platform;
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;
using System.Reflection;
using MetaUI;

namespace PingPlotter.Mac
{
    /// <summary>
    /// Derives from NSObject so instances can be handed straight to NSOutlineView as row items and
    /// come back as the item argument of the data source and delegate calls.
    /// </summary>
    [Obfuscation (ApplyToMembers = true)]
    public class SettingsOutlineItem : NSObject
    {
        public event Action<SettingsOutlineItem> Selected;
        public event Action<SettingsOutlineItem> Edited;

        private string        _name       = StringTable.cd ();
        /// <summary>
        /// A null list marks a leaf; a non-null list, even an empty one, makes ItemExpandable
        /// report the item as expandable.
        /// </summary>
        private List<SettingsOutlineItem> _children;
        private bool          _editable   = false;
        private bool          _selectable = true;
        private NSMenu        _menu;
        private string        _templateName;
        private MetaSetting   _namedConfigServerRoot = null;
        private MetaSetting   _namedConfigClientRoot = null;
        private bool          _mergePacketType       = false;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public List<SettingsOutlineItem> Children
        {
            get { return _children; }
            set { _children = value; }
        }

        public bool Editable
        {
            get { return _editable; }
            set { _editable = value; }
        }

        public bool Selectable
        {
            get { return _selectable; }
            set { _selectable = value; }
        }

        public NSMenu Menu
        {
            get { return _menu; }
            set { _menu = value; }
        }

        public string TemplateName
        {
            get { return _templateName; }
            set { _templateName = value; }
        }

        public MetaSetting NamedConfigServerRoot
        {
            get { return _namedConfigServerRoot; }
            set { _namedConfigServerRoot = value; }
        }

        public MetaSetting NamedConfigClientRoot
        {
            get { return _namedConfigClientRoot; }
            set { _namedConfigClientRoot = value; }
        }

        public bool MergePacketType
        {
            get { return _mergePacketType; }
            set { _mergePacketType = value; }
        }

        /// <summary>
        /// Name is updated before Edited fires, so handlers already read the new text from the item
        /// they receive.
        /// </summary>
        public void PerformEdit(string val)
        {
            Name = val;
            Edited?.Invoke(this);
        }

        public void TriggerSelected()
        {
            Selected?.Invoke(this);
        }
    }

    [Obfuscation (ApplyToMembers = true)]
    public class SettingsOutlineDataSource : NSOutlineViewDataSource
    {
        public SettingsOutlineItem ItemTree { get; private set; }

        public SettingsOutlineDataSource(SettingsOutlineItem itemTree)
            : base()
        {
            ItemTree = itemTree;
        }

        public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            // The outline view passes null when asking about the root, and "as" also gives null
            // for any other object type; both fall back to ItemTree.
            SettingsOutlineItem settingsItem = item as SettingsOutlineItem ?? ItemTree;

            return settingsItem?.Children != null;
        }

        public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            SettingsOutlineItem settingsItem = item as SettingsOutlineItem ?? ItemTree;
            return settingsItem?.Children?.Count ?? 0;
        }

        public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
        {
            SettingsOutlineItem settingsItem = item as SettingsOutlineItem ?? ItemTree;

            // An index at or past Count, or a negative one, yields null; with two children, index
            // 2 returns null while index 1 returns the second child.
            if (settingsItem?.Children?.Count <= childIndex || childIndex < 0)
            {
                return null;
            }

            return settingsItem.Children[(int)childIndex];
        }

        public override NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            SettingsOutlineItem settingsItem = item as SettingsOutlineItem ?? ItemTree;
            // Falls back to a fixed table string when there is no item or its Name is null.
            return new NSString(settingsItem?.Name ?? StringTable.M ());
        }

        public override void SetObjectValue(NSOutlineView outlineView, NSObject theObject, NSTableColumn tableColumn, NSObject item)
        {
            SettingsOutlineItem settingsItem = item as SettingsOutlineItem ?? ItemTree;
            if (settingsItem == null)
            {
                return;
            }

            // theObject is the edited value from the cell; its ToString text becomes the new Name.
            settingsItem.PerformEdit(theObject.ToString());
        }
    }
}
