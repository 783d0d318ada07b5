using AppKit;

namespace Controls
{
    public class GraphViewBase : NSView
    {
        protected a.TimeGraphViewModel GraphModel;
        protected F.GraphBacking GraphRenderer;
        protected TimeGraphContainerView Owner;

        public override bool IsFlipped => true;

        public GraphViewBase(TimeGraphContainerView owner, a.TimeGraphViewModel model, F.GraphBacking renderer)
        {
            Owner = owner;
            GraphModel = model;
            GraphRenderer = renderer;
        }

        public GraphViewBase(System.IntPtr handle) : base(handle)
        {
        }
    }
}
