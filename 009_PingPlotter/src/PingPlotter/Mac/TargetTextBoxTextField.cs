/*
 * Implements the text field for entering a target. It raises EnterPressed when a matching command
 * selector reaches the field editor, PopupRequest when a click lands just after the field gained
 * focus, and Unfocused when editing ends. It also lays out a fixed label inside itself.
 */
using System;

using AppKit;
using CoreGraphics;
using Controls;
using App.Platform;

namespace PingPlotter.Mac
{
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public class TargetTextBoxTextField : NSTextField
    {
        public event Action PopupRequest;
        public event Action Unfocused;
        public override bool IsFlipped => true;

        public NSTextView Label { get; set; }

        [System.Reflection.ObfuscationAttribute(Exclude = true)]
        public new TargetCell Cell
        {
            get { return (TargetCell)base.Cell; }
            set { base.Cell = value; }
        }

        public event Action EnterPressed;

        public TargetTextBoxTextField()
        {
            DoCommandBySelector = DoCommand;

            AddGestureRecognizer(new NSClickGestureRecognizer(OnClick));
        }

        private void OnClick(NSClickGestureRecognizer g)
        {
            // Only request the popup when we are the active text field with input focus
            Foundation.NSTimer.CreateScheduledTimer(TimeSpan.FromMilliseconds(50), t => {
                // The 50 ms delay lets the click finish making the field editor first responder.
                // The field editor is an NSTextView found up to 5 ancestor levels above this
                // field.
                if (Window.FirstResponder is NSTextView ft && ViewExtensions.IsWithinAncestors(ft, this, 5) && Enabled)
                {
                    // A timestamp of zero means the field has never been focused. The difference
                    // is read as TimeSpan ticks. For example, focus gained on the click and
                    // checked 50 ms later is under 250, so the popup opens; a click in a field
                    // focused seconds earlier does not open it.
                    if (_timestampBecameFirstResponder != 0 && (TimeSpan.FromTicks(IcmpSockets.Clock2.GetTimestamp() - _timestampBecameFirstResponder).TotalMilliseconds < 250))
                        PopupRequest();
                }
            });
        }

        /// <summary>
        /// Returning true marks the command handled and skips the text view's default action.
        /// Returning false leaves every other selector, and every selector when EnterPressed has no
        /// subscribers, to normal handling.
        /// </summary>
        bool DoCommand(NSControl c, NSTextView t, ObjCRuntime.Selector s)
        {
            if (EnterPressed != null && s.Name == StringTable.aX())
            {
                EnterPressed();
                
                return true;
            }

            return false;
        }

        // Position our label
        public override void Layout()
        {
            base.Layout();

            // Coordinates are flipped, so the label sits 3 points from the left and 6 from the
            // top.
            Label.Frame = new CGRect(3, 6, 55, 25);

            // These cell settings are reapplied on every layout to keep input on one scrolling
            // line. The Cell getter casts to TargetCell, so any other cell type throws here.
            Cell.UsesSingleLineMode = true;
            Cell.Wraps = false;
            Cell.Scrollable = true;
        }

        long _timestampBecameFirstResponder;

        public override bool BecomeFirstResponder()
        {
            // This timestamp records when focus arrived, so OnClick can measure how recently the
            // field became focused.
            _timestampBecameFirstResponder = IcmpSockets.Clock2.GetTimestamp();

            return base.BecomeFirstResponder();
        }

        public override void DidEndEditing(Foundation.NSNotification notification)
        {
            Unfocused();
            
            base.DidEndEditing(notification);
        }

    }
}
