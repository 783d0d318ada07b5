/*
 * A mutable key/value pair of strings, set through the constructor or the setters, with no checks
 * for null or empty values.
 */
namespace ErrorReporting {
    public class NamedValue {
        private string key;

        public string GetKey() => this.key;

        public void SetKey(string key) => this.key = key;

        private string value;

        public string GetValue() => this.value;

        public void SetValue(string value) => this.value = value;

        public NamedValue(string key, string value) {
            this.SetKey(key);
            this.SetValue(value);
        }

    }
}
