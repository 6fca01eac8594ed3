/*
 * Marks an object as a selectable menu entry. MainMenu looks it up by itemName and toggles its
 * highlight through SetSelection. On Daydream, items flagged disabledOnDaydream stay unselected
 * and their highlight is left as it was.
 */
namespace Metro2 {
	using UnityEngine;

	public class MenuItem : MonoBehaviour {
		public string itemName;
		public GameObject highlight;
		public bool disabledOnDaydream;
		public bool selected { get; private set; }

		private void Start() {
			if (this.highlight != null) {
				this.highlight.SetActive(false);
			}

			this.selected = false;
		}

		public void SetSelection(bool selected) {
			if (PlatformSettings.instance.platform == Platform.Daydream && this.disabledOnDaydream) {
				this.selected = false;
				return;
			}

			this.selected = selected;
			if (this.highlight != null) {
				this.highlight.SetActive(selected);
			}
		}
	}
}
