/*
 * Shows a modal license dialog and turns its outcome into a Task<LicenseResult> for callers to
 * await. The constructor subscribes to the window's status-mode and result events, and ShowAsync
 * shows the window and returns the task of the shared completion source. A page result, a status
 * selection, a confirmed close and a plain close all complete that source through TrySetResult, so
 * the first one wins and later ones are ignored.
 */
using System.Threading.Tasks;
using AppKit;
using Foundation;
using AppShell;
using Ui;

namespace Menus
{
	public abstract class LicenseDialogBase : PingPlotter.Mac.BetterModalController
	{
		protected bool skipConfirmation;

		protected bool completeOnStatus;

		protected DialogConfig GetWindow()
		{
			return (DialogConfig)(object)window;
		}

		protected TaskCompletionSource<LicenseResult> resultSource = new TaskCompletionSource<LicenseResult>();

		public LicenseDialogBase(string contentRoot, bool completeOnStatus, string startPage = "/index.html")
			: base(new DialogConfig(completeOnStatus, contentRoot, startPage, null))
		{
			this.completeOnStatus = completeOnStatus;
			GetWindow().AddStatusModeSelectedHandler(OnStatusModeSelected);
			GetWindow().AddResultHandler(OnResult);
		}

		public Task<LicenseResult> ShowAsync(bool skipConfirmation = false)
		{
			this.skipConfirmation = skipConfirmation;
			Show();
			return resultSource.Task;
		}

		/// <summary>
		/// Runs on every close. If nothing completed the task first, it resolves as Pending, so an
		/// awaiting caller still gets a result.
		/// </summary>
		public override void Closed()
		{
			var result = new LicenseResult();
			result.SetAction(ResultKind.Pending);
			resultSource.TrySetResult(result);
		}

		protected override bool WindowShouldClose(NSObject sender)
		{
			bool flag = CanClose;
			// The close prompt appears only when it is not skipped and the current license is
			// invalid. Confirming resolves the task as Failed, and declining keeps the window
			// open.
			if (!skipConfirmation && !AppDelegate.CurrentLicense().IsValid())
			{
				bool confirmed = LicenseManager.ShowCloseConfirmation();
				if (confirmed) {
					var result = new LicenseResult();
					result.SetAction(ResultKind.Failed);
					resultSource.TrySetResult(result);
				}
				else {
					flag = false;
				}
			}
			return flag;
		}

		private void OnStatusModeSelected(Seldevel.Licensing.LicenseStatusMode mode)
		{
			if (completeOnStatus)
			{
				var result = new LicenseResult();
				result.SetAction(ResultKind.Cancelled);
				result.SetStatus(mode);
				resultSource.TrySetResult(result);
				ForceClose();
			}
		}

		private void OnResult(LicenseResult result)
		{
			// A result whose action is still the default value is ignored, and the dialog stays
			// open.
			if (result.GetAction() != default(ResultKind))
			{
				resultSource.TrySetResult(result);
				ForceClose();
			}
		}
	}
}
