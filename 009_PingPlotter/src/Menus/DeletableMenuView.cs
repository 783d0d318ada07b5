using CoreGraphics;
using Foundation;

namespace Menus
{
	/// <summary>A menu item's view with a title, a detail on the right and a delete button shown while it is highlighted.</summary>
	public partial class DeletableMenuView
	{
		private const float _deleteButtonWidth = 20f;

		private NSMutableAttributedString _titleText;

		private CGSize _titleSize;

		private NSMutableAttributedString _detailText;

		private CGSize _detailSize;

		private PingPlotter.Mac.DeleteHoverButton _deleteButton;
	}
}
