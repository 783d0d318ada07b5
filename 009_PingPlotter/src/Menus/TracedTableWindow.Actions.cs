/*
 * Menu handlers for a trace window that switch the view model's persistence mode, close the
 * window, or reopen the trace target. Menu-driven mode changes pass the async call and the
 * exception dialog to ScanCommandRunner.A, while the async handlers catch their own errors and
 * show them against Window.
 */
using System;
using a;
using Ui;
using Seldevel.Persistence;
using ScanCommandRunner = A.ScanCommandRunner;

namespace Menus
{
    public partial class TraceWindowController
	{
		#region Menu Item Actions

		private void KeepHistoryOnlyMenuItem_Activated(object sender, EventArgs e)
		{
			ScanCommandRunner.A(
				ViewModel.SetPersistenceModeAsync(SessionPersistenceMode.PersistLocally),
				ExceptionReporter.Current.ShowExceptionDialog
			);
		}

		private void ClearHistoryMenuItem_Activated(object sender, EventArgs e)
		{
			ScanCommandRunner.A(
				ViewModel.SetPersistenceModeAsync(SessionPersistenceMode.AdHoc),
				ExceptionReporter.Current.ShowExceptionDialog
			);
		}

		private void CloseTabMenuItem_Activated(object sender, EventArgs e)
		{
			try
			{
				Session();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Current
					.ShowExceptionDialog(ex);
			}

			// Close still runs when Session() throws, because the exception is caught and reported
			// first.
			Close();
		}

		private void DiscardAndCloseMenuItem_Activated(object sender, EventArgs e)
		{
			// The collector is detached before the view model is disposed.
			ViewModel.DetachCollector(false);
			((Events.SessionBase)ViewModel).Dispose();
			Close();
		}

		protected override void HandleMenuAction(object sender, EventArgs e)
		{
			try
			{
				Session();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Current
					.ShowExceptionDialog(ex);
			}

			Close();
		}

		protected override async void HandleMenuCommand(object sender, EventArgs e)
		{
			try
			{
				GridTableView()
					.Reset();
				// The mode is read before reopening so it can be reapplied to the new session
				// afterwards.
				SessionPersistenceMode? persistenceMode = await ViewModel.GetPersistenceModeAsync();
				if (ViewModel.GetOriginalTarget() == null)
				{
					// The grid has already been reset by this point, so it stays empty.
					return;
				}

				await OpenTraceTargetAsync(
					ViewModel.GetCollector()
						.GetOriginalTargetWithAlias(),
					false
				);

				// The mode is reapplied only when one was read and a collector exists.
				if (persistenceMode.HasValue && ViewModel.HasCollector)
				{
					await ViewModel.SetPersistenceModeAsync(persistenceMode.Value);
				}
			}
			catch (Exception ex)
			{
				ExceptionReporter.Current
					.ShowException(
						ex,
						false,
						Window,
						null,
						null
					);
			}
		}

		private async void OnViewActivated()
		{
			try
			{
				SessionPersistenceMode? persistenceMode = await ViewModel.GetPersistenceModeAsync();
				// Toggle: PersistLocally becomes AdHoc; AdHoc or null becomes PersistLocally.
				if (persistenceMode == SessionPersistenceMode.PersistLocally)
				{
					await ViewModel.SetPersistenceModeAsync(SessionPersistenceMode.AdHoc);
				}
				else
				{
					await ViewModel.SetPersistenceModeAsync(SessionPersistenceMode.PersistLocally);
				}
			}
			catch (Exception ex)
			{
				ExceptionReporter.Current
					.ShowException(ex, false, Window, null, null);
			}
		}

		#endregion
	}
}
