/*
 * Menu row that draws an item description and reveals edit and delete buttons at its right edge
 * while highlighted. The description is built once, with a bold suffix appended for the active
 * item, and measured so MinWidth can report the space needed. SetWidth lays the buttons out
 * against the final width. DrawRect toggles their visibility and the text color on each redraw
 * from the item's highlight state. Button clicks are forwarded through the EditClicked and
 * DeleteClicked events.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using AppUi;
using App.Platform;

namespace PingPlotter.Mac
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class DescEditDeleteMenuView : CustomMenuView
    {
        protected const float ButtonWidth = 30f;

        private EditHoverButton _editButton;
        private DeleteHoverButton _deleteButton;

        private Foundation.NSMutableAttributedString _descString;
        private CGSize _descStringSize;

        public event System.Action DeleteClicked;
        public event System.Action EditClicked;

        bool _isActive;

        public DescEditDeleteMenuView(NSMenu menu, NSMenuItem menuItem, string description, bool isActive)
            : base(menu, menuItem)
        {
            _isActive = isActive;
            _descString = new AttributedTextBuilder(description).Font(Font).WithLineBreakMode(NSLineBreakMode.Clipping).Build();
            // An active entry gets a bold suffix from StringTable.CachedString767() after its
            // description.
            if (_isActive) {
                _descString.Append(new AttributedTextBuilder(StringTable.CachedString767()).Font(Font).WithLineBreakMode(NSLineBreakMode.Clipping).Bold().Build());
            }
            // Measured once here; afterwards only the text's color changes, never its content.
            _descStringSize = AttributedStringHelper.GetSize(_descString);

            _editButton = new EditHoverButton {
                Hidden = true,
                Frame = new CGRect(0, 0, ButtonWidth, Height)
            };
            _editButton.Activated += (object s, System.EventArgs e) => 
                EditClicked?.Invoke();
            AddSubview(_editButton);

            _deleteButton = new DeleteHoverButton {
                Hidden = true,
                Frame = new CGRect(0, 0, ButtonWidth, Height)
            };
            _deleteButton.Activated += (object s, System.EventArgs e) => 
                DeleteClicked?.Invoke();
            AddSubview(_deleteButton);
        }

        public override void SetWidth(float width)
        {
            base.SetWidth(width);

            // The buttons are right-aligned: with width 200, delete spans 170 to 200 and edit
            // spans 140 to 170.
            _deleteButton.Frame = new CGRect(width - ButtonWidth, 0, ButtonWidth, Height);
            _editButton.Frame = new CGRect(width - ButtonWidth * 2, 0, ButtonWidth, Height);
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);
            var context = NSGraphicsContext.CurrentContext.GraphicsPort;

            // The highlight state drives visibility, so the buttons appear only on the highlighted
            // row.
            if (_menuItem.Highlighted)
            {
                AttributedStringHelper.SetForegroundColor(_descString, TextColorHighlighted);
                _deleteButton.Hidden = false;
                _editButton.Hidden = false;
                
                context.SetStrokeColor(NSColor.SelectedText.CGColor);
                var height = 18;
                var pad = 2;
                // The divider is drawn one point left of the delete button, from y 2 to 18; a
                // width of 200 gives x = 169.
                var x = Bounds.Width - (nfloat)ButtonWidth - 1;
                context.MoveTo(x, pad);
                context.AddLineToPoint(x, height);
                context.StrokePath();
            } else {
                AttributedStringHelper.SetForegroundColor(_descString, TextColor);
                _deleteButton.Hidden = true;
                _editButton.Hidden = true;
            }

            // Text starts at LeftPadding and is clipped rather than wrapped.
            _descString.DrawInRect(new CGRect(LeftPadding, 0, Bounds.Width, Height));
        }

        public override float MinWidth
        {
            get
            {
                // Reserves room for four button widths after the text: a 100-point description
                // gives 23 + 100 + 120 = 243.
                return (float)(LeftPadding + _descStringSize.Width + ButtonWidth * 4);
            }
        }
    }
}
