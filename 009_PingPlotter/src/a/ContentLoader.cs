using Caching;

namespace a
{
	/// <summary>
	/// What a scrollable HTML window shows: its background, its style sheet, and the page engine that gives it content.
	/// </summary>
	public class ContentLoader
	{
		/// <summary>Gives the page engine that shows the content at a path.</summary>
		public delegate Annotations.DomPageHost ContentCallback(string path);

		public static readonly Color2 BackgroundColor = Color2.FromRgba(255, 255, 255);

		private ContentCallback contentCallback;

		/// <summary>The style sheet the program's HTML windows share.</summary>
		public static string DefaultStyleSheet()
		{
			return ScreenResources.Resources.GetString(App.Platform.StringTable.bK(), true);
		}

		public void SetContentCallback(ContentCallback callback)
		{
			contentCallback = callback;
		}
	}
}
