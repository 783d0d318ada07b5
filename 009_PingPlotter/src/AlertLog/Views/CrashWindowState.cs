using System.Threading.Tasks;
using AppKit;
using Seldevel.ExceptionManagement;

namespace AlertLog.Views
{
	/// <summary>Represents a bundle of exception settings used to present a dialog to the exception modally.</summary>
	public class CrashWindowState
	{
		/// <summary>The exception information.</summary>
		private ExceptionBundle exceptionBundle;

		/// <summary>The NSWindow that the modal will appear on.</summary>
		private NSWindow window;

		/// <summary>The task completion source controling execution of the dialogs modal loop.</summary>
		private TaskCompletionSource<bool> completion;

		/// <summary>
		///     If set to true, the modal will be hidden as soon as it's returned the response but before it's been continued.
		/// </summary>
		private bool isDismissed;

		/// <summary>The response to the query given.</summary>
		private int? response;

		/// <summary>Initializes a new instance of the <see cref="CrashWindowState" /> class.</summary>
		public CrashWindowState()
		{
		}

		/// <summary>Gets the ExceptionBundle.</summary>
		public ExceptionBundle ExceptionBundle()
		{
			// Nothing here is validated, and the constructor sets nothing, so every field reads as
			// null or false until its setter runs.
			return exceptionBundle;
		}

		/// <summary>Sets the ExceptionBundle.</summary>
		public void SetExceptionBundle(ExceptionBundle value)
		{
			exceptionBundle = value;
		}

		/// <summary>Gets the NSWindow.</summary>
		public NSWindow Window()
		{
			return window;
		}

		/// <summary>Sets the NSWindow.</summary>
		public void SetWindow(NSWindow value)
		{
			window = value;
		}

		/// <summary>Gets the TaskCompletionSource.</summary>
		public TaskCompletionSource<bool> Completion()
		{
			return completion;
		}

		/// <summary>Sets the TaskCompletionSource.</summary>
		public void SetCompletion(TaskCompletionSource<bool> value)
		{
			// This class never completes the task itself; whoever supplies the source must set its
			// result to end the modal loop.
			completion = value;
		}

		/// <summary>Gets if the exception should be resolved immediately.</summary>
		public bool IsDismissed()
		{
			return isDismissed;
		}

		/// <summary>Sets if the exception should be resolved immediately.</summary>
		public void SetIsDismissed(bool value)
		{
			isDismissed = value;
		}

		/// <summary>Gets the user's response to the question.</summary>
		public int? Response()
		{
			return response;
		}

		/// <summary>Sets the user's response to the question.</summary>
		public void SetResponse(int? value)
		{
			// Null means no response has been recorded yet, which is distinct from a response of
			// 0.
			response = value;
		}
	}
}
