/*
 * Toggles an open page. Interact flips the animator's "Open" bool and returns the new state.
 * Update swaps objects: in the layer-0 state "Base", the page is hidden and the second and third
 * pages are shown, and in any other state the reverse. Comparing with activeInHierarchy means
 * SetActive runs only on a change.
 */
namespace Metro2 {
	using UnityEngine;

	public class OpenPageHandler : MonoBehaviour {
		public Animator animator;
		public GameObject page;
		public GameObject secondPage;
		public GameObject thirdPage;
		public bool currentState { get; private set; }

		private void Start() {
			this.page.SetActive(false);
		}

		private void Update() {
			AnimatorStateInfo stateInfo = this.animator.GetCurrentAnimatorStateInfo(0);
			if (this.page.activeInHierarchy && stateInfo.IsName("Base")) {
				this.page.SetActive(false);
				this.secondPage.SetActive(true);
				this.thirdPage.SetActive(true);
			}
			else if (!this.page.activeInHierarchy && !stateInfo.IsName("Base")) {
				this.page.SetActive(true);
				this.secondPage.SetActive(false);
				this.thirdPage.SetActive(false);
			}
		}

		public bool Interact() {
			bool open = !this.animator.GetBool("Open");
			this.animator.SetBool("Open", open);
			this.currentState = open;
			return open;
		}
	}
}
