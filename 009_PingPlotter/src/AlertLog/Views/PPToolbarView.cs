/*
 * Builds a search bar for a trace grid view: a close button on the left and a search field filling
 * the rest, all in flipped, top-left coordinates. The close button asks the containing grid view
 * to hide the search window. Its image and opacity follow the light or dark appearance and are
 * re-picked whenever the appearance changes. The search field watches key-down events and raises
 * DismissRequested for key codes 48 and 53.
 */
using AppKit;
using CoreGraphics;
using CoreText;
using System;
using App.Platform;
using AppShell;

namespace AlertLog.Views
{
    public class FlippedButton : NSButton
    {
        public override bool IsFlipped => true;

        public FlippedButton ( CGRect a ) : base ( a ) { }
    }

    public class SearchBarView : NSView
    {
        public const float ButtonHeight = 30;

        public EscapeAwareSearchField searchField;

        private readonly NSButton closeButton;

        public SearchBarView ( CGRect a ) : base ( a )
        {
            searchField = new EscapeAwareSearchField ();
            closeButton = new FlippedButton ( new CGRect ( 0 , 0 , 50 , ButtonHeight ) )
                  {
                      BezelStyle = NSBezelStyle.Rounded
                  };
            closeButton.SetButtonType ( NSButtonType.MomentaryChange );
            closeButton.Cell.ImageScale = NSImageScale.ProportionallyUpOrDown;
            closeButton.Activated += OnCloseButtonActivated;

            UpdateButtonImage ();

            AddSubview ( closeButton );
            AddSubview ( searchField );
        }

        public override bool IsFlipped => true;

        private void UpdateButtonImage ()
        {
            var imageName = StringTable.GetButtonImageName ();

            // The light appearance uses the default image at 20% opacity; when the appearance name
            // contains the dark name, the dark image at 60% is used instead.
            closeButton.AlphaValue = 0.2f;

            if ( EffectiveAppearance.Name.Contains ( StringTable.GetDarkAppearanceName () ) )
            {
                imageName = StringTable.GetButtonImageNameDark ();
                closeButton.AlphaValue = 0.6f;
            }

            closeButton.Image = AppDelegate.LoadImage ( imageName );
        }

        private void OnCloseButtonActivated ( object sender , EventArgs args )
        {
            // Expects the direct superview to be a TraceGridView; with any other superview,
            // gridview is null and the call throws.
            var gridview = Superview as PingPlotter.Mac.TraceGridView;
            gridview.HideSearchWindow ( false );
        }

        public SearchBarView ( IntPtr a ) : base ( a ) { }

        public override void ViewDidChangeEffectiveAppearance ()
        {
            base.ViewDidChangeEffectiveAppearance ();

            UpdateButtonImage ();

            NeedsDisplay = true;
        }

        public override void Layout ()
        {
            //Size needs to be set first, as it will return to the set size
            //after setting position
            var size = new CGSize ( Bounds.Width - closeButton.Frame.Width - 20 , 22 );
            searchField.SetFrameSize ( size );
            searchField.SetFrameOrigin ( new CGPoint ( closeButton.Frame.Width + 10 , 4 ) );

            // The button spans the full bar height, 5 points in from the left.
            closeButton.SetFrameSize ( new CGSize ( 50 , Bounds.Height ) );
            closeButton.SetFrameOrigin ( new CGPoint ( 5 , 2 ) );

            base.Layout ();
        }

        public override void ViewWillDraw ()
        {
            base.ViewWillDraw ();
        }
    }

    public class EscapeAwareSearchField : NSSearchField
    {
        public const float FieldHeight = 22.0f;

        public override bool IsFlipped => true;

        public Action DismissRequested;

        public EscapeAwareSearchField ()
        {
            // A local monitor sees every key-down in this app, not only those aimed at this field.
            NSEvent.AddLocalMonitorForEventsMatchingMask ( NSEventMask.KeyDown , OnLocalKeyDown );
            PlaceholderString = StringTable.GetString457 ();
        }

        public void HandleKeyEvent ( NSEvent keyEvent )
        {
            // Raises DismissRequested for either key code; the event itself is not consumed.
            if ( keyEvent.KeyCode == 53 || keyEvent.KeyCode == 48 /* tab */ )
            {
                DismissRequested?.Invoke ();
            }
        }

        private NSEvent OnLocalKeyDown ( NSEvent keyEvent )
        {
            HandleKeyEvent ( keyEvent );
            // Returning the event unchanged lets normal key handling continue.
            return keyEvent;
        }

        public override bool AcceptsFirstResponder () { return true; }

        public EscapeAwareSearchField ( IntPtr c ) : base ( c ) { }
    }
}
