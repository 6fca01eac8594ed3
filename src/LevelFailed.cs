/*
 * Runs the level-failed screen. On start it fades the audio and screen in, reads the name of the
 * level just played from a LevelProgressionData object and then destroys that object, and hides
 * the motion controllers. Each frame it picks the active input device, aims a ray at the MenuItem
 * objects, and acts on a click. Choosing an item fades out, sets nextScene, and one second later
 * starts an async load that waits to activate the scene until loading is 90% done and the loading
 * text is hidden. The loading flag blocks a second selection, and hmdMounted (set by platform
 * events) blocks clicks while the headset is off.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Metro2;
using Metro2.Controller;
using Metro2.Player;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

namespace Metro2 {
    public class LevelFailed : MonoBehaviour {
        [SerializeField]
        private AudioSource audioSource;
        [SerializeField]
        private AudioClip menuSelectSound;
        [SerializeField]
        private Transform cameraHolder;
        [SerializeField]
        private GameObject crosshair;
        [SerializeField]
        private MenuMotioncontrol leftController;
        [SerializeField]
        private MenuMotioncontrol rightController;
        [SerializeField]
        private GameObject daydreamController;
        [SerializeField]
        private GameObject daydreamMessage;
        [SerializeField]
        private GameObject daydreamPointer;
        [SerializeField]
        private string menuScene;
        [SerializeField]
        private bool resetHeadOnStart;

        List<MenuItem> menuItems;
        string currentLevel;
        string nextScene;
        Controller.ControllerType currentController;
        bool loading;
        bool hmdMounted;

        void Start() {
            // Background loading stays low while the menu is in use; LoadLevel raises it to High
            // for the scene switch and LoadLevelAsync lowers it again.
            Application.backgroundLoadingPriority = ThreadPriority.Low;
            // audio
            AudioListener.volume = 0;
            // Volume is forced to 0 first, so the coroutine ramps it from 0 to 1 over 2 seconds.
            StartCoroutine(SetGameVolume(1.0f, 2));

            loading = false;

            // Screen fade
            ScreenOverlayHandler screen = FindObjectOfType<ScreenOverlayHandler>();
            screen.FadeScreen(ScreenOverlayHandler.FadeScreenArg.FadeIn.ToString());

            // Get all menu items
            menuItems = FindObjectsOfType<MenuItem>().ToList();

            // Default target: an item whose name matches neither case in MenuAction leaves
            // nextScene unchanged, so it loads the menu.
            nextScene = menuScene;
            // Get the current level
            LevelProgressionData levelData = FindObjectOfType<LevelProgressionData>();
            // Without a progression record, currentLevel stays unset and Update returns at once,
            // so the menu never reacts to pointing or clicks.
            if(levelData != null) {
                currentLevel = levelData.levelName;
                Destroy(levelData.gameObject);
            }

            if (resetHeadOnStart)
                AdjustHeadDirection();

            // Disable controllers
            crosshair.SetActive(true);
            leftController.gameObject.SetActive(false);
            rightController.gameObject.SetActive(false);

            // The headset is assumed to be on until an unmount event says otherwise.
            hmdMounted = true;
            PlatformSettings.instance.HMDMounted += HMDMounted;
            PlatformSettings.instance.HMDUnmounted += HMDUnmounted;
        }

        void HMDUnmounted(object sender, System.EventArgs e) {
            hmdMounted = false;
        }

        void HMDMounted(object sender, System.EventArgs e) {
            hmdMounted = true;
        }

        void Update() {
            if(string.IsNullOrEmpty(currentLevel)) return;
            UpdateController();
            UpdatePointer();
            UpdateClick();
        }

        void AdjustHeadDirection() {
            Transform chest = Camera.main.transform.parent;
            // Sets only the parent's yaw, keeping its pitch and roll, so that the camera's world
            // yaw matches cameraHolder.forward. Example: if the camera's local yaw is 30° and
            // cameraHolder faces yaw 0°, the parent is turned to -30°, and the camera ends up
            // facing 0°.
            chest.rotation = Quaternion.Euler(chest.eulerAngles.x, Quaternion.LookRotation(Quaternion.Euler(0, -Camera.main.transform.localEulerAngles.y, 0) * cameraHolder.forward).eulerAngles.y, chest.eulerAngles.z);
        }

        void UpdateController() {
            if(PlatformSettings.instance.platform == Platform.GearVR) {
                // Disable daydream controller
                if(daydreamController != null) daydreamController.SetActive(false);
                if(daydreamMessage != null) daydreamMessage.SetActive(false);

                // The left remote is checked first, so it wins if both remotes report as
                // connected.
                if(OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote)) {
                    // The switch only happens when the controller type changes, so activation and
                    // recentering run once per change rather than every frame.
                    if(currentController != Controller.ControllerType.GearVrLeft) {
                        currentController = Controller.ControllerType.GearVrLeft;
                        leftController.gameObject.SetActive(true);
                        rightController.gameObject.SetActive(false);
                        crosshair.SetActive(false);
                        OVRInput.RecenterController(OVRInput.Controller.Active);
                    }
                } else if(OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote)) {
                    if(currentController != Controller.ControllerType.GearVrRight) {
                        currentController = Controller.ControllerType.GearVrRight;
                        leftController.gameObject.SetActive(false);
                        rightController.gameObject.SetActive(true);
                        crosshair.SetActive(false);
                        OVRInput.RecenterController(OVRInput.Controller.Active);
                    }
                } else {
                    // With no remote connected, the headset's own input (Touch) is used and the
                    // gaze crosshair is shown.
                    if(currentController != Controller.ControllerType.Touch) {
                        currentController = Controller.ControllerType.Touch;
                        leftController.gameObject.SetActive(false);
                        rightController.gameObject.SetActive(false);
                        crosshair.SetActive(true);
                    }
                }
            } else {
                // Disable gear controller
                if(leftController != null) leftController.gameObject.SetActive(false);
                if(rightController != null) rightController.gameObject.SetActive(false);
                if(crosshair != null) crosshair.SetActive(false);

                // Off GearVR, the Daydream controller is shown only while it is connected;
                // otherwise the message object is shown instead.
                if(PlatformSettings.instance.daydreamControllerConnected) {
                    daydreamController.SetActive(true);
                    daydreamMessage.SetActive(false);
                } else {
                    daydreamController.SetActive(false);
                    daydreamMessage.SetActive(true);
                }
            }
        }

        void UpdatePointer() {
            // The default ray follows the camera's gaze, and it is kept on GearVR when the Touch
            // input is active.
            Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
            if(PlatformSettings.instance.platform == Platform.GearVR) {
                if(currentController == Controller.ControllerType.GearVrLeft) {
                    ray = leftController.GetPointer();
                } else if(currentController == Controller.ControllerType.GearVrRight) {
                    ray = rightController.GetPointer();
                }
            } else if(PlatformSettings.instance.daydreamControllerConnected) {
                ray = new Ray(
                    daydreamPointer.transform.position,
                    daydreamPointer.transform.forward);
            } else {
                // Reset selection
                foreach(MenuItem it in menuItems) {
                    it.SetSelection(false);
                }
                return;
            }

            RaycastHit hit;
            // The ray reaches 10 units. An item is selected only when the hit collider's own
            // transform is the MenuItem's transform, so a collider on a child object does not
            // select it.
            if(Physics.Raycast(ray, out hit, 10)) {
                foreach(MenuItem it in menuItems) {
                    if(it.transform == hit.transform) {
                        it.SetSelection(true);
                    } else {
                        it.SetSelection(false);
                    }
                }
            } else {
                // Reset selection
                foreach(MenuItem it in menuItems) {
                    it.SetSelection(false);
                }
            }
        }

        void UpdateClick() {
            // No click is handled once a load has started or while the headset is off.
            if(loading || !hmdMounted) return;
            if(PlatformSettings.instance.platform == Platform.GearVR) {
                if(currentController == Controller.ControllerType.Touch) {
                    if(OVRInput.GetDown(OVRInput.Button.One, OVRInput.Controller.Active)) {
                        // UpdatePointer selects at most one item, so Find returns that item or
                        // null.
                        MenuItem menuItem = menuItems.Find((i) => i.selected);
                        if(menuItem != null) {
                            MenuAction(menuItem);
                        }
                    }
                } else {
                    // With a remote, either the index trigger or Button.One confirms; with Touch
                    // only Button.One does.
                    if(OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active) || OVRInput.GetDown(OVRInput.Button.One, OVRInput.Controller.Active)) {
                        MenuItem menuItem = menuItems.Find((i) => i.selected);
                        if(menuItem != null) {
                            MenuAction(menuItem);
                        }
                    }
                }
            } else {
                if(GvrControllerInput.ClickButtonDown) {
                    MenuItem menuItem = menuItems.Find((i) => i.selected);
                    if(menuItem != null) {
                        MenuAction(menuItem);
                    }
                }
            }
        }

        void MenuAction(MenuItem menuItem) {
            // Fade, sound and scene choice happen once; any later call is ignored once loading is
            // set.
            if(loading) return;
            // Screen fade
            ScreenOverlayHandler screen = FindObjectOfType<ScreenOverlayHandler>();
            screen.FadeScreen(ScreenOverlayHandler.FadeScreenArg.FadeOut.ToString());
            loading = true;

            audioSource.PlayOneShot(menuSelectSound);

            switch(menuItem.itemName) {
                case "Restart":
                    nextScene = currentLevel;
                    break;
                case "Menu":
                    nextScene = menuScene;
                    break;
            }

            // The one-second delay lets the fade-out play before LoadLevel starts the load.
            Invoke("LoadLevel", 1);
        }

        void LoadLevel() {
            TypewriterTextAnimator loadingText = FindObjectOfType<TypewriterTextAnimator>();
            if(loadingText != null) loadingText.PlayAnimation();

            Application.backgroundLoadingPriority = ThreadPriority.High;
            // The second argument keeps the loading screen up for at least 3 seconds before the
            // load is allowed to finish.
            StartCoroutine(LoadLevelAsync(nextScene, 3));
        }

        IEnumerator LoadLevelAsync(string level, float time) {
            AsyncOperation async = SceneManager.LoadSceneAsync(level);
            // With activation held, the new scene loads in the background but does not replace
            // this one until the flag is set back to true.
            async.allowSceneActivation = false;

            // loading screen
            yield return new WaitForSeconds(time);
            // The volume fade-out starts after the minimum wait and runs for 2 seconds, alongside
            // the rest of this coroutine.
            StartCoroutine(SetGameVolume(0, 2.0f));

            // While activation is held, Unity stops reporting progress at 0.9, so reaching 0.9
            // means the scene is loaded and ready to activate.
            while(async.progress < 0.9f) {
                // 90% loaded, wait until loading is done
                yield return new WaitForFixedUpdate();
            }
            TypewriterTextAnimator loadingText = FindObjectOfType<TypewriterTextAnimator>();
            if(loadingText != null) loadingText.HideAnimation();

            // After the loading text is told to hide, one more second passes before the scene
            // switch.
            yield return new WaitForSeconds(1);
            async.allowSceneActivation = true;

            // This runs right after activation is allowed, without waiting for the switch itself
            // to finish.
            Application.backgroundLoadingPriority = ThreadPriority.Low;
        }

        IEnumerator SetGameVolume(float volume, float time) {
            // The fade starts from whatever the volume is now. Example: from 0 toward 1 over 2 s,
            // the volume is 0.5 when dTime reaches 1 s.
            float startVol = AudioListener.volume;

            float dTime = 0;
            while(dTime <= time) {
                AudioListener.volume = Mathf.Lerp(startVol, volume, dTime / time);
                // Time advances by the frame delta but the loop waits on fixed updates, so the
                // step count depends on both rates.
                dTime += Time.deltaTime;
                yield return new WaitForFixedUpdate();
            }

            // Setting the target exactly at the end covers the last step, where dTime passes time
            // before reaching it.
            AudioListener.volume = volume;
        }

        public void BackToMenu() {
            // Unlike MenuAction, this always goes to the menu and plays no select sound.
            if(loading) return;
            loading = true;
            nextScene = menuScene;

            ScreenOverlayHandler screen = FindObjectOfType<ScreenOverlayHandler>();
            screen.FadeScreen(ScreenOverlayHandler.FadeScreenArg.FadeOut.ToString());

            Invoke("LoadLevel", 1);
        }
    }
}
