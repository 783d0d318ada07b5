/*
 * Holds three integer counters and an integer array behind plain get and set methods, with no
 * checks on the values. The constructor zeroes the three counters but leaves the array null until
 * SetItems is called.
 */
namespace ErrorReporting {
    public class Counters {
        private int primary;
        private int secondary;
        private int tertiary;
        private int[] items;

        #region Properties

        public int GetPrimary() {
            return (this.primary);
        }

        public void SetPrimary(int f) {
            this.primary = f;
        }
        public int GetSecondary() {
            return (this.secondary);
        }

        public void SetSecondary(int f) {
            this.secondary = f;
        }
        public int GetTertiary() {
            return (this.tertiary);
        }

        public void SetTertiary(int f) {
            this.tertiary = f;
        }

        /// <summary>
        /// Returns the stored array itself, so changes a caller makes to its elements also change
        /// this object's contents.
        /// </summary>
        public int[] GetItems() {
            return (this.items);
        }

        public void SetItems(int[] f) {
            this.items = f;
        }
        
        #endregion

        /// <summary>
        /// The items array is not created here and stays null.
        /// </summary>
        public Counters() {
            this.SetPrimary(0);
            this.SetSecondary(0);
            this.SetTertiary(0);
        }

    }
}
