using System;
using Remoting;
using Seldevel.Model;


namespace IcmpSockets {
    [ConstructClass (ConstructType.CacheFromAnywhere)]
    public class Comment : IComment {
        private long commentId;
        private DateTime date;
        private string text;
        private long objectId;
        public long CommentID { get { return commentId; } set { commentId = value; } }

        public DateTime Date { get { return date; } set { date = value; } }

        public string Text { get { return text; } set { text = value; } }

        /// <summary>Id of this comment's last change, as sent to the cloud.</summary>
        public long ObjectID { get { return objectId; } set { objectId = value; } }

        /// <summary>Id of this comment's row in the session's database.</summary>
        public int DbID { get; set; }

        public bool Acknowledged { get; set; }

        public Comment(DateTime date, string text) {
            this.Date = date;
            this.Text = text;
        }

        public Comment() {}
    }
}
