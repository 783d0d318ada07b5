// Stand-in for the macOS AppKit framework: responders and views. Nothing draws; values set are kept and read back.
using System;
using System.Collections.Generic;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder()
        {
        }

        public NSResponder(IntPtr handle) : base(handle)
        {
        }

        public NSMenu Menu { get; set; }

        public virtual bool AcceptsFirstResponder() => false;

        public virtual bool BecomeFirstResponder() => true;

        public virtual bool ResignFirstResponder() => true;

        public virtual void MouseDown(NSEvent theEvent)
        {
        }

        public virtual void MouseUp(NSEvent theEvent)
        {
        }

        public virtual void MouseDragged(NSEvent theEvent)
        {
        }

        public virtual void MouseMoved(NSEvent theEvent)
        {
        }

        public virtual void MouseEntered(NSEvent theEvent)
        {
        }

        public virtual void MouseExited(NSEvent theEvent)
        {
        }

        public virtual void RightMouseDown(NSEvent theEvent)
        {
        }

        public virtual void OtherMouseDown(NSEvent theEvent)
        {
        }

        public virtual void OtherMouseUp(NSEvent theEvent)
        {
        }

        public virtual void OtherMouseDragged(NSEvent theEvent)
        {
        }

        public virtual void ScrollWheel(NSEvent theEvent)
        {
        }

        public virtual void MagnifyWithEvent(NSEvent theEvent)
        {
        }

        public virtual bool PerformKeyEquivalent(NSEvent theEvent) => false;
    }

    public class NSView : NSResponder
    {
        public static readonly NSString FrameChangedNotification = new NSString("NSViewFrameDidChangeNotification");
        public static readonly NSString BoundsChangedNotification = new NSString("NSViewBoundsDidChangeNotification");

        readonly List<NSView> subviews = new List<NSView>();
        CGRect frame;
        CGRect? bounds;

        public NSView()
        {
        }

        public NSView(CGRect frameRect)
        {
            frame = frameRect;
        }

        public NSView(IntPtr handle) : base(handle)
        {
        }

        public CGRect Frame
        {
            get => frame;
            set
            {
                var oldSize = frame.Size;
                frame = value;
                if (oldSize.Width != value.Width || oldSize.Height != value.Height)
                    ResizeSubviewsWithOldSize(oldSize);
                NSNotificationCenter.DefaultCenter.Post(FrameChangedNotification, this);
            }
        }

        public CGRect Bounds
        {
            get => bounds ?? new CGRect(CGPoint.Empty, frame.Size);
            set
            {
                bounds = value;
                NSNotificationCenter.DefaultCenter.Post(BoundsChangedNotification, this);
            }
        }

        public NSView Superview { get; private set; }

        public NSView[] Subviews => subviews.ToArray();

        public NSWindow Window => window ?? Superview?.Window;

        internal NSWindow window;

        public virtual bool IsFlipped => false;

        public bool Hidden { get; set; }

        public nfloat AlphaValue { get; set; } = 1;

        public bool NeedsDisplay { get; set; }

        public bool NeedsLayout { get; set; }

        public bool WantsLayer { get; set; }

        public CALayer Layer { get; set; } = new CALayer();

        public bool CanDrawConcurrently { get; set; }

        public bool PostsBoundsChangedNotifications { get; set; } = true;

        public NSView Animator => this;

        public bool AutoresizesSubviews { get; set; } = true;

        public NSViewResizingMask AutoresizingMask { get; set; }

        public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;

        public string Identifier { get; set; }

        public string ToolTip { get; set; }

        public virtual NSView NextKeyView { get; set; }

        public NSAppearance EffectiveAppearance => NSAppearance.CurrentAppearance;

        public NSScrollView EnclosingScrollView
        {
            get
            {
                for (var view = Superview; view != null; view = view.Superview)
                    if (view is NSScrollView scrollView)
                        return scrollView;
                return null;
            }
        }

        public void AddSubview(NSView aView)
        {
            aView.RemoveFromSuperview();
            subviews.Add(aView);
            aView.Superview = this;
            aView.ViewDidMoveToSuperview();
        }

        public nfloat FrameRotation { get; set; }

        public CGSize FittingSize => Frame.Size;

        public void RemoveFromSuperviewWithoutNeedingDisplay() => RemoveFromSuperview();

        public void DiscardCursorRects()
        {
        }

        public void AddSubview(NSView aView, NSWindowOrderingMode place, NSView otherView) => AddSubview(aView);

        public void RemoveFromSuperview()
        {
            if (Superview == null)
                return;
            Superview.subviews.Remove(this);
            Superview = null;
            ViewDidMoveToSuperview();
        }

        public void SetFrameOrigin(CGPoint newOrigin) => Frame = new CGRect(newOrigin, Frame.Size);

        public void SetFrameSize(CGSize newSize) => Frame = new CGRect(Frame.Location, newSize);

        public CGRect ConvertRectToView(CGRect aRect, NSView aView) => aRect;

        public CGPoint ConvertPointFromView(CGPoint aPoint, NSView aView) => aPoint;

        public CGPoint ConvertPointToView(CGPoint aPoint, NSView aView) => aPoint;

        public virtual void DrawRect(CGRect dirtyRect)
        {
        }

        public virtual void ViewWillDraw()
        {
        }

        public virtual void Layout()
        {
        }

        public virtual void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
        }

        public virtual void ViewDidMoveToSuperview()
        {
        }

        public virtual void ViewDidChangeEffectiveAppearance()
        {
        }

        public virtual NSView HitTest(CGPoint aPoint) => this;

        public virtual NSMenu MenuForEvent(NSEvent theEvent) => Menu;

        public virtual void UpdateTrackingAreas()
        {
        }

        public void AddTrackingArea(NSTrackingArea trackingArea)
        {
        }

        public void RemoveTrackingArea(NSTrackingArea trackingArea)
        {
        }

        public CGRect VisibleRect() => Bounds;

        public void ScrollPoint(CGPoint point)
        {
        }

        public virtual void ResetCursorRects()
        {
        }

        public void AddCursorRect(CGRect aRect, NSCursor anObj)
        {
        }

        public void AddGestureRecognizer(NSGestureRecognizer gestureRecognizer)
        {
        }

        public void RegisterForDraggedTypes(string[] newTypes)
        {
        }

        public virtual NSDragOperation DraggingEntered(NSDraggingInfo sender) => NSDragOperation.None;

        public virtual NSDragOperation DraggingUpdated(NSDraggingInfo sender) => NSDragOperation.None;

        public virtual bool PrepareForDragOperation(NSDraggingInfo sender) => false;

        public virtual bool PerformDragOperation(NSDraggingInfo sender) => false;

        public virtual void ConcludeDragOperation(NSDraggingInfo sender)
        {
        }

        public virtual bool MouseDownCanMoveWindow => false;

        public void AddConstraint(NSLayoutConstraint constraint)
        {
        }
    }

    public class NSTrackingArea : NSObject
    {
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
        {
        }
    }

    public class NSGestureRecognizer : NSObject
    {
    }

    public class NSClickGestureRecognizer : NSGestureRecognizer
    {
        public NSClickGestureRecognizer(Action action)
        {
        }

        public NSClickGestureRecognizer(Action<NSClickGestureRecognizer> action)
        {
        }
    }

    public class NSLayoutConstraint : NSObject
    {
        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, NSObject view2, NSLayoutAttribute attribute2, nfloat multiplier, nfloat constant) => new NSLayoutConstraint();
    }

    public class NSAnimationContext : NSObject
    {
        public double Duration { get; set; }

        public static void RunAnimation(Action<NSAnimationContext> changes, Action completionHandler)
        {
            changes(new NSAnimationContext());
            completionHandler?.Invoke();
        }
    }
}
