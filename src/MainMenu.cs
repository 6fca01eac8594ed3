/*
 * Runs a VR main menu. Each frame it refreshes the navigation buttons, picks the active input (a
 * GearVR tracked remote, head gaze with a crosshair, or a Daydream controller), raycasts from that
 * input to highlight a MenuItem, and turns a button press into an action chosen by the item's
 * itemName. Level browsing keeps currentLevel in step with MenuDocumentHandler.Scroll, and the
 * buttons are shown only while that handler reports IsReady. Choosing Play fades the screen, then
 * loads the scene asynchronously while the listener volume fades out. Mode, difficulty and the
 * first-start flag are kept in PlayerPrefs.
 */
namespace Metro2 {
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Metro2.Controller;
	using Metro2.Player;
	using UnityEngine;
	using UnityEngine.SceneManagement;

	public class MainMenu : MonoBehaviour {
		/// <summary>
		/// When alphaVersion is set, the reachable levels are capped at this count. With 3,
		/// maxLevel is clamped to index 2.
		/// </summary>
		[SerializeField] private int alphaLevelCount = 3;
		[SerializeField] private bool alphaVersion;
		[SerializeField] private bool clearPlayerPrefs;
		[SerializeField] private GameObject alphaMsg;
		[SerializeField] private AudioSource audioSource;
		[SerializeField] private AudioClip menuSelectSound;
		[SerializeField] private GameObject crosshair;
		[SerializeField] private GameObject previousButton;
		[SerializeField] private GameObject nextButton;
		[SerializeField] private GameObject playButton;
		[SerializeField] private MenuMotioncontrol leftController;
		[SerializeField] private MenuMotioncontrol rightController;
		[SerializeField] private GameObject daydreamController;
		[SerializeField] private GameObject daydreamMessage;
		[SerializeField] private GameObject daydreamPointer;
		[SerializeField] private MenuDocumentHandler menuDocumentHandler;
		[SerializeField] private ProjectorHandler projectorHandler;
		[SerializeField] private Animator missionAnimator;
		[SerializeField] private OpenPageHandler openPage;
		[SerializeField] private GameObject mainMenu;
		[SerializeField] private GameObject modeMenu;
		[SerializeField] private GameObject diffMenu;
		/// <summary>
		/// Scene names indexed by currentLevel. Play loads levelList[currentLevel].
		/// </summary>
		[SerializeField] private List<string> levelList;
		/// <summary>
		/// Filled once in Start. FindObjectsOfType skips inactive objects, so items created or
		/// activated later are never highlighted or clicked.
		/// </summary>
		private List<MenuItem> menuItems;
		private string nextScene;
		/// <summary>
		/// A Time.time value. Until it passes, UpdatePointer selects nothing, so clicks find no
		/// item. Most actions set it one second ahead.
		/// </summary>
		private float menuItemCooldown;
		/// <summary>
		/// Remembers the last input that was set up, so UpdateController reconfigures objects and
		/// recenters only when the connected input changes.
		/// </summary>
		private ControllerType currentController;
		/// <summary>
		/// Highest level index the player may browse to, read from "UnlockedLevel".
		/// </summary>
		private int maxLevel;
		private int currentLevel;
		/// <summary>
		/// Set when Play is chosen. From then on UpdateClick and MenuAction ignore all input.
		/// </summary>
		private bool loading;
		/// <summary>
		/// True while the mission panel or the open page is shown. The next click closes them
		/// instead of choosing an item.
		/// </summary>
		private bool inInteraction;
		/// <summary>
		/// Clicks are ignored while the headset reports it is unmounted.
		/// </summary>
		private bool hmdMounted;

		private void Start() {
			// The alpha flag is written on every start, so the stored value always matches this
			// scene's setting.
			if (alphaVersion) {
				PlayerPrefs.SetInt("AlphaVersion", 1);
				PlayerPrefs.Save();
				this.alphaMsg.SetActive(true);
			}
			else {
				PlayerPrefs.SetInt("AlphaVersion", 0);
				PlayerPrefs.Save();
				this.alphaMsg.SetActive(false);
			}

			this.loading = false;
			this.inInteraction = false;
			// Background loading stays low in the menu. LoadLevel raises it and LoadLevelAsync
			// lowers it again.
			Application.backgroundLoadingPriority = ThreadPriority.Low;
			// The scene starts muted, and SetGameVolume ramps the listener from 0 to 1 over 2
			// seconds.
			AudioListener.volume = 0.0f;
			StartCoroutine(this.SetGameVolume(1.0f, 2.0f));
			ScreenOverlayHandler screenOverlay = Object.FindObjectOfType<ScreenOverlayHandler>();
			screenOverlay.FadeScreen("FadeIn");
			this.menuItems = FindObjectsOfType<MenuItem>().ToList();
			this.currentLevel = 0;
			this.maxLevel = PlayerPrefs.GetInt("UnlockedLevel", 0);
			// For example, UnlockedLevel 5 with alphaLevelCount 3 gives maxLevel 2.
			if (this.alphaVersion && this.maxLevel > this.alphaLevelCount - 1) {
				this.maxLevel = this.alphaLevelCount - 1;
			}

			// Gaze with the crosshair is the starting input. UpdateController switches to a remote
			// when it sees one connected.
			this.crosshair.SetActive(true);
			this.leftController.gameObject.SetActive(false);
			this.rightController.gameObject.SetActive(false);
			// Removes any LevelProgressionData object already present when the menu starts.
			LevelProgressionData levelData = FindObjectOfType<LevelProgressionData>();
			if (levelData != null) {
				Destroy(levelData.gameObject);
			}

			this.hmdMounted = true;
			PlatformSettings.instance.HMDMounted += this.HMDMounted;
			PlatformSettings.instance.HMDUnmounted += this.HMDUnmounted;
			// A missing key counts as a first start. That shows mode selection, then difficulty
			// through MenuAction, which finally opens the main menu and starts the documents.
			// Later starts go straight to the main menu.
			if (PlayerPrefs.GetInt("FirstStart", 1) == 1) {
				PlayerPrefs.SetInt("FirstStart", 0);
				PlayerPrefs.Save();
				this.mainMenu.SetActive(false);
				this.modeMenu.SetActive(true);
				this.diffMenu.SetActive(false);
			}
			else {
				this.mainMenu.SetActive(true);
				this.modeMenu.SetActive(false);
				this.diffMenu.SetActive(false);
				this.menuDocumentHandler.StartOpen();
			}
		}

		private void HMDUnmounted(object sender, System.EventArgs e) {
			this.hmdMounted = false;
		}

		private void HMDMounted(object sender, System.EventArgs e) {
			this.hmdMounted = true;
		}

		private void Update() {
			this.UpdateButtons();
			this.UpdateController();
			this.UpdatePointer();
			this.UpdateClick();
		}

		/// <summary>
		/// Previous is hidden at level 0. Next is hidden at maxLevel or at the last entry of
		/// levelList. While the documents are not ready, all three buttons and the open page are
		/// hidden. For example, with maxLevel 4 and ten scenes, Next disappears at currentLevel 4.
		/// </summary>
		private void UpdateButtons() {
			if (this.currentLevel == 0 || !this.menuDocumentHandler.IsReady) {
				this.previousButton.SetActive(false);
			}
			else {
				this.previousButton.SetActive(true);
			}

			if (this.currentLevel == this.maxLevel || this.currentLevel >= this.levelList.Count - 1
				|| !this.menuDocumentHandler.IsReady) {
				this.nextButton.SetActive(false);
			}
			else {
				this.nextButton.SetActive(true);
			}

			if (!this.menuDocumentHandler.IsReady) {
				this.playButton.SetActive(false);
				this.openPage.gameObject.SetActive(false);
			}
			else {
				this.playButton.SetActive(true);
				this.openPage.gameObject.SetActive(true);
			}
		}

		private void UpdateController() {
			// On GearVR the left remote wins over the right one. With neither connected, gaze with
			// the crosshair is used.
			if (PlatformSettings.instance.platform == Platform.GearVR) {
				// either touch or tracked remote
				if (this.daydreamController != null) {
					this.daydreamController.SetActive(false);
				}

				if (this.daydreamMessage != null) {
					this.daydreamMessage.SetActive(false);
				}

				if (OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote)) {
					if (this.currentController != ControllerType.GearVrLeft) {
						this.currentController = ControllerType.GearVrLeft;
						this.leftController.gameObject.SetActive(true);
						this.rightController.gameObject.SetActive(false);
						this.crosshair.SetActive(false);
						// Recentering happens once per switch, because this branch runs only when
						// the controller type changes.
						OVRInput.RecenterController(OVRInput.Controller.Active);
					}
				}
				else if (OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote)) {
					if (this.currentController != ControllerType.GearVrRight) {
						this.currentController = ControllerType.GearVrRight;
						this.leftController.gameObject.SetActive(false);
						this.rightController.gameObject.SetActive(true);
						this.crosshair.SetActive(false);
						OVRInput.RecenterController(OVRInput.Controller.Active);
					}
				}
				else if (this.currentController != ControllerType.Touch) {
					this.currentController = ControllerType.Touch;
					this.leftController.gameObject.SetActive(false);
					this.rightController.gameObject.SetActive(false);
					this.crosshair.SetActive(true);
				}
			}
			else {
				// On other platforms the GearVR pointers and crosshair are turned off. The
				// Daydream controller is shown when connected, and the connect message otherwise.
				if (this.leftController != null) {
					this.leftController.gameObject.SetActive(false);
				}

				if (this.rightController != null) {
					this.rightController.gameObject.SetActive(false);
				}

				if (this.crosshair != null) {
					this.crosshair.SetActive(false);
				}

				if (PlatformSettings.instance.daydreamControllerConnected) {
					this.daydreamController.SetActive(true);
					this.daydreamMessage.SetActive(false);
				}
				else {
					this.daydreamController.SetActive(false);
					this.daydreamMessage.SetActive(true);
				}
			}
		}

		private void UpdatePointer() {
			// The camera's forward ray is the default. It is kept for gaze input on GearVR.
			Ray pointer = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
			if (PlatformSettings.instance.platform == Platform.GearVR) {
				if (this.currentController == ControllerType.GearVrLeft) {
					pointer = this.leftController.GetPointer();
				}
				else if (this.currentController == ControllerType.GearVrRight) {
					pointer = this.rightController.GetPointer();
				}
			}
			else if (PlatformSettings.instance.daydreamControllerConnected) {
				pointer = new Ray(this.daydreamPointer.transform.position, this.daydreamPointer.transform.forward);
			}
			else {
				// Without a Daydream controller on a non-GearVR platform, nothing can be pointed
				// at, so every item is cleared.
				foreach (MenuItem item in this.menuItems) {
					item.SetSelection(false);
				}

				return;
			}

			RaycastHit hit;
			// The ray reaches 10 units. An item is selected only when hit.transform is the item's
			// own transform, no interaction is open and the cooldown has passed. Every other item
			// is cleared, so at most one item is selected.
			if (Physics.Raycast(pointer, out hit, 10.0f) && !this.inInteraction && this.menuItemCooldown < Time.time) {
				foreach (MenuItem item in this.menuItems) {
					if (item.transform == hit.transform) {
						item.SetSelection(true);
					}
					else {
						item.SetSelection(false);
					}
				}
			}
			else {
				foreach (MenuItem item in this.menuItems) {
					item.SetSelection(false);
				}
			}
		}

		private void UpdateClick() {
			// Input is ignored once loading starts or while the headset is off.
			if (this.loading || !this.hmdMounted) {
				return;
			}

			if (PlatformSettings.instance.platform == Platform.GearVR) {
				if (this.currentController == ControllerType.Touch) {
					// Gaze input uses only button One. Tracked remotes, in the next branch, also
					// accept the index trigger. Both paths require the entitlement check.
					if (OVRInput.GetDown(OVRInput.Button.One, OVRInput.Controller.Active)
						&& PlatformSettings.instance.entitlementCheckPassed) {
						// A click during an interaction only closes the mission panel and the open
						// page. It then starts a one-second cooldown, so the same press cannot
						// reselect an item at once.
						if (this.inInteraction) {
							this.inInteraction = false;
							if (this.missionAnimator.GetBool("Mission")) {
								this.missionAnimator.SetBool("Mission", false);
							}

							if (this.openPage.currentState) {
								this.openPage.Interact();
							}

							this.menuItemCooldown = Time.time + 1.0f;
						}
						else {
							// Find returns the first selected item. UpdatePointer leaves at most
							// one selected.
							MenuItem selectedItem = this.menuItems.Find(i => i.selected);
							if (selectedItem != null) {
								this.MenuAction(selectedItem);
							}
						}
					}
				}
				else {
					if ((OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active)
						|| OVRInput.GetDown(OVRInput.Button.One, OVRInput.Controller.Active))
						&& PlatformSettings.instance.entitlementCheckPassed) {
						if (this.inInteraction) {
							this.inInteraction = false;
							if (this.missionAnimator.GetBool("Mission")) {
								this.missionAnimator.SetBool("Mission", false);
							}

							if (this.openPage.currentState) {
								this.openPage.Interact();
							}

							this.menuItemCooldown = Time.time + 1.0f;
						}
						else {
							MenuItem selectedItem = this.menuItems.Find(i => i.selected);
							if (selectedItem != null) {
								this.MenuAction(selectedItem);
							}
						}
					}
				}
			}
			else {
				// Daydream clicks count only after all permissions are granted, and follow the
				// same close-or-act rule.
				if (GvrControllerInput.ClickButtonDown && PermissionRequester.instance.allPermissionGranted) {
					if (this.inInteraction) {
						this.inInteraction = false;
						if (this.missionAnimator.GetBool("Mission")) {
							this.missionAnimator.SetBool("Mission", false);
						}

						if (this.openPage.currentState) {
							this.openPage.Interact();
						}

						this.menuItemCooldown = Time.time + 1.0f;
					}
					else {
						MenuItem selectedItem = this.menuItems.Find(i => i.selected);
						if (selectedItem != null) {
							this.MenuAction(selectedItem);
						}
					}
				}
			}
		}

		private void MenuAction(MenuItem menuItem) {
			// A second guard, so nothing runs once a level load has begun.
			if (this.loading) {
				return;
			}

			ScreenOverlayHandler screenOverlay = Object.FindObjectOfType<ScreenOverlayHandler>();

			switch (menuItem.itemName) {
				case "Play":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					// The scene is captured now, and LoadLevel runs one second later through
					// Invoke, after the fade has started.
					this.nextScene = this.levelList[this.currentLevel];
					screenOverlay.FadeScreen("FadeOut");
					this.loading = true;
					this.Invoke("LoadLevel", 1.0f);
					break;
				case "Next":
					// Next and Previous set no cooldown. Repeats are limited because UpdateButtons
					// hides the arrows at the limits and while Scroll keeps IsReady false.
					this.currentLevel++;
					this.nextScene = this.levelList[this.currentLevel];
					this.menuDocumentHandler.Scroll(this.currentLevel, this.maxLevel);
					break;
				case "Previous":
					this.currentLevel--;
					this.nextScene = this.levelList[this.currentLevel];
					this.menuDocumentHandler.Scroll(this.currentLevel, this.maxLevel);
					break;
				case "Mission":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					// The mission panel opens, and the next click closes it in UpdateClick.
					this.missionAnimator.SetBool("Mission", true);
					this.inInteraction = true;
					break;
				case "OpenPage":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					// Interact returns true when the page was opened, so the next click closes it.
					this.inInteraction = this.openPage.Interact();
					break;
				case "Graphics":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					// The item's own component handles ChangeSettings, for example ModeSettings
					// toggling the stored mode.
					menuItem.gameObject.SendMessage("ChangeSettings");
					break;
				case "Weapon":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					menuItem.gameObject.SendMessage("ChangeSettings");
					break;
				case "Credits":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					// The projector plays the clip named by the string.
					this.projectorHandler.Play("Credits");
					break;
				case "Kollie":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					this.projectorHandler.Play("Kollie");
					break;
				case "Spider":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					this.projectorHandler.Play("Spider");
					break;
				case "Dog":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					this.projectorHandler.Play("Dog");
					break;
				case "Duck":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					this.projectorHandler.Play("Duck");
					break;
				case "Catapult":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					this.projectorHandler.Play("Catapult");
					break;
				case "DevMode":
					menuItem.gameObject.SendMessage("Click");
					break;
				case "ModeSet":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					menuItem.gameObject.SendMessage("ChangeSettings");
					break;
				case "DifficultySet":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					menuItem.gameObject.SendMessage("ChangeSettings");
					break;
				case "Voiceover":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					menuItem.gameObject.SendMessage("ChangeSettings");
					break;
				case "OriginalMode":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					// Mode 0 or 1 is stored, then the difficulty menu follows.
					PlayerPrefs.SetInt("Mode", 0);
					PlayerPrefs.Save();
					this.modeMenu.SetActive(false);
					this.diffMenu.SetActive(true);
					break;
				case "ComfortMode":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					PlayerPrefs.SetInt("Mode", 1);
					PlayerPrefs.Save();
					this.modeMenu.SetActive(false);
					this.diffMenu.SetActive(true);
					break;
				case "NormalDiff":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					// Difficulty 0 or 1 is stored. The main menu then opens, and the documents
					// open three seconds later.
					PlayerPrefs.SetInt("Difficulty", 0);
					PlayerPrefs.Save();
					this.diffMenu.SetActive(false);
					this.mainMenu.SetActive(true);
					this.menuDocumentHandler.StartOpen();
					break;
				case "EasyDiff":
					this.audioSource.PlayOneShot(this.menuSelectSound);
					this.menuItemCooldown = Time.time + 1.0f;
					PlayerPrefs.SetInt("Difficulty", 1);
					PlayerPrefs.Save();
					this.diffMenu.SetActive(false);
					this.mainMenu.SetActive(true);
					this.menuDocumentHandler.StartOpen();
					break;
			}
		}

		private void LoadLevel() {
			// Shows the loading text if one exists, stops the projector and raises loading
			// priority before the async load starts.
			TypewriterTextAnimator loadingText = Object.FindObjectOfType<TypewriterTextAnimator>();
			if (loadingText != null) {
				loadingText.PlayAnimation();
			}

			this.projectorHandler.Stop();
			Application.backgroundLoadingPriority = ThreadPriority.High;
			StartCoroutine(this.LoadLevelAsync(this.nextScene, 3.0f));
		}

		private void ChangeLevel() {
			// Loads nextScene synchronously, without the fade and volume steps of LoadLevelAsync.
			SceneManager.LoadScene(this.nextScene);
		}

		private IEnumerator LoadLevelAsync(string level, float time) {
			// Activation is held back, so the new scene cannot replace the menu until the fixed
			// wait, the volume fade and the loading text have run.
			AsyncOperation async = SceneManager.LoadSceneAsync(level, LoadSceneMode.Single);
			async.allowSceneActivation = false;
			yield return new WaitForSeconds(time);
			// The two-second fade to silence runs alongside the rest of this coroutine.
			StartCoroutine(this.SetGameVolume(0.0f, 2.0f));
			// With activation disabled, Unity's progress stops at 0.9, so this waits for loading
			// to finish apart from the switch itself.
			while (async.progress < 0.9f) {
				// waits until the loading's almost ready
				yield return new WaitForFixedUpdate();
			}

			TypewriterTextAnimator loadingText = Object.FindObjectOfType<TypewriterTextAnimator>();
			if (loadingText != null) {
				loadingText.HideAnimation();
			}

			yield return new WaitForSeconds(1.0f);
			async.allowSceneActivation = true;
			Application.backgroundLoadingPriority = ThreadPriority.Low;
		}

		private IEnumerator SetGameVolume(float volume, float time) {
			// Interpolates from the current volume to the target over time seconds, advancing by
			// Time.deltaTime once per fixed update. For example, from 0 to 1 over 2 s, it is 0.25
			// at 0.5 s. The final assignment lands exactly on the target.
			float startVol = AudioListener.volume;
			float dTime = 0.0f;
			while (dTime <= time) {
				AudioListener.volume = Mathf.Lerp(startVol, volume, dTime / time);
				dTime += Time.deltaTime;
				yield return new WaitForFixedUpdate();
			}

			AudioListener.volume = volume;
		}
	}
}
