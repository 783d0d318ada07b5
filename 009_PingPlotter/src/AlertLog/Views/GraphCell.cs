using System;

using AppKit;
using CoreGraphics;

using Seldevel.Model;

using Controls;
using a;
using c;
using F;

namespace AlertLog.Views
{
    public class GraphCell : GridTextCell
    {
        private GraphRenderer renderer;
        public override bool IsFlipped => true;

        private GridType gridType;

        public new GraphRenderer GetColumn() => renderer;
        private void SetRenderer(GraphRenderer value) => renderer = value;

        private ThemeColors.StrokePaint GetStrokePaint() => ThemeColors.h(AppearanceMonitor.GetAppearanceState());

        private ThemeColors.FillPaint GetFillPaint() => ThemeColors.c(AppearanceMonitor.GetAppearanceState());

        public GraphCell(
            GridType grid
            ,GridRowView row
            ,ColumnDef def
        ) : base(row, def)
        {
            gridType = grid;

            SetRenderer(new GraphRenderer(HandleIconImageChanged));

            CGSize size = new CGSize(0, (nfloat)18f);
            MinSize = size;
            MaxSize = size;
        }

        public override void UpdateRow(TraceRow subject)
        {
            base.UpdateRow(subject);
            GetColumn().a(subject.N());
            GetColumn().A(subject.m());
            GetColumn().C(subject.L());
            GetColumn().B(subject.l());
            GetColumn().b(subject.f());
            GetColumn().B(subject.F());
            GetColumn().a(subject.E());
            GetColumn().A(subject.e());
            GetColumn().A(subject.DO);
            GetColumn().a(subject.Do);
            GetColumn().c(subject.o());
            GetColumn().A((long)subject.g());
            GetColumn().A(subject.I());
        }

        public override void DrawRect(CGRect rect)
        {
            CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
            context.SetFillColor(NSColor.Clear.CGColor);
            context.FillRect(rect);
            var managedRealHeightWTF = rect;
            managedRealHeightWTF.Height = (nfloat)18f;
            GetColumn().A(gridType == GridType.SingleTarget, context, managedRealHeightWTF, rowView.DisplayOptions, GetStrokePaint(), GetFillPaint());
        }

        private void HandleIconImageChanged()
        {
            NeedsDisplay = true;
        }
    }
}
