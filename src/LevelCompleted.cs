/*
 * Drives the level-completed screen. Start reads the finished level's progression data, advances
 * the saved unlock index, picks the next level, sets up the secrets panel and fades audio in while
 * a typewriter intro plays. Each frame after that, Update picks the active pointing device,
 * raycasts to highlight one MenuItem and turns a click into a menu action. Restart, Next and Menu,
 * like BackToMenu, set nextScene, fade out and, one second later, LoadLevel loads it
 * asynchronously. The loading flag is shared by the intro, UpdateClick, MenuAction and BackToMenu,
 * so no input acts during the intro or a scene load.
 */
using Metro2.Controller;
using Metro2.Player;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Metro2
{
    public class LevelCompleted : MonoBehaviour
    {
        [SerializeField]
        private AudioSource audioSource;

        [SerializeField]
        private AudioClip menuSelectSound;

        [SerializeField]
        private AudioClip typewriterSound;

        [SerializeField]
        private Text levelText;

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
        private LevelCompletedSecrets levelCompletedSecrets;

        [SerializeField]
        private List<string> levelList;

        [SerializeField]
        private bool resetHeadOnStart;

        [SerializeField]
        private GameObject alphaMsg;
        /// <summary>
        /// Number of leading levelList entries playable when the AlphaVersion pref is 1; with 3,
        /// those are indices 0 to 2.
        /// </summary>
        [SerializeField]
        int alphaLevelCount = 3;

        /// <summary>
        /// Collected once in Start, so MenuItems created later are never highlighted or clicked.
        /// </summary>
        private List<MenuItem> menuItems;

        private string currentLevel;

        private string nextLevel;

        private string nextScene;

        /// <summary>
        /// Time.time before which no item can be highlighted. It is set one second ahead when a
        /// click closes a document, so highlighting pauses for that second.
        /// </summary>
        private float menuItemCooldown;

        /// <summary>
        /// Last device chosen by UpdateController. It is compared each frame, so objects are
        /// toggled and the controller is recentred only when the device changes.
        /// </summary>
        private ControllerType currentController;

        private bool loading;

        /// <summary>
        /// Kept up to date by the headset mount events; clicks are ignored while it is false.
        /// </summary>
        private bool hmdMounted;

        bool isAlpha;

        private void Start()
        {            
            // Alpha mode applies only when the pref is exactly 1.
            isAlpha = (PlayerPrefs.GetInt("AlphaVersion", 0) == 1) ? true : false;
            alphaMsg.SetActive(false);
            Application.backgroundLoadingPriority = ThreadPriority.Low;
            // Starts silent, and SetGameVolume raises the global listener volume to full over two
            // seconds.
            AudioListener.volume = 0f;
            StartCoroutine(SetGameVolume(1f, 2f));
            StartCoroutine(StartTypewriting());
            menuItems = FindObjectsOfType<MenuItem>().ToList();
            // Stays the menu scene if no progression data is found.
            nextScene = menuScene;
            LevelProgressionData levelProgressionData = FindObjectOfType<LevelProgressionData>();
            if (levelProgressionData != null)
            {
                currentLevel = levelProgressionData.levelName;
                levelCompletedSecrets.Init(currentLevel, levelProgressionData.secretFound, levelProgressionData.secretCount);
                // FindIndex yields -1 for a level missing from levelList. The unlock steps below
                // then skip, and in full mode -1 < Count-1 makes the first list entry the next
                // level.
                int currentLevelIndex = levelList.FindIndex(i => i == currentLevel);
                // Progress advances only when the finished level is the highest unlocked one. With
                // UnlockedLevel 2, finishing index 2 stores 3, while replaying index 1 leaves 2.
                int unlockedLevel = PlayerPrefs.GetInt("UnlockedLevel", 0);
                if(isAlpha)
                {
                    // Alpha mode also refuses to unlock beyond alphaLevelCount; with 3, finishing
                    // index 2 stores 3 and goes no further.
                    if (currentLevelIndex >= 0 && currentLevelIndex == unlockedLevel && currentLevelIndex < alphaLevelCount)
                    {
                        PlayerPrefs.SetInt("UnlockedLevel", currentLevelIndex + 1);
                        PlayerPrefs.Save();
                    }

                    // With alphaLevelCount 3, indices 0 and 1 lead to the next listed level, and
                    // index 2 ends the alpha: Next goes to the menu and the alpha message is
                    // shown.
                    if (currentLevelIndex < alphaLevelCount - 1)
                    {
                        nextLevel = levelList[currentLevelIndex + 1];
                    }
                    else
                    {
                        nextLevel = menuScene;
                        levelText.text = "Alpha Completed";
                        alphaMsg.SetActive(true);
                    }
                }
                else
                {
                    if (currentLevelIndex >= 0 && currentLevelIndex == unlockedLevel)
                    {
                        PlayerPrefs.SetInt("UnlockedLevel", currentLevelIndex + 1);
                        PlayerPrefs.Save();
                    }

                    // The last listed level offers the menu as its next scene, labelled Game
                    // Completed.
                    if (currentLevelIndex < levelList.Count - 1)
                    {
                        nextLevel = levelList[currentLevelIndex + 1];
                    }
                    else
                    {
                        nextLevel = menuScene;
                        levelText.text = "Game Completed";
                    }
                }
                // Destroyed once read, so later FindObjectOfType calls do not find it.
                Destroy(levelProgressionData.gameObject);
            }

            if(resetHeadOnStart)
            {
                AdjustHeadDirection();
            }

            // Initial state shows the gaze crosshair with both remote models hidden;
            // UpdateController adjusts this every frame.
            crosshair.SetActive(true);
            leftController.gameObject.SetActive(false);
            rightController.gameObject.SetActive(false);

            // Assumed mounted until the platform reports otherwise.
            hmdMounted = true;
            PlatformSettings.instance.HMDMounted += HMDMounted;
            PlatformSettings.instance.HMDUnmounted += HMDUnmounted;
        }

        /// <summary>
        /// Headset removed: clicks stop until HMDMounted runs.
        /// </summary>
        private void HMDUnmounted(object sender, System.EventArgs e)
        {
            hmdMounted = false;
        }

        private void HMDMounted(object sender, System.EventArgs e)
        {
            hmdMounted = true;
        }

        private void Update()
        {
           // Before Start runs, or when no progression data is found, these fields are null, and
           // input waits.
           if(string.IsNullOrEmpty(currentLevel) || string.IsNullOrEmpty(nextLevel))
            {
                return;
            }

            // Order matters: the device is chosen first, then the ray that depends on it, then the
            // click acts on the selection just made.
            UpdateController();
            UpdatePointer();
            UpdateClick();
        }

        private void AdjustHeadDirection()
        {
            // Yaws the camera's parent so the camera's combined yaw lines up with cameraHolder's
            // forward, keeping the parent's pitch and roll. For example, a camera local yaw of 30°
            // and a holder facing 0° give a parent yaw of 330°.
            Transform neckTransform = Camera.main.transform.parent;            
            neckTransform.rotation = Quaternion.Euler(neckTransform.eulerAngles.x, Quaternion.LookRotation(Quaternion.Euler(0f, -Camera.main.transform.localEulerAngles.y, 0f) * cameraHolder.forward).eulerAngles.y, neckTransform.eulerAngles.z);
        }

        IEnumerator StartTypewriting()
        {
            loading = true;
            RenderSettings.flareStrength = 0f; 
            // The int Random.Range excludes 15, so 10 to 14 clicks are played, 0.2 to 0.5 s apart,
            // which makes the intro last about 2 to 7 seconds.
            int count = Random.Range(10, 15);
            for (int i = 0; i < count; i++)
            {
                audioSource.pitch = Random.Range(0.9f, 1.1f);
                audioSource.PlayOneShot(typewriterSound);
                yield return new WaitForSeconds(Random.Range(0.2f, 0.5f));
            }
            // Restores normal pitch, since the same AudioSource later plays the menu select sound.
            audioSource.pitch = 1f;
            loading = false;

            ScreenOverlayHandler screenOverlay = FindObjectOfType<ScreenOverlayHandler>();
            // loading is already false here, so input works while the screen fades in.
            screenOverlay.FadeScreen("FadeIn");
        }

        private void UpdateController()
        {
            // The left remote is checked first, so it wins when both remotes are connected.
            // Objects change and the controller is recentred only on a switch.
            if(PlatformSettings.instance.platform == Platform.GearVR)
            {
                if(daydreamController != null)
                {
                    daydreamController.SetActive(false);
                }

                if(daydreamMessage != null)
                {
                    daydreamMessage.SetActive(false);
                }

                if(OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote))
                {
                    if(currentController != ControllerType.GearVrLeft)
                    {
                        currentController = ControllerType.GearVrLeft;
                        leftController.gameObject.SetActive(true);
                        rightController.gameObject.SetActive(false);
                        crosshair.SetActive(false);
                        OVRInput.RecenterController(OVRInput.Controller.Active);
                    }
                }
                else if (OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote))
                {
                    if (currentController != ControllerType.GearVrRight)
                    {
                        currentController = ControllerType.GearVrRight;
                        leftController.gameObject.SetActive(false);
                        rightController.gameObject.SetActive(true);
                        crosshair.SetActive(false);
                        OVRInput.RecenterController(OVRInput.Controller.Active);
                    }
                }
                else
                {
                    // With no remote connected, this falls back to the gaze crosshair in Touch
                    // mode.
                    if (currentController != ControllerType.Touch)
                    {
                        currentController = ControllerType.Touch;
                        leftController.gameObject.SetActive(false);
                        rightController.gameObject.SetActive(false);
                        crosshair.SetActive(true);
                    }
                }
            }
            else
            {
                // On other platforms this runs every frame: remote models and the crosshair stay
                // hidden, and either daydreamController or, when no controller is connected,
                // daydreamMessage is shown.
                if (leftController != null)
                {
                    leftController.gameObject.SetActive(false);
                }

                if (rightController != null)
                {
                    rightController.gameObject.SetActive(false);
                }

                if (crosshair != null)
                {
                    crosshair.SetActive(false);
                }

                if (PlatformSettings.instance.daydreamControllerConnected)
                {
                    daydreamController.SetActive(true);
                    daydreamMessage.SetActive(false);
                }
                else
                {
                    daydreamController.SetActive(false);
                    daydreamMessage.SetActive(true);
                }
            }
        }

        private void UpdatePointer()
        {
            // Gaze ray from the camera; on Platform.GearVR it is kept in Touch mode and replaced
            // by a remote's pointer otherwise.
            Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
            if (PlatformSettings.instance.platform == Platform.GearVR)
            {
                if (currentController == ControllerType.GearVrLeft)
                {
                    ray = leftController.GetPointer();
                }
                else if (currentController == ControllerType.GearVrRight)
                {
                    ray = rightController.GetPointer();
                }
            }
            else
            {
                
                if (PlatformSettings.instance.daydreamControllerConnected)
                {
                    ray = new Ray(daydreamPointer.transform.position, daydreamPointer.transform.forward);
                }
                else
                {
                    // Without a connected controller there is nothing to point with, so every item
                    // is deselected and no raycast runs.
                    foreach (MenuItem mi in menuItems)
                    {
                        mi.SetSelection(false);
                    }
                    return;
                }
            }
            RaycastHit rayhit;
            // Hits count within 10 units, only while no document is open and after the cooldown
            // has passed.
            if (Physics.Raycast(ray, out rayhit, 10f) && !levelCompletedSecrets.DocumentActive && menuItemCooldown < Time.time)
            {
                // Only the item whose transform was hit is selected; every other item is cleared.
                foreach (MenuItem mi in menuItems)
                {
                    if (mi.transform == rayhit.transform)
                    {
                        mi.SetSelection(true);
                    }
                    else
                    {
                        mi.SetSelection(false);
                    }
                }
            }
            else
            {
                foreach (MenuItem mi in menuItems)
                {
                    mi.SetSelection(false);
                }
            }
        }

        private void UpdateClick()
        {
            // Clicks do nothing during the intro, during a scene load or while the headset is off.
            if(loading || !hmdMounted)
            {
                return;
            }

            if (PlatformSettings.instance.platform == Platform.GearVR)
            {
                // In Touch mode only Button.One clicks; with a remote, the index trigger also
                // clicks.
                if (currentController == ControllerType.Touch)
                {
                    if (OVRInput.GetDown(OVRInput.Button.One, OVRInput.Controller.Active))
                    {
                        // An open document consumes the click: it is closed and the one-second
                        // highlight cooldown starts, instead of any item acting.
                        if (levelCompletedSecrets.DocumentActive)
                        {
                            levelCompletedSecrets.CloseAll();
                            menuItemCooldown = Time.time + 1f;
                            return;
                        }
                        // Find returns the first selected item, and UpdatePointer selects at most
                        // one.
                        MenuItem mi = menuItems.Find(i => i.selected);
                        if (mi != null)
                        {
                            MenuAction(mi);
                        }
                    }
                }
                else 
                    if (OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active) || 
                    OVRInput.GetDown(OVRInput.Button.One, OVRInput.Controller.Active))
                {
                    if (levelCompletedSecrets.DocumentActive)
                    {
                        levelCompletedSecrets.CloseAll();
                        menuItemCooldown = Time.time + 1f;
                        return;
                    }
                    MenuItem mi = menuItems.Find(i => i.selected);
                    if (mi != null)
                    {
                        MenuAction(mi);
                    }
                }
            }
            else if(GvrControllerInput.ClickButtonDown)
            {                
                if (levelCompletedSecrets.DocumentActive)
                {
                    levelCompletedSecrets.CloseAll();
                    menuItemCooldown = Time.time + 1f;
                    return;
                }
                MenuItem mi = menuItems.Find(i => i.selected);
                if (mi != null)
                {
                    MenuAction(mi);
                }
            }
        }

        private void MenuAction(MenuItem menuItem)
        {
            if(loading)
            {
                return;
            }

            ScreenOverlayHandler screenOverlay = FindObjectOfType<ScreenOverlayHandler>();
            // The select sound plays before the switch, so it also plays for item names not
            // handled below.
            audioSource.PlayOneShot(menuSelectSound);
            switch (menuItem.itemName)
            {
                case "Restart":
                    // Restart reloads the level just completed.
                    nextScene = currentLevel;
                    screenOverlay.FadeScreen("FadeOut");
                    loading = true;
                    // Invoke finds LoadLevel by name after one second, which leaves time for the
                    // fade; renaming LoadLevel requires changing these strings too.
                    Invoke("LoadLevel", 1f);
                    break;
                case "Next":
                    nextScene = nextLevel;
                    screenOverlay.FadeScreen("FadeOut");
                    loading = true;
                    Invoke("LoadLevel", 1f);
                    break;
                case "Menu":
                    nextScene = menuScene;
                    screenOverlay.FadeScreen("FadeOut");
                    loading = true;
                    Invoke("LoadLevel", 1f);
                    break;
                case "Letter":
                    // A document opens only when none is already open.
                    if(!levelCompletedSecrets.DocumentActive)
                    {
                        levelCompletedSecrets.OpenLetter();
                    }
                    break;
                case "Report":
                    if (!levelCompletedSecrets.DocumentActive)
                    {
                        levelCompletedSecrets.OpenReport();
                    }
                    break;
            }
        }

        private void LoadLevel()
        {
            TypewriterTextAnimator loadingText = FindObjectOfType<TypewriterTextAnimator>();
            if (loadingText != null)
            {
                loadingText.PlayAnimation();
            }
            // Loading runs at high background priority until LoadLevelAsync sets it back to Low.
            Application.backgroundLoadingPriority = ThreadPriority.High;
            StartCoroutine(LoadLevelAsync(nextScene, 3f));
        }

        IEnumerator LoadLevelAsync(string level, float time)
        {
            AsyncOperation async = SceneManager.LoadSceneAsync(level, LoadSceneMode.Single);
            // With activation held, Unity stops the load's progress at 0.9 until
            // allowSceneActivation is set to true.
            async.allowSceneActivation = false;            

            // Timeline: wait time seconds (3 from LoadLevel), start a two-second fade of the audio
            // to silence, wait until the scene is ready, hide the loading text, then wait one more
            // second before switching scenes.
            yield return new WaitForSeconds(time);
            StartCoroutine(SetGameVolume(0f, 2f));

            while (async.progress < 0.9f)
            {
                yield return new WaitForFixedUpdate();
            }

            TypewriterTextAnimator loadingText = FindObjectOfType<TypewriterTextAnimator>();
            if (loadingText != null)
            {
                loadingText.HideAnimation();
            }

            yield return new WaitForSeconds(1f);
            async.allowSceneActivation = true;
            Application.backgroundLoadingPriority = ThreadPriority.Low;
        }

        IEnumerator SetGameVolume(float volume, float time)
        {
            // Fades from the current volume to the target over time seconds: with a start of 0, a
            // target of 1 and a time of 2, the volume is 0.5 after one second.
            float startVol = AudioListener.volume;
            float dTime = 0f;
            while (dTime <= time)
            {
                AudioListener.volume = Mathf.Lerp(startVol, volume, dTime / time);
                dTime += Time.deltaTime;
                yield return new WaitForFixedUpdate();
            }

            // The loop ends just past time, before the lerp reaches exactly 1, so the target is
            // set once more at the end.
            AudioListener.volume = volume;
        }

        /// <summary>
        /// Public entry that does what the Menu item does, without the select sound; it is ignored
        /// while already loading.
        /// </summary>
        public void BackToMenu()
        {
            if(loading)
            {
                return;
            }

            loading = true;
            nextScene = menuScene;
            ScreenOverlayHandler screenOverlay = FindObjectOfType<ScreenOverlayHandler>();
            screenOverlay.FadeScreen("FadeOut");
            Invoke("LoadLevel", 1f);
        }
    }
}
