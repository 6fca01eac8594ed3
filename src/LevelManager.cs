/*
 * Controls a level's lifecycle. Init enables input and enemy aggro, sets up or picks up the
 * LevelProgressionData record, and copies options from PlayerPrefs into GlobalEventsAndFlags. The
 * public methods end the level by loading the next level, the menu, or the fail scene. The pause
 * state follows headset mount events and, on Daydream, the controller connection. The loading flag
 * stops a second completion, failure or menu load once one has begun; RestartLevel does not check
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using Metro2.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Metro2;
using Metro2.Controller;
using System;

namespace Metro2 {
	public class LevelManager : MonoBehaviour {
		public PlayersHandler playersHandler;
		public GameObject player;
		public GameObject actionPlayer;
		public CarHandler car;
		public Inventory inventory;
		[SerializeField]
		string currentLevel;
		[SerializeField]
		string nextLevel;
		[SerializeField]
		string failScene;
		[SerializeField]
		string menuScene;
		[SerializeField]
		bool clearWeapons;
		[Header("Level start")]
		[SerializeField]
		int secretCount;
		[SerializeField]
		bool createProgressionData;
		[SerializeField]
		GameObject progressionData;

		public Material fadeMaterial;

		public bool forceDisableWeaponHandling;

		private static LevelManager _instance;
		/// <summary>
		/// Lazy lookup: the scene is searched on first access, and again whenever the cached
		/// reference is null.
		/// </summary>
		public static LevelManager instance {
			get {
				if(_instance == null) _instance = FindObjectOfType<LevelManager>();
				return _instance;
			}
		}

		bool loading;
		LevelProgressionData levelProgressionData;

		/// <summary>
		/// Init is not a Unity message, so none of this setup happens until something calls it.
		/// </summary>
		public void Init() {
			loading = false;
            Application.backgroundLoadingPriority = ThreadPriority.Low;
            // Input
            GlobalEventsAndFlags.instance.InputEnabled = true;

			// Agro
			GlobalEventsAndFlags.instance.EnemyAgroEnabled = true;

			// Level progression data
			if(createProgressionData) {
				// A level with createProgressionData starts a fresh record with its secret count,
				// in place of one a restart left. Other levels expect one already in the scene and
				// restore its weapons unless clearWeapons is set.
				LevelProgressionData kept = FindObjectOfType<LevelProgressionData>();
				if(kept != null) Destroy(kept.gameObject);
				GameObject progressionDataObject = Instantiate(progressionData);
				levelProgressionData = progressionDataObject.GetComponent<LevelProgressionData>();
				levelProgressionData.Init(currentLevel, secretCount);
			} else {
				levelProgressionData = FindObjectOfType<LevelProgressionData>();
				// When clearWeapons is set, the weapons saved by the previous level's
				// LevelCompleted are not restored.
				if(!clearWeapons) levelProgressionData.LoadWeaponsData();
			}

			// Options
			GlobalEventsAndFlags.instance.devMode = PlayerPrefs.GetInt("DevMode", 0) == 1 ? true : false;
			// HUD visibility comes from the progression record, not from PlayerPrefs.
			GlobalEventsAndFlags.instance.hideHUD = levelProgressionData.hideHUD;
			GlobalEventsAndFlags.instance.easyDiff = PlayerPrefs.GetInt("Difficulty", 0) == 1 ? true : false;
			GlobalEventsAndFlags.instance.comfortMode = PlayerPrefs.GetInt("Mode", 0) == 1 ? true : false;
			GlobalEventsAndFlags.instance.isVoiceover = PlayerPrefs.GetInt("Voiceover", 1) == 1 ? true : false;

            PlatformSettings.instance.HMDMounted += HMDMounted;
            PlatformSettings.instance.HMDUnmounted += HMDUnmounted;
        }

		void OnEnable() {
			// The handler is subscribed here, but BackPressed has an empty body, so the Back event
			// has no effect in this class.
			ControllerHandler.instance.Back += BackPressed;
		}

		void OnDisable() {
			// Guards against the controller handler already being gone, for example during
			// teardown.
			if(ControllerHandler.instance == null) return;
			ControllerHandler.instance.Back -= BackPressed;
		}

		void Update() {
			if(PlatformSettings.instance.platform == Platform.Daydream) {
				// Pause/Unpause daydream
				if(PlatformSettings.instance.daydreamControllerConnected && GlobalEventsAndFlags.instance.GamePaused){
					GlobalEventsAndFlags.instance.GamePaused = false;
				} else if(!PlatformSettings.instance.daydreamControllerConnected && !GlobalEventsAndFlags.instance.GamePaused) {
					GlobalEventsAndFlags.instance.GamePaused = true;
				}
			}
		}

		public void RestartLevel() {
			SceneManager.LoadScene(currentLevel);
		}

		public void BackToMenu() {
			if(loading) return;
			Camera screenCamera = null;
			// The camera comes from whichever player is active in the hierarchy, and inactive
			// children are included in the search.
			if(player.activeInHierarchy) {
				screenCamera = player.GetComponentInChildren<Camera>(true);
			} else {
				screenCamera = actionPlayer.GetComponentInChildren<Camera>(true);
			}
			screenCamera.gameObject.AddComponent<OVRScreenFade>();
			// loading is set in LoadMenu rather than here, so LoadMenu's own check lets only the
			// first scheduled load run.
			Invoke("LoadMenu", 1.5f);
		}

		void LoadMenu() {
			if(loading) return;
			loading = true;
			SceneManager.LoadScene(menuScene);
		}

		void BackPressed(object sender, EventArgs e) {

		}

		public void SecretFound() {
			levelProgressionData.AddSecret();
		}

		public void LevelCompleted() {
			if(loading) return;
			loading = true;
			// Weapons are saved before the switch, so the next level's Init can restore them
			// unless that level clears weapons or creates a fresh record.
			levelProgressionData.SaveWeaponsData();
			SceneManager.LoadScene(nextLevel);
		}

		public void LevelCompletedAsync(float time) {
			if(loading) return;
			loading = true;
            Application.backgroundLoadingPriority = ThreadPriority.High;

            levelProgressionData.SaveWeaponsData();
			StartCoroutine(LoadLevelAsync(nextLevel, time));
		}

		/// <summary>
		/// Unlike the fail screen's loader, this one does not check progress: it allows activation
		/// after the fixed wait, then yields until the load completes.
		/// </summary>
		IEnumerator LoadLevelAsync(string level, float time) {
			AsyncOperation async = SceneManager.LoadSceneAsync(level);
			async.allowSceneActivation = false;

			yield return new WaitForSeconds(time);

			async.allowSceneActivation = true;
			yield return async;

            Application.backgroundLoadingPriority = ThreadPriority.Low;
        }

		public void LevelFailed() {
			if(loading) return;
			loading = true;
			// A failure always fades through the action player's camera, whichever player is
			// active.
			Camera screenCamera = actionPlayer.GetComponentInChildren<Camera>(true);
			screenCamera.gameObject.AddComponent<OVRScreenFade>();
			Invoke("LoadLevelFailed", 1.2f);
		}

		void LoadLevelFailed() {
			SceneManager.LoadScene(failScene);
		}

        void HMDMounted(object sender, EventArgs e) {
			GlobalEventsAndFlags.instance.GamePaused = false;
        }

        void HMDUnmounted(object sender, EventArgs e) {
			GlobalEventsAndFlags.instance.GamePaused = true;
        }
    }
}
