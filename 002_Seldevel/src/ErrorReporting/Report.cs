/*
 * Holds a report's text, alternate text, caption and level, plus written and skipped tallies and
 * two lists of shorts. Values are stored through plain get and set methods with no checks. FillTo
 * is the only logic: it pads the main list with a value and counts each added entry in the written
 * tally. Text and alternate text start empty, while the caption and both lists start null.
 */
using System.Collections.Generic;
using System.Security.Cryptography; 

namespace ErrorReporting {
    public class Report {
        private string text = string.Empty;
        private string caption;
        private int level;
        private int written;
        private int skipped;
        /// <summary>
        /// Neither list is created here, so SetShorts must be called before FillTo.
        /// </summary>
        private List<short> shorts;
        private List<short> altShorts;
        private string altText = string.Empty;

        #region Properties

        public string GetText() {
            return (this.text);
        }

        public void SetText(string f) {
            this.text = f;
        }
        public string GetAltText() {
            return (this.altText);
        }

        public void SetAltText(string f) {
            this.altText = f;
        }
        public string GetCaption() {
            return (this.caption);
        }

        public void SetCaption(string f) {
            this.caption = f;
        }
        public int GetLevel() {
            return (this.level);
        }

        public void SetLevel(int f) {
            this.level = f;
        }
        public int GetWritten() {
            return (this.written);
        }

        public void SetWritten(int f) {
            this.written = f;
        }
        public int GetSkipped() {
            return (this.skipped);
        }

        public void SetSkipped(int f) {
            this.skipped = f;
        }

        public List<short> GetShorts() {
            return (this.shorts);
        }

        public void SetShorts(List<short> f) {
            this.shorts = f;
        }

        public List<short> GetAltShorts() {
            return (this.altShorts);
        }

        public void SetAltShorts(List<short> f) {
            this.altShorts = f;
        }
        
        #endregion

        /// <summary>
        /// Appends g until the list count plus the skipped count reaches f, adding one to written
        /// for each entry. With 3 entries, 2 skipped and f of 7, two copies of g are added and
        /// written rises by 2. If the sum already equals or exceeds f, nothing changes. Calling it
        /// before SetShorts throws a NullReferenceException on Count.
        /// </summary>
        public void FillTo(int f, short g) {
            while (this.GetShorts().Count + this.GetSkipped() < f) {
                this.GetShorts().Add(g);
                int h = this.GetWritten();
                this.SetWritten(h + 1);
            }
        }
    }
}
