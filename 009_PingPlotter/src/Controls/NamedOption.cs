/*
 * Holds a label and an enabled flag; ToString returns the label, so list controls show it.
 */
namespace Controls {
	public class NamedOption {
		private string label;
		private bool enabled;

		public string Label { get => label; set => label = value; }
		public bool Enabled { get => enabled; set => enabled = value; }
		public override string ToString() => Label;
	}
}
