namespace Ui
{
	/// <summary>The base of the views that host a rendered HTML page and its controls (HtmlScrollView).</summary>
	public abstract class HostBase
	{
	}
}
