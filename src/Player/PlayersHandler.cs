/*
 * Coordinates the two player rigs, the normal player and the action player, swapping between them
 * behind screen fades and moving the normal player between positions. Switch and move requests
 * record the target in nextState, nextAction, actionEnemy or nextPosition, subscribe a handler to
 * the relevant overlay's fade event and start the fade. That handler does the swap when the fade
 * reports back and then unsubscribes itself. Requests never write input directly: SetInputState
 * only stores the desired value, and UpdatePauseState copies it into the global flag each frame,
 * holding input off and fading the audio while the game is paused. Init must run first, since it
 * caches the components every other method uses.
 */
using System;
using System.Collections;

using UnityEngine;
using Metro2.Controller;

namespace Metro2.Player
{
    /// <summary>
    /// The rig that ScreenFadedOutPlayerChange switches to when the next fade finishes.
    /// </summary>
    public enum PlayerState
    {
        Player,
        ActionPLayer
    }

    public class PlayersHandler : MonoBehaviour 
    {
        public GameObject touchController;
        public GameObject leftController;
        public GameObject rightController;

        public GameObject daydreamLeftController;
        public GameObject daydreamRightController;

        public GameObject playerObject;
        public GameObject actionPlayerObject;

        public Inventory inventory;

        public GameObject daydreamControllerMsg;

        // Local variables
        private Player player;
        private ActionPlayer actionPlayer;
        private ScreenOverlayHandler playerScreenOverlay;
        private ScreenOverlayHandler actionPlayerScreenOverlay;
        public PlayerState nextState { get; private set; }

        private Transform actionEnemy;
        private string nextAction;
        private Transform nextPosition;

        // Volume
        private bool volumeSetInProgress;

        // Input state
        private bool desiredInputState;

        
        /// <summary>
        /// Must run before any switch or fade call, since it caches the Player, ActionPlayer and
        /// overlay components they all use. Starting desiredInputState from the current flag keeps
        /// the first UpdatePauseState from changing input.
        /// </summary>
        public void Init()
        {
            // Get the player components
            player = LevelManager.instance.player.GetComponent<Player>();
            actionPlayer = LevelManager.instance.actionPlayer.GetComponent<ActionPlayer>();

            playerScreenOverlay = LevelManager.instance.player.GetComponentInChildren<ScreenOverlayHandler>();
            actionPlayerScreenOverlay = LevelManager.instance.actionPlayer.GetComponentInChildren<ScreenOverlayHandler>();
            

            // Disable the action player
            actionPlayer.SetState(false);
            actionPlayer.gameObject.SetActive(false);

            if(GlobalEventsAndFlags.instance.hideHUD)
            {
                Cursor.visible = false;
            }

            desiredInputState = GlobalEventsAndFlags.instance.InputEnabled;

            // Random.Range with int arguments returns 0 to 99, so values 0 to 4 pass, giving a 5
            // in 100 chance of the spawn voiceover per Init.
            if(UnityEngine.Random.Range(0, 100) < 5f) {
                AudioHandler.instance.PlayVoiceover("Spawn", 10f, UnityEngine.Random.Range(5f, 10f));
            }

            GlobalEventsAndFlags.instance.AttackEnabled = true;
        }


        // Called once per frame
        private void Update()
        {
            UpdatePauseState();

            // The connect-controller message is shown only on Daydream while no controller is
            // connected and is hidden on every other platform; SetActive is called only on a
            // change.
            if(PlatformSettings.instance.platform == Platform.Daydream)
            {
                // Check if controller is connected
                if (PlatformSettings.instance.daydreamControllerConnected && daydreamControllerMsg.activeInHierarchy) {
                    daydreamControllerMsg.SetActive(false);
                } else if (!PlatformSettings.instance.daydreamControllerConnected && !daydreamControllerMsg.activeInHierarchy) {
                    daydreamControllerMsg.SetActive(true);
                }
            }
            else
            {
                if(daydreamControllerMsg.activeInHierarchy) {
                    daydreamControllerMsg.SetActive(false);
                }
            }
        }


        // Set the player head direction
        public void SetPlayerHeadDirection(Transform direction)
        {
           StartCoroutine(ApplyHeadDirection(LevelManager.instance.player, direction.forward));
        }

        // Set the action player head direction
        public void SetActionPlayerHeadDirection(Transform direction)
        {
            StartCoroutine(ApplyHeadDirection(LevelManager.instance.actionPlayer, direction.forward));
        }

        // Set the player head direction
        public void SetHeadDirection(GameObject player, Vector3 direction)
        {
            StartCoroutine(ApplyHeadDirection(player, direction));
        }

        // Set the players head direction
        public void SetHeadDirection(GameObject player, Transform direction)
        {
            StartCoroutine(ApplyHeadDirection(player, direction.forward));
        }

        // Set the rotation for the player that changes the head direction
        private IEnumerator ApplyHeadDirection(GameObject player, Vector3 direction)
        {
            // Waits 0.1 s of scaled time, then expects a Camera under player, inactive ones
            // included, whose parent is the head.
            yield return new WaitForSeconds(0.1f);

            Camera cam = player.GetComponentInChildren<Camera>(true);
            Transform head = cam.transform.parent;

            // The target direction is rotated back by the camera's own local yaw so the camera,
            // not the head, ends up facing it; only the head's yaw changes, and its pitch and roll
            // are kept. Example: a camera local yaw of 30° and a target heading of 90° give a head
            // yaw of 60°.
            Vector3 newRotation = Quaternion.LookRotation(Quaternion.Euler(0, -cam.transform.localEulerAngles.y, 0) * direction).eulerAngles;

            head.rotation = Quaternion.Euler(head.eulerAngles.x, newRotation.y, head.eulerAngles.z);
        }

        // Switch to the player
        public void SwitchToPlayer()
        {
            // The swap itself happens in ScreenFadedOutPlayerChange once this overlay raises
            // OnFadeFinished; input and attacks stay off until then.
            actionPlayerScreenOverlay.FadeScreen("FadeOutFast");
            actionPlayerScreenOverlay.OnFadeFinished += ScreenFadedOutPlayerChange;
            nextState = PlayerState.Player;

            SetInputState(false);
            GlobalEventsAndFlags.instance.AttackEnabled = false;

            // In comfort mode the action player's overlay is locked and fades no more, so the
            // switch runs on the next frame.
            if (actionPlayerScreenOverlay.disable)
            {
                Invoke("ComfortModePlayerChange", 0f);
            }
        }

        private void ComfortModePlayerChange()
        {
            // Calls the fade handler directly; the handler ignores sender and event data and still
            // removes its subscription from the action player's overlay.
            ScreenFadedOutPlayerChange(gameObject, null);
        }

        // Switch to the action player
        public void SwitchToActionPlayer(string action, Transform enemy)
        {
            // The action and enemy are stored for ActionPlayer.StartAction, which runs once the
            // player's overlay reports its fade finished; comfort mode uses the overlay's comfort
            // fade-out instead of the fast one.
            if(GlobalEventsAndFlags.instance.comfortMode) {
                playerScreenOverlay.ComfortModeFadeOut("FadeOut");
            }
            else { 
                playerScreenOverlay.FadeScreen("FadeOutFast");
            }
           
            playerScreenOverlay.OnFadeFinished += ScreenFadedOutPlayerChange;
            nextState = PlayerState.ActionPLayer;
            nextAction = action;
            actionEnemy = enemy;
            
            SetInputState(false);
            GlobalEventsAndFlags.instance.AttackEnabled = false;
        }

        // Called when the play is killed
        public void PlayerKilled(PlayerDeathMethod deathMethod)
        {
            GlobalEventsAndFlags.instance.AttackEnabled = false;
            GlobalEventsAndFlags.instance.EnemyAgroEnabled = false;
            SetInputState(false);
            // With a death method, the volume fades to 0 and LevelFailed follows after
            // deathMethod.time seconds, alongside the action overlay's fade; without one, both
            // take 1 second and no fade is started.
            if (deathMethod != null) {
                StartCoroutine(SetGameVolume(0f, deathMethod.time));
                actionPlayerScreenOverlay.FadeScreen(deathMethod.screenFadeType);

                Invoke("PlayerDied", deathMethod.time);
            } else {
                StartCoroutine(SetGameVolume(0f, 1f));
                Invoke("PlayerDied", 1f);
            }
        }

        // Death is triggered
        private void PlayerDied()
        {
            // Invoked by name from PlayerKilled, so renaming it breaks the delayed call.
            LevelManager.instance.LevelFailed();
        }

        // Screen has faded for the player change
        private void ScreenFadedOutPlayerChange(object sender, EventArgs e)
        {
            // Each case first leaves the fade event of the overlay that was waited on, so later
            // fades of that overlay do not swap again. The new rig is activated before the old one
            // is switched off, and the stored action and enemy are cleared once used.
            switch(nextState)
            {
                case PlayerState.Player:
                    {
                        actionPlayerScreenOverlay.OnFadeFinished -= ScreenFadedOutPlayerChange;

                        player.gameObject.SetActive(true);
                        player.SetState(true);
                        actionPlayer.SetState(false);
                        actionPlayer.gameObject.SetActive(false);
                       
                        playerScreenOverlay.FadeScreen("FadeInFast");

                        actionEnemy = null;
                        nextAction = string.Empty;

                        // Enable other state settings
                        GlobalEventsAndFlags.instance.CurrentPlayer = LevelManager.instance.player;
                        GlobalEventsAndFlags.instance.EnemyAgroEnabled = true;
                        SetInputState(true);
                        GlobalEventsAndFlags.instance.AttackEnabled = true;

                        break;
                    }
                case PlayerState.ActionPLayer:
                    {
                        playerScreenOverlay.OnFadeFinished -= ScreenFadedOutPlayerChange;

                        actionPlayer.gameObject.SetActive(true);
                        actionPlayer.StartAction(nextAction, actionEnemy);
                        player.SetState(false);
                        player.gameObject.SetActive(false);

                        actionEnemy = null;
                        nextAction = string.Empty;

                        if (GlobalEventsAndFlags.instance.comfortMode) {
                            actionPlayerScreenOverlay.ComfortModeFadeIn();
                        }
                        else {
                            actionPlayerScreenOverlay.FadeScreen("FadeInFast");
                        }

                        // Enable other state settings
                        GlobalEventsAndFlags.instance.CurrentPlayer = LevelManager.instance.actionPlayer;
                        // Enemy aggro and attacks stay off for the whole action sequence and
                        // return only with the normal player.
                        GlobalEventsAndFlags.instance.EnemyAgroEnabled = false;
                        SetInputState(true);
                        GlobalEventsAndFlags.instance.AttackEnabled = false;

                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }


        // Change the player position
        public void ChangePlayerPosition(Transform newPosition)
        {
            // The move waits for the overlay's OnScreenFadedOut during the FadeInOut fade; the
            // handler removes itself, so each call moves the player once.
            nextPosition = newPosition;
            playerScreenOverlay.OnScreenFadedOut += ChangePlayerPositionScreenFadedOut;
            playerScreenOverlay.FadeScreen("FadeInOut");

            GlobalEventsAndFlags.instance.EnemyAgroEnabled = false;
            SetInputState(false);
        }

        // Change the player position when faded out
        private void ChangePlayerPositionScreenFadedOut(object sender, EventArgs e)
        {
            playerScreenOverlay.OnScreenFadedOut -= ChangePlayerPositionScreenFadedOut;
            GlobalEventsAndFlags.instance.EnemyAgroEnabled = true;
            SetInputState(true);
            LevelManager.instance.player.transform.position = nextPosition.position;
            SetHeadDirection(LevelManager.instance.player, nextPosition.forward);
        }


        // Start player position change no fade
        public void StartPlayerPositionChange(Transform newPosition, string fadeType)
        {
            // Unlike ChangePlayerPosition, nothing is subscribed here: the caller chooses both
            // fades and must later call FinishPlayerPositionChange, which reads the stored
            // nextPosition.
            nextPosition = newPosition;
            playerScreenOverlay.FadeScreen(fadeType);

            GlobalEventsAndFlags.instance.EnemyAgroEnabled = false;
            SetInputState(false);
        }

        
        // Finish the player position change no fade 
        public void FinishPlayerPositionChange(string fadeType)
        {
            GlobalEventsAndFlags.instance.EnemyAgroEnabled = true;
            SetInputState(true);

            // Make sure offset is not set
            LevelManager.instance.player.transform.position = nextPosition.position;
            SetHeadDirection(LevelManager.instance.player, nextPosition.forward);

            playerScreenOverlay.FadeScreen(fadeType);
        }


        // Fade the screen
        public void FadeScreen(bool enable)
        {
            if (enable) {
                playerScreenOverlay.FadeScreen("FadeIn");
            } else {
                playerScreenOverlay.FadeScreen("FadeOut");
            }
        }


        // Set input state
        public void SetInputState(bool enable)
        {
            // Only records the wish; UpdatePauseState copies it to the global InputEnabled flag
            // each frame, except while the game is paused with the normal player active, when
            // input is held off.
            desiredInputState = enable;
        }


        // Check if the player is enabled
        public bool IsPlayerActive()
        {
            // False while the action player is in control, because the normal player object is
            // then inactive.
            if(!LevelManager.instance.player.activeInHierarchy)
            {
                return false;
            }

            return true;
        }

        // Change the game volume
        private IEnumerator SetGameVolume(float volume, float time)
        { 
            // Lerps AudioListener.volume from its current value to volume over time seconds, then
            // sets the exact target. Example: fading from 1 to 0 over 2 s, the volume is about 0.5
            // after 1 s. The flag keeps UpdatePauseState from starting a second fade while this
            // one runs.
            volumeSetInProgress = true;
            float startVol = AudioListener.volume;

            float dTime = 0f;
            while(dTime <= time)
            {
                AudioListener.volume = Mathf.Lerp(startVol, volume, dTime / time);
                dTime += Time.deltaTime;

                yield return new WaitForFixedUpdate();
            }

            AudioListener.volume = volume;
            volumeSetInProgress = false;
        }

        // Update the volume and input state depending on the game pause state
        private void UpdatePauseState()
        {
            // While the normal player object is inactive, pause is not handled here: input follows
            // the desired state and the volume is left alone.
            if(!IsPlayerActive())
            { 
                if(GlobalEventsAndFlags.instance.InputEnabled != desiredInputState) {
                    GlobalEventsAndFlags.instance.InputEnabled = desiredInputState;
                }

                return; 
            }

            if(GlobalEventsAndFlags.instance.GamePaused)
            {
                // Fades to silence over 1 s and holds input off while paused.
                if(AudioListener.volume > 0f && !volumeSetInProgress) {
                    StartCoroutine(SetGameVolume(0f, 1f));
                }

                if(GlobalEventsAndFlags.instance.InputEnabled) {
                    GlobalEventsAndFlags.instance.InputEnabled = false;
                }
            }
            else
            {
                // After unpausing, a lowered volume fades back to full over 1 s and input returns
                // to the desired state.
                if(AudioListener.volume < 1f && !volumeSetInProgress) {
                    StartCoroutine(SetGameVolume(1f, 1f));
                }

                if(GlobalEventsAndFlags.instance.InputEnabled != desiredInputState) {
                    GlobalEventsAndFlags.instance.InputEnabled = desiredInputState;
                }
            }
        }
    }
}
