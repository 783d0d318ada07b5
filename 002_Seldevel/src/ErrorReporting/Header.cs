/*
 * Holds a title, a rank and an index behind plain get and set methods, with no checks on the
 * values. The constructor starts with an empty title, a rank of 0 and an index of -1.
 */
namespace ErrorReporting {
    public class Header {
        private string title;
        private int rank;
        private int index;

        #region Properties

        public string GetTitle() {
            return (this.title);
        }

        public void SetTitle(string f) {
            this.title = f;
        }

        public int GetRank() {
            return (this.rank);
        }

        public void SetRank(int f) {
            this.rank = f;
        }

        public int GetIndex() {
            return (this.index);
        }

        public void SetIndex(int f) {
            this.index = f;
        }

        #endregion

        /// <summary>
        /// The index starts at -1, not 0, so a new header never shares index 0 with a header that
        /// has been given that index.
        /// </summary>
        public Header() {
            this.SetTitle(string.Empty);
            this.SetRank(0);
            this.SetIndex(-1);
        }
    }
}
