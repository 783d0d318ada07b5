/*
 * Wraps each handler attached to a menu item's Activated event so that any exception it throws is
 * caught and shown in the shared exception dialog, not raised out of the click. A dictionary maps
 * each caller's handler to its wrapper, so removal detaches the same wrapped delegate.
 */
using System;
using System.Collections.Generic;
using AppKit;

namespace Ui
{
	public class ActivatableMenuItem : NSMenuItem
	{
		readonly Dictionary<EventHandler, EventHandler>
			handlers = new Dictionary
				<EventHandler,
					EventHandler>();

		public ActivatableMenuItem(string title)
			: base(title)
		{
		}

		public ActivatableMenuItem(string title, string charCode)
			: base(title,
				charCode)
		{
		}

		public ActivatableMenuItem()
		{
		}

		[System.Reflection.Obfuscation(
			Exclude = true)]
		public new event EventHandler Activated
		{
			add
			{
				// Adding a handler that is already present is ignored, so each one is wrapped and
				// subscribed once.
				if( !handlers.
					    TryGetValue(
						    value,
						    out
						    var
							    handler))
				{
					handler
						=
						delegate( object
							          sender,
						          EventArgs
							          args)
						{
							try
							{
								value.Invoke(
									sender,
									args);
							}
							catch( Exception
								ex)
							{
								ExceptionReporter.Current
									.ShowExceptionDialog(
										ex);
							}
						};

					handlers
						.Add(
							value,
							handler);
					base.Activated
						+= handler;
				}
			}
			remove
			{
				if( handlers.TryGetValue(
					    value,
					    out
					    var
						    handler))
				{
					base.Activated
						-= handler;
					handlers.Remove(
						value);
				}
			}
		}
	}
}
