/*
 * Puts text on the general pasteboard under a single declared type from the string table; null
 * text leaves the pasteboard untouched.
 */
using AppKit;

namespace AppShell {
	public static class PasteboardHelper {
		private static readonly string[] pasteboardTypes = { App.Platform.StringTable.U () };

		public static void CopyToClipboard (string text) {
			if(text != null) {
				SetPasteboardString (NSPasteboard.GeneralPasteboard, text);
			}
		}

		public static void SetPasteboardString (this NSPasteboard pasteboard, string text) {
			// Declaring types clears the pasteboard's earlier contents, so the string can only be
			// set after this call.
			pasteboard.DeclareTypes (pasteboardTypes, null);
			pasteboard.SetStringForType (text, pasteboardTypes [0]);
		}
	}
}
