// Stand-in for the macOS AppKit framework: controls and cells. Nothing draws; values set are kept and read back.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public delegate bool NSControlCommand(NSControl control, NSTextView textView, Selector commandSelector);

    public class NSControl : NSView
    {
        NSCell cell;

        public NSControl()
        {
        }

        public NSControl(CGRect frameRect) : base(frameRect)
        {
        }

        public NSControl(IntPtr handle) : base(handle)
        {
        }

        public event EventHandler Activated;

        public NSCell Cell
        {
            get => cell ??= new NSCell();
            set => cell = value;
        }

        public bool Enabled { get; set; } = true;

        public string StringValue
        {
            get => Cell.StringValue;
            set => Cell.StringValue = value;
        }

        public double DoubleValue
        {
            get => double.TryParse(StringValue, out var value) ? value : 0;
            set => StringValue = value.ToString();
        }

        public float FloatValue
        {
            get => (float)DoubleValue;
            set => DoubleValue = value;
        }

        public NSObject ObjectValue
        {
            get => new NSString(StringValue);
            set => StringValue = value?.ToString() ?? string.Empty;
        }

        public NSFont Font { get; set; } = NSFont.SystemFontOfSize(0);

        public NSTextAlignment Alignment { get; set; }

        public NSLineBreakMode LineBreakMode { get; set; }

        public NSControlSize ControlSize { get; set; }

        public Selector Action { get; set; }

        public NSObject Target { get; set; }

        public virtual bool SendAction(Selector theAction, NSObject theTarget)
        {
            Send(theTarget, theAction, this);
            Activated?.Invoke(this, EventArgs.Empty);
            return true;
        }

        internal void PerformClick(NSObject sender) => SendAction(Action, Target);

        public void SizeToFit()
        {
            SetFrameSize(SizeThatFits(Frame.Size));
        }

        public CGSize SizeThatFits(CGSize size) => new CGSize(StringValue.Length * Font.PointSize * 0.55f + 16, Font.PointSize * 1.2f + 8);
    }

    public class NSButton : NSControl
    {
        public NSButton()
        {
            Cell = new NSButtonCell(string.Empty);
        }

        public NSButton(CGRect frameRect) : base(frameRect)
        {
            Cell = new NSButtonCell(string.Empty);
        }

        public NSButton(IntPtr handle) : base(handle)
        {
        }

        public string Title
        {
            get => StringValue;
            set => StringValue = value;
        }

        public NSCellStateValue State
        {
            get => Cell.State;
            set => Cell.State = value;
        }

        public NSBezelStyle BezelStyle { get; set; }

        public bool Bordered { get; set; } = true;

        public NSImage Image { get; set; }

        public NSAttributedString AttributedTitle
        {
            get => new NSAttributedString(Title);
            set => Title = value?.Value;
        }

        public void SetButtonType(NSButtonType aType)
        {
        }
    }

    public class NSStepper : NSControl
    {
        public double MinValue { get; set; }

        public double MaxValue { get; set; } = 100;

        public double Increment { get; set; } = 1;

        public bool ValueWraps { get; set; }

        public nint IntValue
        {
            get => (nint)DoubleValue;
            set => DoubleValue = value;
        }
    }

    public class NSPopUpButton : NSButton
    {
        public NSPopUpButton(CGRect buttonFrame, bool pullsDown) : base(buttonFrame)
        {
        }
    }

    public class NSTextField : NSControl
    {
        public NSTextField()
        {
        }

        public NSTextField(CGRect frameRect) : base(frameRect)
        {
        }

        public NSTextField(IntPtr handle) : base(handle)
        {
        }

        public NSTextFieldDelegate Delegate { get; set; }

        public NSControlCommand DoCommandBySelector { get; set; }

        public event EventHandler EditingBegan;

        public event EventHandler EditingEnded;

        public bool Editable { get; set; } = true;

        public bool Selectable { get; set; } = true;

        public bool Bordered { get; set; } = true;

        public bool Bezeled { get; set; } = true;

        public NSTextFieldBezelStyle BezelStyle { get; set; }

        public bool DrawsBackground { get; set; }

        public NSColor BackgroundColor { get; set; }

        public NSColor TextColor { get; set; }

        public string PlaceholderString { get; set; }

        public virtual void DidChange(NSNotification notification)
        {
        }

        public virtual void DidEndEditing(NSNotification notification)
        {
        }
    }

    public class NSSecureTextField : NSTextField
    {
    }

    public class NSSearchField : NSTextField
    {
        public NSSearchField()
        {
        }

        public bool SendsWholeSearchString { get; set; }

        public NSSearchField(IntPtr handle) : base(handle)
        {
        }
    }

    public class NSComboBox : NSTextField
    {
        readonly List<NSObject> items = new List<NSObject>();

        public NSComboBoxDataSource DataSource { get; set; }

        public new NSComboBoxDelegate Delegate { get; set; }

        public event EventHandler SelectionChanged;

        public nint SelectedIndex { get; private set; } = -1;

        public bool UsesDataSource { get; set; }

        nint Count => UsesDataSource ? DataSource?.ItemCount(this) ?? 0 : items.Count;

        NSObject ItemAt(nint index) => UsesDataSource ? DataSource?.ObjectValueForItem(this, index) : items[(int)index];

        public void Add(NSObject[] values) => items.AddRange(values);

        public void Add(NSObject value) => items.Add(value);

        public void RemoveAll() => items.Clear();

        public void NoteNumberOfItemsChanged()
        {
        }

        public void ReloadData()
        {
        }

        public void Select(NSObject value) => SelectItem(items.IndexOf(value));

        public void SelectItem(nint index)
        {
            SelectedIndex = index;
            if (index >= 0 && index < Count)
                ObjectValue = ItemAt(index);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void DeselectItem(nint index)
        {
            if (SelectedIndex == index)
                SelectedIndex = -1;
        }

        public virtual void EndEditing(NSText textObject)
        {
        }
    }

    public class NSSegmentedControl : NSControl
    {
        readonly Dictionary<nint, bool> selected = new Dictionary<nint, bool>();

        public NSSegmentedControl()
        {
        }

        public NSSegmentedControl(CGRect frameRect) : base(frameRect)
        {
        }

        public NSSegmentedControl(IntPtr handle) : base(handle)
        {
        }

        public nint SegmentCount { get; set; }

        public NSSegmentStyle SegmentStyle { get; set; }

        public nint SelectedSegment { get; set; } = -1;

        public void SetSelected(bool selected, nint segment)
        {
            this.selected[segment] = selected;
            if (selected)
                SelectedSegment = segment;
        }

        readonly Dictionary<nint, string> labels = new Dictionary<nint, string>();

        public void SetLabel(string label, nint segment) => labels[segment] = label;

        public string GetLabel(nint segment) => labels.TryGetValue(segment, out var label) ? label : null;

        public void SetImage(NSImage image, nint segment)
        {
        }

        public void SetMenu(NSMenu menu, nint segment)
        {
        }

        public void SetWidth(nfloat width, nint segment)
        {
        }
    }

    public class NSSlider : NSControl
    {
        public NSSlider()
        {
        }

        public NSSlider(CGRect frameRect) : base(frameRect)
        {
        }

        public NSSlider(IntPtr handle) : base(handle)
        {
        }

        public double MinValue { get; set; }

        public double MaxValue { get; set; } = 1;

        public double AltIncrementValue { get; set; }

        public bool Continuous { get; set; }

        public NSSliderType SliderType { get; set; }

        public NSTickMarkPosition TickMarkPosition { get; set; }
    }

    public class NSMatrix : NSControl
    {
        public NSMatrix(CGRect frameRect, NSMatrixMode mode, NSCell prototype, nint rows, nint columns) : base(frameRect)
        {
            Cells = new NSCell[(int)(rows * columns)];
            for (var i = 0; i < Cells.Length; i++)
                Cells[i] = new NSButtonCell(prototype.Title);
        }

        public NSCell[] Cells { get; }

        public nint SelectedRow { get; private set; } = -1;

        public void SelectCell(nint row, nint column) => SelectedRow = row;
    }

    public class NSImageView : NSControl
    {
        public NSImageView(CGRect frameRect) : base(frameRect)
        {
        }

        public NSImage Image { get; set; }
    }

    public class NSCell : NSObject
    {
        NSCellStateValue state;

        public NSCell()
        {
        }

        public NSCell(string aString)
        {
            StringValue = aString;
        }

        public NSCell(IntPtr handle) : base(handle)
        {
        }

        public string StringValue { get; set; } = string.Empty;

        public string Title
        {
            get => StringValue;
            set => StringValue = value;
        }

        public NSCellStateValue State
        {
            get => state;
            set
            {
                var old = state;
                state = value;
                DidChangeValue("state", new NSNumber((int)old), new NSNumber((int)value));
            }
        }

        public bool Editable { get; set; }

        public bool Selectable { get; set; }

        public bool Scrollable { get; set; }

        public bool Wraps { get; set; }

        public bool UsesSingleLineMode { get; set; }

        public NSImageScale ImageScale { get; set; }

        public NSMenu Menu { get; set; }

        public NSTextAlignment Alignment { get; set; }

        public NSFont Font { get; set; }

        public virtual void DrawWithFrame(CGRect cellFrame, NSView inView)
        {
        }
    }

    public class NSButtonCell : NSCell
    {
        public NSButtonCell(string aString) : base(aString)
        {
        }

        public NSColor BackgroundColor { get; set; }

        public void SetButtonType(NSButtonType aType)
        {
        }
    }

    public class NSTextFieldCell : NSCell
    {
        public NSTextFieldCell(string aString) : base(aString)
        {
        }

        public NSTextFieldCell(IntPtr handle) : base(handle)
        {
        }

        public NSColor TextColor { get; set; }
    }

    public class NSTableHeaderCell : NSTextFieldCell
    {
        public NSTableHeaderCell() : base(string.Empty)
        {
        }

        public NSTableHeaderCell(IntPtr handle) : base(handle)
        {
        }
    }
}
