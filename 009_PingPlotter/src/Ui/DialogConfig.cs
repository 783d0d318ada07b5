using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using LiteHtmlSharp.Mac;
using Seldevel.Licensing;

namespace Ui
{
	/// <summary>
	/// The window of an HTML dialog (the licence dialogs, About): the screen resources' page under its content root,
	/// shown by an HtmlWindowHost. The page's app links (pingplotter://name) go first to the command handlers; a link
	/// naming a licence mode selects that mode, one naming a result (succeeded, cancelled, failed, closed) ends the
	/// dialog with it.
	/// </summary>
	public class DialogConfig : NSWindow
	{
		/// <summary>How a licence in use on more machines than it allows is validated again: as it is, with the
		/// licence's own override, or overriding.</summary>
		public enum OverrideMode
		{
			None,
			Licensed,
			Forced
		}

		private readonly HtmlWindowHost host;

		private Action<LicenseStatusMode> statusModeSelected;

		private Action<LicenseResult> resultSelected;

		/// <summary>An app link was clicked; a handler that handles it returns true.</summary>
		public event Func<string, bool> CommandClicked;

		/// <summary>The user asked to close the window.</summary>
		public event Action CloseRequested;

		public LiteHtmlNSView LiteHtmlView { get; }

		public bool CompleteOnStatus { get; }

		public DialogConfig(bool completeOnStatus, string contentRoot, string startPage, Dictionary<string, object> customValues)
			: base(new CGRect(0, 0, 480, 360), NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false)
		{
			CompleteOnStatus = completeOnStatus;
			LiteHtmlView = new LiteHtmlNSView(new CGRect(0, 0, 480, 360), HtmlWindowHost.DefaultStyleSheet);
			ContentView = LiteHtmlView;
			host = new HtmlWindowHost(this, LiteHtmlView, contentRoot, startPage, customValues);
			host.HostRequested += OnHostRequested;
		}

		public void AddStatusModeSelectedHandler(Action<LicenseStatusMode> handler)
		{
			statusModeSelected += handler;
		}

		public void AddResultHandler(Action<LicenseResult> handler)
		{
			resultSelected += handler;
		}

		public override void PerformClose(NSObject sender)
		{
			CloseRequested?.Invoke();
			base.PerformClose(sender);
		}

		private void OnHostRequested(string name)
		{
			if (CommandClicked != null)
			{
				foreach (Func<string, bool> handler in CommandClicked.GetInvocationList())
				{
					if (handler(name))
					{
						return;
					}
				}
			}
			if (Enum.TryParse(name, true, out LicenseStatusMode mode))
			{
				statusModeSelected?.Invoke(mode);
			}
			else if (Enum.TryParse(name, true, out ResultKind kind))
			{
				var result = new LicenseResult();
				result.SetAction(kind);
				resultSelected?.Invoke(result);
			}
		}
	}
}
