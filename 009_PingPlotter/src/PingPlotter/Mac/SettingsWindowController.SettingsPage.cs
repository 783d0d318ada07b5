using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using AppShell;
using ScreenService;
using static App.Platform.StringTable;

namespace PingPlotter.Mac
{
	public partial class SettingsWindowController
	{
		/// <summary>
		/// Shows the outline item's settings page: the page of its template from the screen server, over the settings
		/// being edited (for a named configuration, the page is told its ID). The page's actions (runAction) change
		/// them through the screen server; Save keeps them. A packet type page, when first shown, has the
		/// configuration's ping-specific settings filled from its packet type.
		/// </summary>
		private void LoadSettingsPage(SettingsOutlineItem item)
		{
			bool shownBefore = item == _context;
			_context = item;
			IDictionary<string, object> parameters = new ExpandoObject();
			if (item.NamedConfigServerRoot != null)
			{
				parameters[ConfigIDParameter()] = SelectConfiguration();
				if (item.MergePacketType && !shownBefore)
					_viewModel.SetInitialPingType();
			}

			var page = AppDelegate.ScreenService().GetPage(new ScreenRequest
			{
				Page = Path.Combine(SettingsHtml(), item.TemplateName),
				EditableSettings = _viewModel.Settings,
				RequestParams = (ExpandoObject)parameters
			});

			_scriptedPage.Refresh();
			_scriptedPage.GetDocument().Add(EditableSettingsKey(), _viewModel.Settings);
			_scriptedPage.GetDocument().Add(CachedString854(), new System.Action<string, ExpandoObject>(RunSettingsAction));
			_scriptedPage.NavigateTo(page.HTML);
		}

		/// <summary>
		/// Runs a page's action on the settings being edited; what the action changed is what is edited from then on.
		/// </summary>
		private void RunSettingsAction(string action, ExpandoObject parameters)
		{
			string pingType = _viewModel.GetPingType();
			var result = AppDelegate.ScreenService().DoAction(new ScreenRequest
			{
				Page = action,
				EditableSettings = _viewModel.Settings,
				RequestParams = parameters
			});
			_viewModel.Settings = result.EditableSettings;
			if (_context?.NamedConfigServerRoot != null)
			{
				SelectConfiguration();
				if (_context.MergePacketType && _viewModel.GetPingType() != pingType)
					_viewModel.SetPingType(_viewModel.GetPingType());
			}
		}

		/// <summary>
		/// The configuration of the page shown becomes the view model's current one, found by its ID in the settings
		/// being edited (a page's action over the engine service's connection hands back new ones); its ID.
		/// </summary>
		private string SelectConfiguration()
		{
			string id = _context.NamedConfigServerRoot[GetString710()].ValueStr;
			_viewModel.CurrentConfigMeta = _viewModel.SearchConfigForID(PingConfigsName(), id);
			return id;
		}

		/// <summary>
		/// A menu's delegate that runs its action as the menu opens.
		/// </summary>
		private class MenuWillOpenDelegate : AppKit.NSMenuDelegate
		{
			private readonly System.Action _willOpen;

			public MenuWillOpenDelegate(System.Action willOpen)
			{
				_willOpen = willOpen;
			}

			public override void MenuWillOpen(AppKit.NSMenu menu)
			{
				_willOpen();
			}
		}
	}
}
