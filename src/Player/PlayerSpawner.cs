/*
 * Spawns the player rig from a prefab in Awake, wires its parts into the scene's LevelManager and
 * ControllerHandler, then forwards player-related calls to the spawned PlayersHandler. Awake
 * assigns every reference first and only then calls LevelManager.Init and PlayersHandler.Init, so
 * both initialise against the new rig. Every public method is a one-line pass-through, so each
 * needs Awake to have run; before that playersHandler is null.
 */
using System.Collections.Generic;
using UnityEngine;
using Metro2.Controller;

namespace Metro2.Player {
    /// <summary>
    /// Other objects reach player behaviour through these methods rather than through the spawned
    /// instance, which only exists once Awake has run.
    /// </summary>
    public class PlayerSpawner : MonoBehaviour {

        /// <summary>
        /// The three serialized references must be assigned in the Inspector, because Awake
        /// dereferences each of them without a null check.
        /// </summary>
        [SerializeField]
        public GameObject playerPrefab;
        [SerializeField]
        public LevelManager levelManager;
        [SerializeField]
        public ControllerHandler controllerHandler;

        private PlayersHandler playersHandler;
        
        /// <summary>
        /// Runs in Awake so the references exist before the Start methods of objects loaded with
        /// the scene read them from LevelManager.
        /// </summary>
        private void Awake() {
            // The rig is created at this spawner's position and rotation; no parent is given, so
            // it is not a child of the spawner.
            GameObject _player = Object.Instantiate(playerPrefab, transform.position, transform.rotation);
            // The prefab must carry PlayersHandler on its root object, because GetComponent looks
            // only at that object.
            playersHandler = _player.GetComponent<PlayersHandler>();

            levelManager.playersHandler = playersHandler;
            levelManager.inventory = playersHandler.inventory;
            levelManager.player = playersHandler.playerObject;
            levelManager.actionPlayer = playersHandler.actionPlayerObject;

            // Each controller list is replaced by a new one holding only the rig's matching
            // object, so anything assigned to these lists in the Inspector is discarded.
            controllerHandler.touchControllerElements = new List<GameObject>();
            controllerHandler.touchControllerElements.Add(playersHandler.touchController);
            controllerHandler.gearLControllerElements = new List<GameObject>();
            controllerHandler.gearLControllerElements.Add(playersHandler.leftController);
            controllerHandler.gearRControllerElements = new List<GameObject>();
            controllerHandler.gearRControllerElements.Add(playersHandler.rightController);
            controllerHandler.daydreamRControllerElements = new List<GameObject>();
            controllerHandler.daydreamRControllerElements.Add(playersHandler.daydreamRightController);
            controllerHandler.daydreamLControllerElements = new List<GameObject>();
            controllerHandler.daydreamLControllerElements.Add(playersHandler.daydreamLeftController);

            // LevelManager is initialised before PlayersHandler, and only after all of its fields
            // above are set.
            levelManager.Init();
            playersHandler.Init();
        }

        /// <summary>
        /// Overload taking a fixed direction vector; the next overload takes a Transform instead.
        /// </summary>
        public void SetHeadDirection(GameObject player, Vector3 direction) {
            playersHandler.SetHeadDirection(player, direction);
        }

        public void SetHeadDirection(GameObject player, Transform direction) {
            playersHandler.SetHeadDirection(player, direction);
        }

        public void SwitchToActionPlayer(string action, Transform enemy) {
            playersHandler.SwitchToActionPlayer(action, enemy);
        }

        // Handle player killed
        public void PlayerKilled(PlayerDeathMethod deathMethod) {
            playersHandler.PlayerKilled(deathMethod);
        }

        // Teleport player to new position
        public void ChangePlayerPosition(Transform newPosition) {
            playersHandler.ChangePlayerPosition(newPosition);
        }

        // Start player position change
        public void StartPlayerPositionChange(Transform newPosition, string fadeType) {
            playersHandler.StartPlayerPositionChange(newPosition, fadeType);
        }

        // Finish fade animation after position change
        public void FinishPlayerPositionChange(string fadeType) {
            playersHandler.FinishPlayerPositionChange(fadeType);
        }

        // Enable/disable fade effect
        public void FadeScreen(bool enable) {
            playersHandler.FadeScreen(enable);
        }

        public void SetInputState(bool enable) {
            playersHandler.SetInputState(enable);
        }

        public bool IsPlayerActive() {
            return playersHandler.IsPlayerActive();
        }

        public void SetPlayerHeadDirection(Transform direction) {
            playersHandler.SetPlayerHeadDirection(direction);
        }

        public void SetActionPlayerHeadDirection(Transform direction) {
            playersHandler.SetActionPlayerHeadDirection(direction);
        }

    }
}
