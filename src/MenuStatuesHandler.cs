/*
 * Hides menu statues for unwatched videos. Each statue is hidden only while its PlayerPrefs string
 * equals "False", which is also the default for a missing key. The catapult is never hidden here.
 */
namespace Metro2 {
	using UnityEngine;

	public class MenuStatuesHandler : MonoBehaviour {
		[SerializeField] private GameObject catapult;
		[SerializeField] private GameObject kollie;
		[SerializeField] private GameObject spider;
		[SerializeField] private GameObject dog;
		[SerializeField] private GameObject duck;

		private void Start() {
			if (PlayerPrefs.GetString("level1_video", bool.FalseString) == bool.FalseString) {
				this.duck.SetActive(false);
			}

			if (PlayerPrefs.GetString("level2_video", bool.FalseString) == bool.FalseString) {
				this.dog.SetActive(false);
			}

			if (PlayerPrefs.GetString("level6_video", bool.FalseString) == bool.FalseString) {
				this.kollie.SetActive(false);
			}

			if (PlayerPrefs.GetString("level9_video", bool.FalseString) == bool.FalseString) {
				this.spider.SetActive(false);
			}
		}
	}
}
