/*
 * Serves as the shared base for graph views. It stores the owning container, the latency model and
 * the renderer that subclasses draw from, and it flips coordinates so y grows downward.
 */
using AppKit;

namespace Controls
{
    public class GraphViewBase : NSView
    {
        protected Events.HostLatencyTracker GraphModel;
        protected Assets.LatencyGraph GraphRenderer;
        protected TimeGraphContainerView Owner;

        public override bool IsFlipped => true;

        public GraphViewBase(TimeGraphContainerView owner, Events.HostLatencyTracker model, Assets.LatencyGraph renderer)
        {
            Owner = owner;
            GraphModel = model;
            GraphRenderer = renderer;
        }

        /// <summary>
        /// This constructor leaves the owner, model and renderer fields null.
        /// </summary>
        public GraphViewBase(System.IntPtr handle) : base(handle)
        {
        }
    }
}
