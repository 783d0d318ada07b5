using System;
using AppKit;
using AppUi;

namespace Ui
{
	/// <summary>
	/// A menu that tells its handlers when it is about to open, so they can bring its items up to date.
	/// </summary>
	public class ActionMenuItem : NSMenu
	{
		private readonly MenuOpenDelegate openDelegate = new MenuOpenDelegate();

		public ActionMenuItem(string title, Action willOpen)
			: base(title ?? string.Empty)
		{
			Delegate = openDelegate;
			if (willOpen != null)
			{
				openDelegate.AddOpenedHandler(willOpen);
			}
		}

		public void AddWillOpen(Action handler)
		{
			openDelegate.AddOpenedHandler(handler);
		}

		public void RemoveWillOpen(Action handler)
		{
			openDelegate.RemoveOpenedHandler(handler);
		}
	}
}
