/*
 * Produces PNG images of trace windows in two ways. ExportPng builds an off-screen renderer from a
 * trace or summary window controller, hands it a factory that creates a double-resolution canvas,
 * and writes that canvas to the given stream. ExportImageAsync instead snapshots the window's live
 * trace grid and time graph layers into a bitmap, adds a watermark strip, then asks the user for a
 * path and saves the PNG. Cancelling the dialog ends the export without saving.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using CoreText;
using NGraphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Common;
using Seldevel.ViewModel;

namespace AppShell {
	public static class TraceImageExporter {
		public static void ExportPng (Ui.TraceWindowController2 controller, Stream output) {
			IImageCanvas imageCanvas = null;
			Seldevel.Alerts.Actions.TimegraphAndHostHistoryVM renderer = null;
			ErrorReporting.ColumnDefList columns = null;
			// The controller is tried as a trace window first, then as a summary window; for any
			// other type, renderer and columns stay null.
			var traceController = controller as Menus.TraceWindowController;
			if(traceController != null) {
				renderer = new Seldevel.Alerts.Actions.TimegraphAndHostHistoryVM (traceController.ViewModel, traceController.ViewModel.GetViewModel ());
				columns = ((Events.SessionBase)traceController.ViewModel).GetPrimarySample ();
			} else {
				var summary = controller as Menus.SummaryWindowController;
				if(summary != null) {
					// For a summary, the renderer draws the rows the grid table view currently
					// holds, each reduced to its row data.
					var rows = from row in ((Ui.TraceWindowController2)summary).GridTableView ().Rows
						select row.GetRowData ();
					var rowCollection = new Events.RouteTraceMonitor (summary.ViewModel, summary.ViewModel.GetPrimarySample (), rows, summary.ViewModel.GetLatencyScale ());
					renderer = new Seldevel.Alerts.Actions.TimegraphAndHostHistoryVM (summary.ViewModel, rowCollection);
					columns = summary.ViewModel.GetPrimarySample ();
				}
			}
			var width = (nfloat)controller.Window.ContentView.Frame.Width;
			var timeGraph = controller.Window.ContentViewController.StatusBarModel ().GetTimeGraphs ().FirstOrDefault ();
			// Height stays 0 when the window has no time graph.
			var height = 0d;
			if(timeGraph != null) {
				height = timeGraph.View.Frame.Height;
			}
			var displayStates = controller.GridTableView ().GetColumnDisplayStates ();
			// The renderer calls this factory with the size it needs. The canvas is made twice
			// that size and scaled by 2, so 800×300 logical units become a 1600×600 image. The
			// closure keeps the canvas so it can be saved after rendering.
			var canvasFactory = new Seldevel.Alerts.Actions.TimegraphAndHostHistoryVM.CanvasFactory ((canvasWidth, canvasHeight) => {
				int scale = 2;
				imageCanvas = NGraphics.Platforms.Current.CreateImageCanvas (new Size (canvasWidth * scale, canvasHeight * scale), 1, true);
				CanvasEx.Scale (imageCanvas, scale);
				return imageCanvas;
			});
			renderer.RenderImage ((double)width, height, columns, displayStates, canvasFactory, null);
			// imageCanvas is set only if RenderImage invoked the factory.
			imageCanvas.GetImage ().SaveAsPng (output);
		}

		public static async Task ExportImageAsync (Menus.TraceWindowController controller) {
			var window = controller.Window;
			var bounds = window.ContentView.Bounds;
			var font = new CTFont (App.Platform.StringTable.GetString565 (), 11);
			var layout = new Native.TextMeasurer (font);
			var format = LocalizationResources.Strings.ImageExportWatermark;
			var profileText = global::c.UserProfile.A ().a ().ToString ();
			var watermark = string.Format (format, profileText);
			var size = layout.Measure (watermark);
			// If the one-line watermark is wider than the content view, a newline is appended to
			// the profile text and the watermark is measured again, so the strip grows taller.
			if(size.Width > window.ContentView.Bounds.Width) {
				watermark = string.Format (format, profileText + Environment.NewLine);
				size = layout.Measure (watermark);
			}
			// Adds 6 points of padding to the watermark strip height.
			size.Height += 6;
			// Inflate grows both the top and bottom edges, so the bitmap is the content height
			// plus two strip heights.
			bounds.Inflate (0, size.Height);
			// The global state is saved so the current context can be switched to the bitmap and
			// put back afterwards.
			NSGraphicsContext.GlobalSaveGraphicsState ();
			Native.TextMeasurer.SmoothText = true;
			// 8 bits per sample, 4 samples with alpha stored first, device RGB. The null data
			// pointer and zero row bytes let AppKit allocate the buffer and compute the row size.
			var bitmap = new NSBitmapImageRep (IntPtr.Zero, (nint)bounds.Width, (nint)bounds.Height, 8, 4, true, false, NSColorSpace.DeviceRGB, NSBitmapFormat.AlphaFirst, 0, 0);
			var bitmapGraphicsContext = NSGraphicsContext.FromBitmap (bitmap);
			NSGraphicsContext.CurrentContext = bitmapGraphicsContext;
			var port = bitmapGraphicsContext.GraphicsPort;
			// A light gray at 94% brightness fills the whole bitmap, the watermark strips
			// included.
			port.SetFillColor (NSColor.FromHsba (0, 0, .94f, 1).CGColor);
			port.FillRect (bounds);
			// Flips the y axis so y=0 lands at content height plus one strip, leaving one strip
			// above the drawn content and one below.
			port.ConcatCTM (new CGAffineTransform (1, 0, 0, -1, 0, window.ContentView.Bounds.Height + size.Height));
			// RenderInContext needs the view to be layer-backed, so WantsLayer is turned on first.
			window.ContentView.TraceGrid.WantsLayer = true;
			window.ContentView.TraceGrid.Layer.RenderInContext (port);
			// The shift to the grid's bottom edge places the time graph holder after the grid.
			// RestoreState undoes it before the watermark is drawn.
			port.SaveState ();
			port.TranslateCTM (0, window.ContentView.TraceGrid.Frame.Bottom);
			window.ContentView.TimeGraphHolder.WantsLayer = true;
			window.ContentView.TimeGraphHolder.Layer.RenderInContext (port);
			port.RestoreState ();
			// The watermark is centered horizontally and drawn in the Color2 preset colour.
			layout.DrawText (port, watermark, bounds.Width / 2 - size.Width / 2, bounds.Height - size.Height * 2, size.Height / 2 + 3, Assets.CoreColorExtensions.ToCGColor (Caching.Color2.PresetOne ()));
			Native.TextMeasurer.SmoothText = false;
			NSGraphicsContext.GlobalRestoreGraphicsState ();
			// Encoded as PNG only after the previous graphics context has been restored.
			var pngData = bitmap.RepresentationUsingTypeProperties (NSBitmapImageFileType.Png, null);

			try {
				var dialog = new Controls.SaveFileDialog (LocalizationResources.Strings.ImageExportDialogTitle, controller.ViewModel.GetGeneralSettings ().PreferredName, new string[] { App.Platform.StringTable.GetString562 () });
				// Cancelling the dialog raises OperationCanceledException, which the catch below
				// swallows.
				var path = await dialog.PickPathAsync ();
				pngData.Save (path, true);
			} catch(OperationCanceledException) { }
		}
	}
}
