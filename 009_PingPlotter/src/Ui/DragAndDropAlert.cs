/*
 * Asks the user how to export samples as text and returns their choices. ShowExportOptions builds
 * an ExportAsTextSheetView and shows it in a sheet with Cancel and an okay option. Once the sheet
 * closes, it reads the combo box and the two radio matrices into an ExportOptions object.
 * ExportOptions is a plain holder of three flags and a date-format string, each with a get/set
 * pair. The view lays out a date-format combo box and two boxed radio groups in a 400 by 200
 * flipped view: one for which samples to export and one for wide or long format.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using AppKit;
using Foundation;
using CoreGraphics;

using LocalizationResources;
using App.Platform;
using Controls;
using c;

using PingPlotter.Mac;

namespace Ui
{
    using Strings = LocalizationResources.Strings;
    public static class ExportOptionsDialog
    {
        public static async Task<ExportOptions> ShowExportOptions (NSWindow parentWindow, SampleRange focusRange)
        {
            var view = new ExportAsTextSheetView (focusRange);
            var modal = new SheetDialog<bool> (parentWindow, view, Strings.ExportAsTextDialogTitle);

            var task = modal.ShowAsync (Strings.DialogCancelButton, true, new List<NamedValue<bool>> {
                NamedValue<bool>.Create(Strings.ExportAsTextOkayOption, true)
            }.ToArray());
            // Awaiting only waits for the sheet to close; the choices are read from the controls
            // afterwards, and the awaited value is not examined.
            await task;

            var options = new ExportOptions();
            // Indices follow the order in which the view adds items: 0 is the UTC item and 1 the
            // Euro item. Anything else, including the Local item at 2 or no selection at -1, takes
            // the default string.
            switch (view.DateFormatComboBox.SelectedIndex)
            {
                case 0:
                    options.SetDateFormat(StringTable.GetString588());
                    break;
                case 1:
                    options.SetDateFormat(StringTable.GetString589());
                    break;
                default:
                    options.SetDateFormat(StringTable.GetDefaultString());
                    break;
            }
            // Row 1 is the in-focus entry, so the focus range is used only when it is selected; in
            // the format matrix, row 0 is Wide.
            options.SetUseFocusRange(view.SamplesToExportMatrix.SelectedRow == 1);
            options.SetUseWideFormat(view.ExportFormatMatrix.SelectedRow == 0);
            return options;
        }

        public class ExportOptions
        {
            bool includeHeaders;
            bool useFocusRange;
            bool useWideFormat;
            String dateFormat;

            public bool GetIncludeHeaders()
            {
                return includeHeaders;
            }
            public void SetIncludeHeaders(bool value)
            {
                includeHeaders = value;
            }
            public bool GetUseFocusRange()
            {
                return useFocusRange;
            }
            public void SetUseFocusRange(bool value)
            {
                useFocusRange = value;
            }
            public bool GetUseWideFormat()
            {
                return useWideFormat;
            }
            public void SetUseWideFormat(bool value)
            {
                useWideFormat = value;
            }
            public String GetDateFormat()
            {
                return dateFormat;
            }
            public void SetDateFormat(String value)
            {
                dateFormat = value;
            }
        }
    }
}

namespace PingPlotter.Mac
{
        using Strings = LocalizationResources.Strings;
        [Obfuscation (ApplyToMembers = true)]
        public class ExportAsTextSheetView : NSView
        {
            /// <summary>
            /// Flipped so that the y values in the constructor grow downward from the top edge.
            /// </summary>
            public override bool IsFlipped
            {
                get
                {
                    return true;
                }
            }

            NSComboBox dateFormatComboBox;
            public NSComboBox DateFormatComboBox
            {
                get
                {
                    return dateFormatComboBox;
                }
                set
                {
                    dateFormatComboBox = value;
                }
            }

            NSBox box1, box2;
            public NSBox Box1
            {
                get
                {
                    return box1;
                }
                set
                {
                    box1 = value;
                }
            }
            public NSBox Box2
            {
                get
                {
                    return box2;
                }
                set
                {
                    box2 = value;
                }
            }

            NSMatrix samplesToExportMatrix, exportFormatMatrix;
            public NSMatrix SamplesToExportMatrix
            {
                get
                {
                    return samplesToExportMatrix;
                }
                set
                {
                    samplesToExportMatrix = value;
                }
            }
            public NSMatrix ExportFormatMatrix
            {
                get
                {
                    return exportFormatMatrix;
                }
                set
                {
                    exportFormatMatrix = value;
                }
            }

            public ExportAsTextSheetView(SampleRange focusRange) : base()
            {
				Frame = new CGRect(0, 0, 400, 200);

				// prepare sample export options
				var exportDatesAsLabel = new ReadOnlyTextView2(StringTable.GetDefaultString()) { Value = "options: ", Frame = new CGRect(10, 14, 80, 20) };
				AddSubview(exportDatesAsLabel);

				DateFormatComboBox = new NSComboBox()
				{
					Editable = false,
				};
				DateFormatComboBox.Add(new[] {new NSString(Strings.ExportAsTextDialogOptionExportDatesUTC), 
					new NSString(Strings.ExportAsTextDialogOptionExportDatesEuro), 
					new NSString(Strings.ExportAsTextDialogOptionExportDatesLocal)});
				DateFormatComboBox.SelectItem(0);
				// The combo box starts 5 points right of the label and ends 10 points from the
				// view's right edge: with the label ending at 90 and a view width of 400, it sits
				// at x 95 and is 300 wide.
				DateFormatComboBox.Frame = new CGRect(exportDatesAsLabel.Frame.Right + 5, 7,
					Bounds.Width - exportDatesAsLabel.Frame.Right - 10, 26);
				AddSubview(DateFormatComboBox);

				var sampleSelectionMatrixCell = new NSButtonCell(
					new string('x', 500)); // X as proxy for width
				sampleSelectionMatrixCell.SetButtonType(NSButtonType.Radio);
				// The button cell serves as the prototype for a two-row, one-column radio matrix;
				// the matrix starts with an empty frame and is sized through the box it sits in.
				SamplesToExportMatrix = new NSMatrix(CGRect.Empty, NSMatrixMode.Radio, sampleSelectionMatrixCell, 2, 1);
				SamplesToExportMatrix.Cells[0].Title = Strings.ExportAsTextDialogAllSamples;
				SamplesToExportMatrix.Cells[1].Title = String.Format(Strings.ExportAsTextDialogInFocus, focusRange.GetDescription());
				// Selects row 1, column 0, which makes the in-focus samples the default.
				SamplesToExportMatrix.SelectCell(1, 0);
				Box1 = new NSBox()
				{
					Title = Strings.ExportAsTextDialogSamplesToExportHeader,
					BoxType = NSBoxType.NSBoxPrimary,
					ContentView = SamplesToExportMatrix,
					Frame = new CGRect(10, 40, Bounds.Width - 20, 70)
				};
				// Insets the matrix by 5 points on each side within the box.
				SamplesToExportMatrix.Frame = SamplesToExportMatrix.Frame.Inset(5, 5);
				AddSubview(Box1);


				// prepare wide export options
				ExportFormatMatrix = new NSMatrix(CGRect.Empty, NSMatrixMode.Radio, sampleSelectionMatrixCell, 2, 1);
				ExportFormatMatrix.Cells[0].Title = Strings.ExportAsTextDialogOptionWide;
				ExportFormatMatrix.Cells[1].Title = Strings.ExportAsTextDialogOptionLong;
				// Long format is the default.
				ExportFormatMatrix.SelectCell(1, 0);
				Box2 = new NSBox()
				{
					Title = Strings.ExportAsTextDialogExportFormatHeader,
					ContentView = ExportFormatMatrix,
					Frame = new CGRect(10, Box1.Frame.Bottom + 10, Bounds.Width - 20, 70)
				};
				ExportFormatMatrix.Frame = ExportFormatMatrix.Frame.Inset(5, 5);
				AddSubview(Box2);
            }
        }
}
