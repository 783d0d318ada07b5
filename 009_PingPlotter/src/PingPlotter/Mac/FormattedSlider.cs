/*
 * A slider that reports its value continuously while dragged and uses flipped, top-left
 * coordinates. It carries two flags, UpdateView and ResetPending, which both start true and are
 * only stored here.
 */
using System.Reflection;

namespace PingPlotter.Mac
{
	[ObfuscationAttribute ( ApplyToMembers = true )]
	public class FormattedSlider : AppKit.NSSlider
	{
		public FormattedSlider ( CoreGraphics.CGRect rect ) : base ( rect ) => Init ();

		public FormattedSlider () => Init ();

        public override bool IsFlipped => true;

        private void Init () { Continuous = true; }

		bool updateView = true;
		public bool UpdateView { get { return updateView; } set { updateView = value; } }
		
		bool resetPending = true;
		public bool ResetPending { get { return resetPending; } set { resetPending = value; } }
	}
}
