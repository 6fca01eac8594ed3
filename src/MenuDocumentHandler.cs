/*
 * Animates the mission documents. StartOpen opens them after three seconds, and Scroll flips one
 * page forward or back. Three lists of page objects are indexed by level, and only the entries for
 * the current spread are active. IsReady is false until an opening or a flip has settled, and
 * MainMenu hides its buttons meanwhile.
 */
namespace Metro2 {
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Random = UnityEngine.Random;

	public class MenuDocumentHandler : MonoBehaviour {
		[SerializeField] private Animator animator;
		[SerializeField] private AudioSource audioSource;
		[SerializeField] private AudioClip soundEffect;
		[SerializeField] private Text missionText;
		[SerializeField] private List<GameObject> secondPageElements;
		[SerializeField] private List<GameObject> thirdPageElements;
		[SerializeField] private List<GameObject> openPageElements;

		/// <summary>
		/// Set only by SetReady, one second after opening and half a second after a flip.
		/// </summary>
		public bool IsReady { get; private set; }

		/// <summary>
		/// The page index shown. It is kept separately from MainMenu's own counter.
		/// </summary>
		public int currentLevel { get; private set; }

		private void Start() {
			this.currentLevel = 0;
			this.IsReady = false;
			this.missionText.text = string.Empty;
			this.DisablePageElements();
		}

		public void StartOpen() {
			this.Invoke("OpenDocuments", 3.0f);
		}

		private void OpenDocuments() {
			this.animator.SetTrigger("Open");
			this.audioSource.pitch = Random.Range(0.9f, 1.1f);
			this.audioSource.PlayOneShot(this.soundEffect);
			// The first entry of each list is shown. Each needs a child named "Report" with a Text
			// when nothing is unlocked.
			this.thirdPageElements[0].SetActive(true);
			this.secondPageElements[0].SetActive(true);
			this.openPageElements[0].SetActive(true);
			if (PlayerPrefs.GetInt("UnlockedLevel", 0) == 0) {
				Text reportText = this.secondPageElements[0].transform.Find("Report").GetComponent<Text>();
				reportText.alignment = TextAnchor.MiddleCenter;
				reportText.fontSize = 40;
				reportText.text = "The mission details are unknown.";

				reportText = this.thirdPageElements[0].transform.Find("Report").GetComponent<Text>();
				reportText.alignment = TextAnchor.MiddleCenter;
				reportText.fontSize = 40;
				reportText.text = "The mission details are unknown.";

				reportText = this.openPageElements[0].transform.Find("Report").GetComponent<Text>();
				reportText.alignment = TextAnchor.MiddleCenter;
				reportText.fontSize = 40;
				reportText.text = "The mission details are unknown.";
			}

			// Mission numbers are one-based: level 0 shows "Mission 1".
			this.missionText.text = "Mission " + (this.currentLevel + 1);
			this.Invoke("SetReady", 1.0f);
		}

		private void SetReady() {
			this.IsReady = true;
		}

		private void DisablePageElements() {
			foreach (GameObject item in this.secondPageElements) {
				item.SetActive(false);
			}

			foreach (GameObject item in this.thirdPageElements) {
				item.SetActive(false);
			}

			foreach (GameObject item in this.openPageElements) {
				item.SetActive(false);
			}
		}

		public void Scroll(int level, int maxLevel) {
			// Only a step of exactly one, to an index inside secondPageElements, is accepted, and
			// only while ready. Any other call returns without changing currentLevel.
			// thirdPageElements and openPageElements need an entry for every accepted index.
			if (level == this.currentLevel || !this.IsReady || Mathf.Abs(this.currentLevel - level) != 1 || level < 0
				|| level >= this.secondPageElements.Count) {
				return;
			}

			this.IsReady = false;
			this.audioSource.pitch = Random.Range(0.9f, 1.1f);
			this.audioSource.PlayOneShot(this.soundEffect);
			this.DisablePageElements();
			if (level < this.currentLevel) {
				// Both directions show the same pair, the third page of the higher level and the
				// second page of the lower. Going back from 3 to 2 shows thirdPageElements[3] and
				// secondPageElements[2], as does going forward from 2 to 3.
				this.thirdPageElements[level + 1].SetActive(true);
				this.secondPageElements[level].SetActive(true);
				this.animator.SetTrigger("Previous");
				// Levels at or beyond maxLevel get a placeholder report.
				if (level >= maxLevel) {
					Text reportText = this.thirdPageElements[level].transform.Find("Report").GetComponent<Text>();
					reportText.alignment = TextAnchor.MiddleCenter;
					reportText.fontSize = 40;
					reportText.text = "The mission is still in progress.";
				}
			}
			else {
				this.thirdPageElements[level].SetActive(true);
				this.secondPageElements[level - 1].SetActive(true);
				this.animator.SetTrigger("Next");
				if (level >= maxLevel) {
					Text reportText = this.thirdPageElements[level].transform.Find("Report").GetComponent<Text>();
					reportText.alignment = TextAnchor.MiddleCenter;
					reportText.fontSize = 40;
					reportText.text = "The mission is still in progress.";
				}
			}

			this.currentLevel = level;
			this.missionText.text = "Mission " + (this.currentLevel + 1);
			this.openPageElements[level].SetActive(true);
			if (level >= maxLevel) {
				Text reportText = this.openPageElements[level].transform.Find("Report").GetComponent<Text>();
				reportText.alignment = TextAnchor.MiddleCenter;
				reportText.fontSize = 40;
				reportText.text = "The mission is still in progress.";
			}

			this.Invoke("SetReady", 0.5f);
		}
	}
}
