/*
 * Segmented control used as a button bar. A click on segment 0 raises the selection event, and
 * every click clears segments 0 and 1, so neither stays highlighted.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Ui {
    public class ActionSegmentedControl: NSSegmentedControl {
        private event Action SelectionMade;

        public void AddSelectionHandler(Action handler) {
            SelectionMade += handler;
        }

        public void RemoveSelectionHandler(Action handler) {
            SelectionMade -= handler;
        }

        public override bool SendAction(ObjCRuntime.Selector action, NSObject target) {
            if (SelectedSegment == 0) {
                SelectionMade();
            }

            SetSelected(false, 0);
            SetSelected(false, 1);
            // Returns false, reporting that no action was sent to the target.
            return false;
        }
    }
}
