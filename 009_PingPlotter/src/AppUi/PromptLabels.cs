/*
 * Holds a primary and a secondary string with plain getters and setters and no other behavior.
 */
namespace AppUi {
	public class PromptLabels {

		private string primaryText;

		public string GetPrimaryText() {
			return primaryText;
		}

		public void SetPrimaryText(string value) {
			primaryText = value;
		}

		private string secondaryText;

		public string GetSecondaryText() {
			return secondaryText;
		}

		public void SetSecondaryText(string value) {
			secondaryText = value;
		}

	}
}
