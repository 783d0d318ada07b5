/*
 * Configures a borderless, centered hover button for edit, set up like DeleteHoverButton. It
 * differs in using the selected-control color on hover, a 65 percent opaque text color at rest,
 * and its own glyph and tooltip from the string table.
 */
using AppKit;
using CoreGraphics;
using AppUi;
using App.Platform;

namespace PingPlotter.Mac {
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class EditHoverButton : HoverButton {
		public EditHoverButton() {
            Cursor = NSCursor.PointingHandCursor;
            HoverBackgroundColor = NSColor.SelectedControl;
            HoverForegroundColor = NSColor.SelectedText;

            BackgroundColor = NSColor.Clear;
            ForegroundColor = NSColor.Text.ColorWithAlphaComponent(0.65f);

            // The glyph uses an ultralight monospaced system font at 1.5 times the system size,
            // larger than the delete glyph's 1.3.
            var title = new AttributedTextBuilder(StringTable.CachedString769()).Alignment(NSTextAlignment.Center).Font(FontHelpers.MonospacedSystemFont(NSFont.SystemFontSize * 1.5f, NSFontWeight.UltraLight));
            var str = title.Build();
            AttributedTitle = str;
            this.Alignment = NSTextAlignment.Center;

            Bordered = false;
            BezelStyle = NSBezelStyle.Recessed;
            this.ToolTip = StringTable.CachedString770();
        }
    }
}
