/*
 * Hosts a WebView and exposes the window to page JavaScript, so script can call C# actions and
 * functions by name through four exported selectors. Callers register callbacks and placeholder
 * values first; LoadHtml then substitutes the placeholders and loads the markup. Every navigation
 * is filtered by URL scheme in OnDecidePolicyForNavigation.
 */
using System;
using AppKit;
using CoreGraphics;
using System.Linq;
using Foundation;
using App.Platform;
using AppShell;
using ObjCRuntime;
using System.Collections.Generic;
using WebKit;
namespace Controls
{
	public class ScriptWebWindow : NSWindow
	{
		/// <summary>
		/// Keys are bare placeholder names; LoadHtml wraps each one in the StringTable prefix and
		/// suffix before replacing it.
		/// </summary>
		private Dictionary<string, string> _replacements =
			new Dictionary<string, string>();

		private Dictionary<string, Action<IEnumerable<NSObject>>>
			_actions = new Dictionary<string, Action<IEnumerable<NSObject>>>();

		private Dictionary<string, Func<IEnumerable<NSObject>, NSObject>>
			_functions = new Dictionary<string, Func<IEnumerable<NSObject>, NSObject>>();

		private static readonly string[] ScriptableSelectors =
			new string[] {
				StringTable.InvokeSelectorName(), StringTable.InvokeWithArgsSelectorName(),
				StringTable.InvokeForResultSelectorName(), StringTable.InvokeForResultWithArgsSelectorName()
			};

		public static SelectionBlockingEditingDelegate EditingDelegate;

		private WebView _webView;


		public ScriptWebWindow(
			CGRect frame, string title = "",
				NSWindowStyle style = NSWindowStyle.Titled | NSWindowStyle.Closable)
				: base(
					frame,
					style,
					NSBackingStore.Buffered,
					false)
		{
			Title = title;
			_webView = new WebView(
					new CGRect(0, 0, frame.Size.Width + 50, frame.Size.Height),
				string.Empty,
				string.Empty);
			_webView.DecidePolicyForNavigation += OnDecidePolicyForNavigation;

			// Page script reaches this window under the StringTable name, and only the selectors
			// allowed by IsSelectorExcludedFromWebScript can be called on it.
			_webView.WindowScriptObject.SetValueForKey(
				this,
				new NSString(StringTable.ScriptObjectName()));

			_webView.EditingDelegate = EditingDelegate = new SelectionBlockingEditingDelegate();
			_webView.UIDelegate = new WebViewDefaultUiDelegate();
			ContentView.AddSubview(_webView);
		}

		/// <summary>
		/// Each path makes exactly one DecideUse or DecideIgnore on the token. Only the local
		/// scheme loads in the view; three external schemes open through NSWorkspace, and anything
		/// else is dropped.
		/// </summary>
		private void OnDecidePolicyForNavigation(object sender, WebNavigationPolicyEventArgs e)
		{
			if (e.OriginalUrl.Scheme == StringTable.LocalUrlScheme())
			{
				WebView.DecideUse(e.DecisionToken);
				return;
			}
			if (e.OriginalUrl.Scheme == StringTable.ExternalUrlScheme1() ||
				e.OriginalUrl.Scheme == StringTable.ExternalUrlScheme2() ||
				e.OriginalUrl.Scheme == StringTable.ExternalUrlScheme3())
			{
				WebView.DecideIgnore(e.DecisionToken);
				NSWorkspace.SharedWorkspace.OpenUrl(e.OriginalUrl);
				return;
			}
			if (e.OriginalUrl.Scheme == StringTable.CommandUrlScheme())
			{
				// Command URLs are always ignored after they are handled, so the page stays put;
				// an unknown host does nothing.
				if (e.OriginalUrl.Host == StringTable.CloseCommandHost())
				{
					Close();
				}
				else if (e.OriginalUrl.Host == StringTable.DebugInfoCommandHost())
				{
					ShowDebugInfo();
				}
				WebView.DecideIgnore(e.DecisionToken);
				return;
			}
			WebView.DecideIgnore(e.DecisionToken);
		}

		private void ShowDebugInfo()
		{
			string debugInfo = string.Empty;
			// Builds the header plus the hardware UUID, then the license debug lines joined by
			// newlines. Trim then strips '=' and '\n' characters from both ends of the whole text.
			debugInfo = StringTable.DebugInfoHeader() + SystemInfoReport.GetHardwareUuid();
			debugInfo += string.Join(Environment.NewLine, AppDelegate.LicenseService().GetDebugInfo(true, true));
			debugInfo = debugInfo.Trim(new char[] { '=', '\n' }) ;

			AlertDialog.ShowTitledMessage(
				StringTable.DebugInfoTitle(),
				debugInfo,
				NSAlertStyle.Informational);
		}

		public void LoadUrl(string url)
		{
			var nsurlrequest =
				new NSUrlRequest(new NSUrl(url));
			_webView.MainFrame.LoadRequest(nsurlrequest);
		}

		public void LoadHtml(string html)
		{
			foreach (var kvp in _replacements)
			{
				html = html.Replace(
					StringTable.PlaceholderPrefix() + kvp.Key + StringTable.PlaceholderSuffix(), kvp.Value);
			}
			_webView.MainFrame.LoadHtmlString(html, null);
		}

		public override bool CanBecomeKeyWindow
		{
			get
			{
				return true;
			}
		}

		public override bool PerformKeyEquivalent(NSEvent theEvent)
		{
			return true;
		}

		[Foundation.Export("isSelectorExcludedFromWebScript:")]
		public static bool IsSelectorExcludedFromWebScript(Selector selector)
		{
			// Returns true, meaning hidden from script, for any selector name not in
			// ScriptableSelectors.
			return !ScriptableSelectors.Contains(selector.Name);
		}

		[Foundation.Export("invoke:")]
		public void InvokeHandler(NSString name)
		{
			// An unregistered name throws KeyNotFoundException from the dictionary indexer. Calls
			// without args receive an empty list.
			_actions[(string)name](new List<NSObject>());
		}

		[Foundation.Export("invoke:withArgs:")]
		public void InvokeHandlerWithArgs(NSString name, WebScriptObject scriptArgs)
		{
			var args = GetScriptArguments(scriptArgs);
			_actions[(string)name](args);
		}

		[Foundation.Export("invokeForResult:")]
		public NSObject InvokeForResult(NSString name)
		{
			return _functions[(string)name](new List<NSObject>());
		}

		[Foundation.Export("invokeForResult:withArgs:")]
		public NSObject InvokeForResultWithArgs(NSString name, WebScriptObject scriptArgs)
		{
			var args = GetScriptArguments(scriptArgs);
			return _functions[(string)name](args);
		}

		/// <summary>
		/// Reads elements by index from 0 until it meets one whose description matches the
		/// undefined marker. For example, a two-element array reads indexes 0, 1 and 2 and returns
		/// the first two.
		/// </summary>
		IEnumerable<NSObject> GetScriptArguments(WebScriptObject scriptArgs)
		{
			List<NSObject> result = new List<NSObject>();
			int index = 0;
			while (true)
			{
				var value = scriptArgs.WebScriptValueAtIndex(index++);
				if (value.Description == StringTable.UndefinedValueDescription())
				{
					break;
				}
				result.Add(value);
			}
			return result;
		}

		public void RegisterAction(string name, Action action)
		{
			// Wraps the parameterless action so it fits the argument-taking dictionary; Add throws
			// if the name is already registered.
			_actions.Add(name, a => action());
		}

		public void RegisterAction(string name, Action<IEnumerable<NSObject>> action)
		{
			_actions.Add(name, action);
		}

		public void RegisterFunction(string name, Func<IEnumerable<NSObject>, NSObject> function)
		{
			_functions.Add(name, function);
		}

		public void SetReplacement(string key, string value)
		{
			// An existing key is overwritten. A null value becomes an empty string, so its
			// placeholder is removed from the text.
			_replacements[key] = value ?? string.Empty;
		}
	}
}
