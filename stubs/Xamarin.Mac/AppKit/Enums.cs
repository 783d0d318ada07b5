// Stand-in for the macOS AppKit framework: the enumerations the program uses (values as in AppKit).
using System;

namespace AppKit
{
    public enum NSAlertButtonReturn
    {
        First = 1000,
        Second = 1001,
        Third = 1002
    }

    public enum NSAlertStyle
    {
        Warning = 0,
        Informational = 1,
        Critical = 2
    }

    [Flags]
    public enum NSApplicationActivationOptions
    {
        ActivateAllWindows = 1,
        ActivateIgnoringOtherWindows = 2
    }

    public enum NSApplicationActivationPolicy
    {
        Regular = 0,
        Accessory = 1,
        Prohibited = 2
    }

    public enum NSApplicationTerminateReply
    {
        Cancel = 0,
        Now = 1,
        Later = 2
    }

    public enum NSBezelStyle
    {
        Rounded = 1,
        RegularSquare = 2,
        TexturedRounded = 11,
        Recessed = 13
    }

    [Flags]
    public enum NSBitmapFormat
    {
        AlphaFirst = 1
    }

    public enum NSBitmapImageFileType
    {
        Tiff = 0,
        Png = 4
    }

    public enum NSBorderType
    {
        NoBorder = 0,
        LineBorder = 1,
        BezelBorder = 2,
        GrooveBorder = 3
    }

    public enum NSBoxType
    {
        NSBoxPrimary = 0
    }

    public enum NSButtonType
    {
        MomentaryLightButton = 0,
        PushOnPushOff = 1,
        Switch = 3,
        Radio = 4,
        MomentaryChange = 5
    }

    public enum NSCellStateValue
    {
        Mixed = -1,
        Off = 0,
        On = 1
    }

    public enum NSControlSize
    {
        Regular = 0,
        Small = 1,
        Mini = 2
    }

    [Flags]
    public enum NSDragOperation
    {
        None = 0,
        Copy = 1,
        Link = 2
    }

    [Flags]
    public enum NSEventMask
    {
        KeyDown = 1 << 10
    }

    [Flags]
    public enum NSEventModifierMask
    {
        ShiftKeyMask = 1 << 17,
        ControlKeyMask = 1 << 18,
        AlternateKeyMask = 1 << 19,
        CommandKeyMask = 1 << 20
    }

    [Flags]
    public enum NSFontSymbolicTraits
    {
        MonoSpaceTrait = 1 << 10
    }

    [Flags]
    public enum NSFontTraitMask
    {
        Bold = 2
    }

    public enum NSImageScale
    {
        ProportionallyDown = 0,
        AxesIndependently = 1,
        None = 2,
        ProportionallyUpOrDown = 3
    }

    public enum NSLayoutAttribute
    {
        NoAttribute = 0,
        Left = 1,
        Right = 2,
        Top = 3,
        Bottom = 4
    }

    public enum NSLayoutRelation
    {
        LessThanOrEqual = -1,
        Equal = 0,
        GreaterThanOrEqual = 1
    }

    public enum NSLineBreakMode
    {
        ByWordWrapping = 0,
        CharWrapping = 1,
        Clipping = 2,
        TruncatingHead = 3,
        TruncatingTail = 4,
        TruncatingMiddle = 5
    }

    public enum NSMatrixMode
    {
        Radio = 0
    }

    public enum NSModalResponse
    {
        Cancel = 0,
        OK = 1
    }

    public enum NSPopoverBehavior
    {
        ApplicationDefined = 0,
        Transient = 1,
        Semitransient = 2
    }

    public enum NSProgressIndicatorStyle
    {
        Bar = 0,
        Spinning = 1
    }

    public enum NSRectEdge
    {
        MinXEdge = 0,
        MinYEdge = 1,
        MaxXEdge = 2,
        MaxYEdge = 3
    }

    public enum NSSegmentStyle
    {
        Automatic = 0,
        Rounded = 1,
        TexturedRounded = 2,
        RoundRect = 3,
        TexturedSquare = 4,
        Capsule = 5,
        SmallSquare = 6
    }

    public enum NSSelectionAffinity
    {
        Upstream = 0,
        Downstream = 1
    }

    public enum NSSliderType
    {
        Linear = 0,
        Circular = 1
    }

    public enum NSSplitViewDividerStyle
    {
        Thick = 1,
        Thin = 2,
        PaneSplitter = 3
    }

    public enum NSStatusItemLength
    {
        Variable = -1,
        Square = -2
    }

    [Flags]
    public enum NSTableColumnResizing
    {
        None = 0,
        Autoresizing = 1,
        UserResizingMask = 2
    }

    public enum NSTableViewColumnAutoresizingStyle
    {
        None = 0,
        Uniform = 1,
        Sequential = 2,
        ReverseSequential = 3,
        LastColumnOnly = 4,
        FirstColumnOnly = 5
    }

    public enum NSTableViewGridStyle
    {
        None = 0,
        SolidVerticalLine = 1,
        SolidHorizontalLine = 2
    }

    public enum NSTableViewRowSizeStyle
    {
        Default = -1,
        Custom = 0,
        Small = 1,
        Medium = 2,
        Large = 3
    }

    public enum NSTextAlignment
    {
        Left = 0,
        Right = 1,
        Center = 2,
        Justified = 3,
        Natural = 4
    }

    public enum NSTextFieldBezelStyle
    {
        Square = 0,
        Rounded = 1
    }

    public enum NSTickMarkPosition
    {
        Below = 0,
        Above = 1
    }

    [Flags]
    public enum NSTrackingAreaOptions
    {
        MouseEnteredAndExited = 0x01,
        MouseMoved = 0x02,
        ActiveInKeyWindow = 0x20,
        ActiveInActiveApp = 0x40,
        ActiveAlways = 0x80,
        InVisibleRect = 0x200
    }

    public enum NSUnderlineStyle
    {
        None = 0,
        Single = 1
    }

    [Flags]
    public enum NSViewResizingMask
    {
        NotSizable = 0,
        MinXMargin = 1,
        WidthSizable = 2,
        MaxXMargin = 4,
        MinYMargin = 8,
        HeightSizable = 16,
        MaxYMargin = 32
    }

    [Flags]
    public enum NSWindowCollectionBehavior
    {
        Default = 0,
        FullScreenPrimary = 1 << 7
    }

    [Flags]
    public enum NSWindowOcclusionState
    {
        Visible = 2
    }

    public enum NSWindowOrderingMode
    {
        Below = -1,
        Out = 0,
        Above = 1
    }

    [Flags]
    public enum NSWindowStyle
    {
        Borderless = 0,
        Titled = 1,
        Closable = 2,
        Miniaturizable = 4,
        Resizable = 8,
        TexturedBackground = 256,
        DocModal = 64,
        FullScreenWindow = 16384
    }

    public enum NSBackingStore
    {
        Retained = 0,
        Nonretained = 1,
        Buffered = 2
    }
}
