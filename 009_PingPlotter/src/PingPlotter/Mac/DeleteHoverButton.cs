/*
 * Configures a borderless, centered hover button for delete. At rest it has a clear background and
 * a text-colored glyph. On hover it turns red with the selected-text color, and it uses a
 * pointing-hand cursor and a tooltip.
 */
using AppKit;
using CoreGraphics;
using AppUi;
using App.Platform;

namespace PingPlotter.Mac {
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class DeleteHoverButton : HoverButton {
		public DeleteHoverButton() {
            Cursor = NSCursor.PointingHandCursor;
            HoverBackgroundColor = NSColor.Red;
            HoverForegroundColor = NSColor.SelectedText;

            BackgroundColor = NSColor.Clear;
            ForegroundColor = NSColor.Text;

            // The title glyph comes from the string table, set in a monospaced system font at 1.3
            // times the system size; DescEditDeleteMenuView gives the button a 30 by 20 frame.
            var title = new AttributedTextBuilder(StringTable.CachedString768()).Alignment(NSTextAlignment.Center).Font(FontHelpers.MonospacedSystemFont(NSFont.SystemFontSize * 1.3f));
            var str = title.Build();
            AttributedTitle = str;
            this.Alignment = NSTextAlignment.Center;

            Bordered = false;
            BezelStyle = NSBezelStyle.Recessed;
            this.ToolTip = StringTable.DC();
            ((NSButtonCell)this.Cell).BackgroundColor = BackgroundColor;
        }
    }
}
