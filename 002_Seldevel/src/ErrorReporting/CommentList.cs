using System;
using System.Collections.Generic;
using System.Linq;
using IcmpSockets;

namespace ErrorReporting
{
	/// <summary>
	/// The comments of a trace, one per comment id.
	/// </summary>
	public class CommentList : List<Comment>
	{
		public long NextGroupId()
		{
			return Count == 0 ? 1 : this.Max(comment => comment.CommentID) + 1;
		}

		/// <summary>
		/// The comment with this time and text, added with a new comment id when there is none.
		/// </summary>
		public Comment FindOrAdd(DateTime date, string text)
		{
			Comment comment = Find(item => item.Date == date && item.Text == text);
			if (comment == null)
			{
				comment = new Comment(date, text) { CommentID = NextGroupId() };
				Add(comment);
			}

			return comment;
		}
	}
}
