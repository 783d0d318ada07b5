/*
 * Delegate signatures for comment actions, mapping a grid row to an integer, messages, and
 * progress reports.
 */
using Seldevel.Controller;
using Seldevel.Model;

namespace Controls
{
	public delegate void CommentActionHandler(ICollector collector, IComment comment, CommentAction action);

	public delegate int ItemComparer(GridRowView row);

	public delegate void MessageHandler(string message);

	public delegate void ProgressHandler(string message, int progress);
}
