// Stand-in for the macOS AppKit framework: scroll, split, tab and box views, text views and progress indicators. Nothing draws; values set are kept.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSScrollView : NSView
    {
        NSView documentView;

        public NSScrollView()
        {
            AddSubview(ContentView);
        }

        public NSScrollView(CGRect frameRect) : base(frameRect)
        {
            AddSubview(ContentView);
        }

        public NSScrollView(IntPtr handle) : base(handle)
        {
            AddSubview(ContentView);
        }

        public NSView ContentView { get; } = new NSView();

        public NSView DocumentView
        {
            get => documentView;
            set
            {
                documentView?.RemoveFromSuperview();
                documentView = value;
                if (value != null)
                    ContentView.AddSubview(value);
            }
        }

        public CGSize ContentSize => Frame.Size;

        public bool HasVerticalScroller { get; set; }

        public bool HasHorizontalScroller { get; set; }

        public bool HasVerticalRuler { get; set; }

        public bool AutohidesScrollers { get; set; }

        public bool DrawsBackground { get; set; } = true;

        public NSColor BackgroundColor { get; set; }

        public NSBorderType BorderType { get; set; }
    }

    public class NSSplitView : NSView
    {
        public NSSplitView()
        {
        }

        public NSSplitView(IntPtr handle) : base(handle)
        {
        }

        public NSSplitViewDelegate Delegate { get; set; }

        public nfloat DividerThickness => 1;

        public NSSplitViewDividerStyle DividerStyle { get; set; }

        public bool IsVertical { get; set; }

        public void SetPositionOfDivider(nfloat position, nint dividerIndex)
        {
        }
    }

    public class NSTabView : NSView
    {
        readonly List<NSTabViewItem> items = new List<NSTabViewItem>();

        public NSTabView(CGRect frameRect) : base(frameRect)
        {
        }

        public CGRect ContentRect => Bounds;

        public void Add(NSTabViewItem item) => items.Add(item);

        public void SelectAt(nint index)
        {
            var view = items[(int)index].View;
            if (view != null && view.Superview != this)
                AddSubview(view);
        }
    }

    public class NSTabViewItem : NSObject
    {
        public string Label { get; set; }

        public NSView View { get; set; }
    }

    public class NSBox : NSView
    {
        public string Title { get; set; }

        public NSBoxType BoxType { get; set; }

        public NSView ContentView { get; set; }
    }

    public class NSText : NSView
    {
        public NSText()
        {
        }

        public NSText(CGRect frameRect) : base(frameRect)
        {
        }

        public NSText(IntPtr handle) : base(handle)
        {
        }

        public virtual string Value
        {
            get => TextStorage.Value;
            set => TextStorage.SetString(new NSAttributedString(value));
        }

        public NSTextStorage TextStorage { get; } = new NSTextStorage();

        public bool Editable { get; set; } = true;

        public bool Selectable { get; set; } = true;

        public bool DrawsBackground { get; set; } = true;

        public NSColor BackgroundColor { get; set; }

        public NSColor TextColor { get; set; }

        public NSFont Font { get; set; }

        public NSTextAlignment Alignment { get; set; }

        public bool HorizontallyResizable { get; set; }

        public bool VerticallyResizable { get; set; } = true;

        public CGSize MaxSize { get; set; }

        public void SizeToFit()
        {
        }
    }

    public class NSTextView : NSText
    {
        public NSTextView()
        {
            TextContainer = new NSTextContainer(this);
        }

        public NSTextView(CGRect frameRect) : base(frameRect)
        {
            TextContainer = new NSTextContainer(this);
        }

        public NSTextView(IntPtr handle) : base(handle)
        {
            TextContainer = new NSTextContainer(this);
        }

        public NSTextContainer TextContainer { get; }

        public NSLayoutManager LayoutManager { get; } = new NSLayoutManager();

        public CGSize TextContainerInset { get; set; }

        public CGSize MinSize { get; set; }

        public NSParagraphStyle DefaultParagraphStyle { get; set; }

        public NSAttributedString AttributedString => TextStorage;

        public void SetTextColor(NSColor color, NSRange range)
        {
        }
    }

    public class NSTextStorage : NSMutableAttributedString
    {
        public NSTextStorage() : base(string.Empty)
        {
        }
    }

    public class NSTextContainer : NSObject
    {
        internal NSTextContainer(NSTextView textView)
        {
            TextView = textView;
        }

        public NSTextView TextView { get; }

        public CGSize ContainerSize { get; set; }

        public CGSize Size
        {
            get => ContainerSize;
            set => ContainerSize = value;
        }

        public bool WidthTracksTextView { get; set; }

        public nfloat LineFragmentPadding { get; set; } = 5;
    }

    public class NSLayoutManager : NSObject
    {
        public CGRect BoundingRectForGlyphRange(NSRange glyphRange, NSTextContainer container)
        {
            var font = container.TextView.Font?.PointSize ?? NSFont.SystemFontSize;
            var width = container.ContainerSize.Width > 0 ? container.ContainerSize.Width : glyphRange.Length * font * 0.55f;
            var perLine = Math.Max(1, (long)((double)width / (font * 0.55)));
            var lines = Math.Max(1, ((long)glyphRange.Length + perLine - 1) / perLine);
            return new CGRect(0, 0, width, lines * font * 1.2f);
        }
    }

    public class NSProgressIndicator : NSView
    {
        public NSProgressIndicator()
        {
        }

        public NSProgressIndicator(CGRect frameRect) : base(frameRect)
        {
        }

        public double MinValue { get; set; }

        public double MaxValue { get; set; } = 100;

        public double DoubleValue { get; set; }

        public bool Indeterminate { get; set; } = true;

        public bool Bezeled { get; set; } = true;

        public NSControlSize ControlSize { get; set; }

        public NSProgressIndicatorStyle Style { get; set; }

        public void SizeToFit()
        {
        }

        public void StartAnimation(NSObject sender)
        {
        }
    }
}
