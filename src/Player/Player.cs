/*
 * Switches a player object between play and hand-off. Enabling turns its head, 0.1 s later through
 * PlayersHandler, to face the action player's camera forward direction; disabling holsters the
 * weapons of an active child Loadout, if there is one. Start and Update do nothing.
 */
using UnityEngine;
using Metro2.Controller;

namespace Metro2.Player
{
    public class Player : MonoBehaviour 
    {
        // Use this for initialization
        private void Start()
        {
        }


        // Called once per frame
        private void Update()
        {
        }


        // Set the state of the player
        public void SetState(bool enable)
        {
            if(enable)
            {
                Vector3 lookDirection = LevelManager.instance.actionPlayer.GetComponentInChildren<Camera>(true).transform.forward;

                LevelManager.instance.playersHandler.SetHeadDirection(gameObject, lookDirection);
            }
            else
            {
                Loadout loadout = GetComponentInChildren<Loadout>();

                if(loadout != null) {
                    loadout.HolsterAll();
                }
            }
        }
    }
}
