/*
 * Supplies a PlayMaker state machine with the checks and waits its tutorial steps need. Each Wait
 * method subscribes to a ControllerHandler or GlobalEventsAndFlags event and sends "Tutorial" to
 * fsm once the condition is met, unsubscribing so that wait completes once. The getters report
 * whether all shooting targets or the weapon crate are gone. It also tracks whether Touch is the
 * current controller.
 */
using UnityEngine;
using Metro2.Controller;
using Metro2.Enemies;
using System.Collections.Generic;

namespace Metro2
{
    public class TutorialHandler : MonoBehaviour
    {
        [SerializeField]
        private PlayMakerFSM fsm;
        /// <summary>
        /// Counts down and is never reset. A later WaitForFire after reaching zero sends the event
        /// on the very next shot, because the value goes to -1.
        /// </summary>
        [SerializeField]
        private int fireCounter = 5;
        [SerializeField]
        private GameObject weaponCrate;
        [SerializeField]
        private List<GameObject> shootingTargets;
        [SerializeField]
        private GameObject execEnemy;
        private bool execFired = false;

        [HideInInspector]
        public bool isTouchController;

        private void Start()
        {
            // Sets the initial value before subscribing, so isTouchController is correct from
            // Start onward.
            ControllerChanged(null, null);
            ControllerHandler.instance.OnControllerChanged += ControllerChanged;
        }

        private void Update()
        {

        }

        private void ControllerChanged(object sender, System.EventArgs e)
        {
            if (ControllerHandler.instance.currentController == ControllerType.Touch)
                isTouchController = true;
            else
                isTouchController = false;
        }

        public ControllerType GetCurrentController()
        {
            return ControllerHandler.instance.currentController;
        }

        public void WaitForFire()
        {
            ControllerHandler.instance.Fire += FireCounter;
        }

        private void FireCounter(object sender, System.EventArgs e)
        {
            fireCounter--;
            if (fireCounter <= 0)
            {
                ControllerHandler.instance.Fire -= FireCounter;
                fsm.SendEvent("Tutorial");
            }
        }

        public void WaitForReload()
        {
            ControllerHandler.instance.Reload += Reload;
        }

        private void Reload(object sender, System.EventArgs e)
        {
            fsm.SendEvent("Tutorial");
            ControllerHandler.instance.Reload -= Reload;
        }

        public bool GetShootingTargetsState()
        {
            // Destroyed targets read as null and are pruned. The result is true once every target
            // is gone, or when the list is empty.
            shootingTargets.RemoveAll(i => i == null);
            if (shootingTargets.Count > 0)
                return false;

            return true;
        }

        public void WaitForExecution()
        {
            // Runs at most once per component because of execFired. If the enemy is inactive or
            // comfort mode is on, nothing is sent.
            if (execEnemy.activeInHierarchy && !execFired && !GlobalEventsAndFlags.instance.comfortMode)
            {
                execFired = true;
                Invoke("Execution", 3f);
            }
        }

        private void Execution()
        {
            fsm.SendEvent("Tutorial");
        }

        public bool GetWeaponCrateState()
        {
            // A destroyed crate reads as null under Unity's equality.
            if (weaponCrate == null)
                return true;
            return false;
        }

        public void WaitForWeaponHUD()
        {
            GlobalEventsAndFlags.instance.OnWeaponHUDChanged += WeaponHUD;
        }

        private void WeaponHUD(object sender, System.EventArgs e)
        {
            GlobalEventsAndFlags.instance.OnWeaponHUDChanged -= WeaponHUD;
            fsm.SendEvent("Tutorial");
        }
    }
}
