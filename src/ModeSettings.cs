/*
 * Shows and toggles the stored movement mode. Mode 0 reads "MODE-NORMAL" and any other value
 * "MODE-COMFORT". Init refreshes the label on each enable. ChangeSettings, sent by MainMenu, flips
 * 0 and 1 and saves. A stored 2 becomes 0.
 */
namespace Metro2 {
	using UnityEngine;
	using UnityEngine.UI;

	public class ModeSettings : MonoBehaviour {
		[SerializeField] private Text text;

		private void OnEnable() {
			this.Init();
		}

		public void Init() {
			int settingsValue = PlayerPrefs.GetInt("Mode", 0);
			if (settingsValue == 0) {
				this.text.text = "MODE-NORMAL";
			}
			else {
				this.text.text = "MODE-COMFORT";
			}
		}

		public void ChangeSettings() {
			int settingsValue = PlayerPrefs.GetInt("Mode", 0);
			settingsValue = settingsValue == 0 ? 1 : 0;
			if (settingsValue == 0) {
				this.text.text = "MODE-NORMAL";
			}
			else {
				this.text.text = "MODE-COMFORT";
			}

			PlayerPrefs.SetInt("Mode", settingsValue);
			PlayerPrefs.Save();
		}
	}
}
