/*
 * Keeps four weapon objects in step with the inventory's current weapon and swaps between them
 * with a holster-then-draw sequence driven by animator states. The controller's Up, Left, Right
 * and Down events request the pistol, carbine, shotgun and grenade launcher, and each such request
 * passes through CheckWeaponChange. The delayed first draw and the inventory's NewWeapon event
 * force a change instead. The change coroutine holsters the active weapons, polls until their
 * animators sit in Holster, disables all of them, activates and draws the chosen one, polls until
 * it sits in Idle, and only then writes it to the inventory. Update rewrites the ammo text from
 * the inventory every frame.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using Metro2.Controller;

namespace Metro2.Player
{
    /// <summary>
    /// Start, Update and every weapon-change path dereference the four weapon fields and
    /// ammoDisplay without null checks, so they must be assigned in the scene.
    /// </summary>
    public class Loadout : MonoBehaviour
    {
        public Weapon pistol;
        public Weapon carbine;
        public Weapon shotgun;
        public Weapon grenadelauncher;
        public Text ammoDisplay;
        /// <summary>
        /// Weapon drawn by DrawStartWeapon, but it is overwritten by the inventory's currentWeapon
        /// whenever that is not None, so it only decides the draw while the inventory holds no
        /// weapon; None means nothing is drawn.
        /// </summary>
        [SerializeField]
        private WeaponTypes startWeapon;

        /// <summary>
        /// True while WeaponChangeRoutine runs, which makes CheckWeaponChange refuse unforced
        /// switches. If a forced change stops the routine midway, the flag stays true until the
        /// replacement routine reaches its end.
        /// </summary>
        private bool changeInProgress;
        private bool checkNewWeapon;


        /// <summary>
        /// Start runs after the first OnEnable but before the one-second delayed draw, so the
        /// loadout begins with nothing shown. HolsterAll goes first because it only touches weapons
        /// still active in the hierarchy.
        /// </summary>
        private void Start()
        {
            changeInProgress = false;

            HolsterAll();
            DisableAll();
        }

        /// <summary>
        /// Runs on every enable, so each re-enable subscribes the four direction handlers again and
        /// schedules another delayed draw. If the controller singleton does not exist yet, nothing
        /// is subscribed and no draw is scheduled.
        /// </summary>
        private void OnEnable()
        {
            if (ControllerHandler.instance == null) { return; }

            ControllerHandler.instance.Up += SwitchToPistol;
            ControllerHandler.instance.Left += SwitchToCarbine;
            ControllerHandler.instance.Right += SwitchToShotgun;
            ControllerHandler.instance.Down += SwitchToGrenadeLauncher;
            

            // Invoke looks the method up by name and waits one second of scaled game time.
            Invoke("DrawStartWeapon", 1f);
        }

        /// <summary>
        /// Undoes OnEnable's direction subscriptions and, only when DrawStartWeapon added it, the
        /// inventory subscription.
        /// </summary>
        private void OnDisable()
        {
            if (ControllerHandler.instance == null) { return; }

            ControllerHandler.instance.Up -= SwitchToPistol;
            ControllerHandler.instance.Left -= SwitchToCarbine;
            ControllerHandler.instance.Right -= SwitchToShotgun;
            ControllerHandler.instance.Down -= SwitchToGrenadeLauncher;

            if (LevelManager.instance.inventory != null && checkNewWeapon)
            {
                checkNewWeapon = false;
                LevelManager.instance.inventory.NewWeapon -= NewWeapon;
            }
        }


        // Draw the first/current weapon for the Loadout
        private void DrawStartWeapon()
        {
            // The inventory subscription waits for the delayed draw and is skipped when the object
            // was deactivated in the meantime.
            if (gameObject.activeInHierarchy && !checkNewWeapon)
            {
                // The flag records the inventory subscription so OnDisable knows to undo it.
                // Re-enabling runs this again, and OnDisable has cleared the flag in between; a
                // draw still pending from before a quick re-enable finds it set and does not
                // subscribe again.
                checkNewWeapon = true;
                LevelManager.instance.inventory.NewWeapon += NewWeapon;
            }

            // The inventory's weapon wins over the serialized start weapon, so a re-enable redraws
            // the last weapon whose draw completed.
            if (LevelManager.instance.inventory.currentWeapon != WeaponTypes.None)
            {
                startWeapon = LevelManager.instance.inventory.currentWeapon;
            }

            // Check for no start weapon or not meant to be active
            if (startWeapon == WeaponTypes.None || !gameObject.activeInHierarchy)
            {
                HolsterAll();
                DisableAll();
                return;
            }

            // Forced because CheckWeaponChange would reject it: after the step above, startWeapon
            // usually equals the inventory's current weapon, which counts as no change.
            ChangeWeapon(startWeapon, true);
        }

        
        // Called once per frame
        private void Update()
        {
            // The text is refreshed by polling, so inventory changes show within one frame without
            // any event.
            UpdateAmmoDisplay();
        }


        // Change weapon events
        private void SwitchToPistol(object sender, EventArgs e)
        {
            // Direction presses are unforced, so each goes through CheckWeaponChange; sender and
            // event data are ignored.
            ChangeWeapon(WeaponTypes.Pistol, false);
        }

        private void SwitchToCarbine(object sender, EventArgs e)
        {
            ChangeWeapon(WeaponTypes.Carbine, false);
        }

        private void SwitchToShotgun(object sender, EventArgs e)
        {
            ChangeWeapon(WeaponTypes.Shotgun, false);
        }

        private void SwitchToGrenadeLauncher(object sender, EventArgs e)
        {
            ChangeWeapon(WeaponTypes.GrenadeLauncher, false);
        }


        // Change the weapon to newWeapon.
        // Forced is when drawing the weapon the firs time and when retrieving a new weapon.
        public void ChangeWeapon(WeaponTypes newWeapon, bool forced)
        {
            // A forced change skips every test in CheckWeaponChange, including changeInProgress,
            // ammo and the same-weapon test, so forcing the held weapon still replays the holster
            // and draw.
            if (!CheckWeaponChange(newWeapon) && forced == false) { return; }

            // A forced change replaces one still running, so only the last one chosen completes.
            StopAllCoroutines();
            StartCoroutine(WeaponChangeRoutine(newWeapon));
        }

        // Handles the weapon change routine
        private IEnumerator WeaponChangeRoutine(WeaponTypes newWeapon)
        {
            changeInProgress = true;

            // Only sets the Draw bools to false; the holster animations play while the loop below
            // waits.
            HolsterAll();

            // Polls every 0.3 s with no time limit. If no weapon object is active in the
            // hierarchy, CheckHolster is true at once and there is no wait; otherwise the switch
            // waits at least one 0.3 s step.
            while (!CheckHolster())
            {
                yield return new WaitForSeconds(0.3f);
            }

            // The holstered weapons are deactivated only here, after their animators reach
            // Holster, so none disappears mid-animation.
            DisableAll();

            DrawWeapon(newWeapon);

            // A None target is ready at once; otherwise the target's object must be active and its
            // animator in Idle, so this waits out the draw animation.
            while (!CheckWeaponReady(newWeapon))
            {
                yield return new WaitForSeconds(0.3f);
            }

            // Written only after the draw finishes, so during a switch the inventory, the ammo
            // text and the same-weapon test still see the previous weapon.
            LevelManager.instance.inventory.currentWeapon = newWeapon;
            
            changeInProgress = false;
        }
        

        // Disable all weapons
        public void DisableAll()
        {
            // Only calls ActivateWeapon(false) on each weapon; the Draw bools and any running
            // change routine are left as they are.
            pistol.ActivateWeapon(false);
            carbine.ActivateWeapon(false);
            shotgun.ActivateWeapon(false);
            grenadelauncher.ActivateWeapon(false);
        }

        // Holster all enabled weapons
        public void HolsterAll()
        {
            // Weapons not active in the hierarchy are skipped. Player.SetState calls this when the
            // player is switched off.
            if (pistol.gameObject.activeInHierarchy) { pistol.animator.SetBool("Draw", false); }
            if (carbine.gameObject.activeInHierarchy) { carbine.animator.SetBool("Draw", false); }
            if (shotgun.gameObject.activeInHierarchy) { shotgun.animator.SetBool("Draw", false); }
            if (grenadelauncher.gameObject.activeInHierarchy) { grenadelauncher.animator.SetBool("Draw", false); }
        }

        // Draws weapon
        private bool DrawWeapon(WeaponTypes weapon)
        {
            // Additional check if the weapon isn't holster
            if (!CheckHolster()) { return false; }

            DisableAll();

            switch (weapon)
            {
                case WeaponTypes.Pistol:
                    {
                        pistol.ActivateWeapon(true);
                        pistol.animator.SetBool("Draw", true);
                        break;
                    }
                case WeaponTypes.Carbine:
                    {
                        carbine.ActivateWeapon(true);
                        carbine.animator.SetBool("Draw", true);
                        break;
                    }
                case WeaponTypes.Shotgun:
                    {
                        shotgun.ActivateWeapon(true);
                        shotgun.animator.SetBool("Draw", true);
                        break;
                    }
                case WeaponTypes.GrenadeLauncher:
                    {
                        grenadelauncher.ActivateWeapon(true);
                        grenadelauncher.animator.SetBool("Draw", true);
                        break;
                    }
                // None and any other value leave every weapon disabled, and the method still
                // returns true.
                default:
                    {
                        break;
                    }
            }

            return true;
        }


        // Check if weapon(s) are holstered
        private bool CheckHolster()
        {
            // Returns false at the first active weapon whose layer-0 state is not Holster, and
            // true when every active weapon is in Holster or none is active. During a transition
            // the current state is still the source state, so a weapon counts as holstered only
            // once the transition into Holster has finished.
            AnimatorStateInfo stateInfo = new AnimatorStateInfo();

            // Check Pistol
            if (pistol.gameObject.activeInHierarchy)
            {
                stateInfo = pistol.animator.GetCurrentAnimatorStateInfo(0);

                if (!stateInfo.IsName("Holster"))
                {
                    return false;
                }
            }

            // Check Carbine
            if (carbine.gameObject.activeInHierarchy)
            {
                stateInfo = carbine.animator.GetCurrentAnimatorStateInfo(0);

                if (!stateInfo.IsName("Holster"))
                {
                    return false;
                }
            }

            // Check Shotgun
            if (shotgun.gameObject.activeInHierarchy)
            {
                stateInfo = shotgun.animator.GetCurrentAnimatorStateInfo(0);

                if (!stateInfo.IsName("Holster"))
                {
                    return false;
                }
            }

            // Check GrenadeLauncher
            if (grenadelauncher.gameObject.activeInHierarchy)
            {
                stateInfo = grenadelauncher.animator.GetCurrentAnimatorStateInfo(0);

                if (!stateInfo.IsName("Holster"))
                {
                    return false;
                }
            }

            return true;
        }

        // Checks if the weapon is ready for use
        private bool CheckWeaponReady(WeaponTypes newWeapon)
        {
            AnimatorStateInfo stateInfo = new AnimatorStateInfo();

            // None needs no draw, so it is ready at once; for the others, an inactive object or
            // any state but Idle leaves the result false.
            switch (newWeapon)
            {
                case WeaponTypes.None:
                    {
                        return true;
                    }
                case WeaponTypes.Pistol:
                    {
                        if (pistol.gameObject.activeInHierarchy)
                        {
                            stateInfo = pistol.animator.GetCurrentAnimatorStateInfo(0);

                            if (stateInfo.IsName("Idle"))
                            {
                                return true;
                            }
                        }
                        break;
                    }
                case WeaponTypes.Carbine:
                    {
                        if (carbine.gameObject.activeInHierarchy)
                        {
                            stateInfo = carbine.animator.GetCurrentAnimatorStateInfo(0);

                            if (stateInfo.IsName("Idle"))
                            {
                                return true;
                            }
                        }
                        break;
                    }
                case WeaponTypes.Shotgun:
                    {
                        if (shotgun.gameObject.activeInHierarchy)
                        {
                            stateInfo = shotgun.animator.GetCurrentAnimatorStateInfo(0);

                            if (stateInfo.IsName("Idle"))
                            {
                                return true;
                            }
                        }
                        break;
                    }
                case WeaponTypes.GrenadeLauncher:
                    {
                        if (grenadelauncher.gameObject.activeInHierarchy)
                        {
                            stateInfo = grenadelauncher.animator.GetCurrentAnimatorStateInfo(0);

                            if (stateInfo.IsName("Idle"))
                            {
                                return true;
                            }
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            return false;
        }


        // Check if the weapon change is allowed
        private bool CheckWeaponChange(WeaponTypes newWeapon)
        {
            // The weapon HUD being off blocks switching only on a Touch controller or while
            // level completion is enabled.
            if (!GlobalEventsAndFlags.instance.WeaponHudEnabled &&
                (ControllerHandler.instance.currentController == ControllerType.Touch || GlobalEventsAndFlags.instance.LevelCompletionEnabled)) 
            { return false; }
            // These refusals cover only unforced changes: pressing the held weapon's direction, or
            // any direction during a switch or while the execution HUD is shown, does nothing.
            if (changeInProgress) { return false; }
            if (newWeapon == LevelManager.instance.inventory.currentWeapon) { return false; }
            if (GlobalEventsAndFlags.instance.ExecutionHUDEnabled) { return false; }

            // Every weapon that is both active in the hierarchy and flagged isActive must sit in
            // Idle on layer 0; any other state, such as a draw still playing, blocks the switch.
            AnimatorStateInfo stateInfo = new AnimatorStateInfo();

            // Check Pistol
            if (pistol.gameObject.activeInHierarchy && pistol.isActive)
            {
                stateInfo = pistol.animator.GetCurrentAnimatorStateInfo(0);

                if (!stateInfo.IsName("Idle"))
                {
                    return false;
                }
            }

            // Check Carbine
            if (carbine.gameObject.activeInHierarchy && carbine.isActive)
            {
                stateInfo = carbine.animator.GetCurrentAnimatorStateInfo(0);

                if (!stateInfo.IsName("Idle"))
                {
                    return false;
                }
            }

            // Check Shotgun
            if (shotgun.gameObject.activeInHierarchy && shotgun.isActive)
            {
                stateInfo = shotgun.animator.GetCurrentAnimatorStateInfo(0);

                if (!stateInfo.IsName("Idle"))
                {
                    return false;
                }
            }

            // Check GrenadeLauncher
            if (grenadelauncher.gameObject.activeInHierarchy && grenadelauncher.isActive)
            {
                stateInfo = grenadelauncher.animator.GetCurrentAnimatorStateInfo(0);

                if (!stateInfo.IsName("Idle"))
                {
                    return false;
                }
            }
            
            // Check ammo level for pistol
            if (newWeapon == WeaponTypes.Pistol)
            {
                // A weapon can be chosen while its ammo or its magazine is above zero; only both
                // at zero or below refuse it. Example: ammo 0 with magazine 3 passes, while ammo 0
                // with magazine 0 is refused.
                if (LevelManager.instance.inventory.pistol.ammo <= 0 && LevelManager.instance.inventory.pistol.magazine <= 0)
                {
                    return false;
                }
            }

            // Check ammo level for carbine
            if (newWeapon == WeaponTypes.Carbine)
            {
                if (LevelManager.instance.inventory.carbine.ammo <= 0 && LevelManager.instance.inventory.carbine.magazine <= 0)
                {
                    return false;
                }
            }

            // Check ammo level for shotgun
            if (newWeapon == WeaponTypes.Shotgun)
            {
                if (LevelManager.instance.inventory.shotgun.ammo <= 0 && LevelManager.instance.inventory.shotgun.magazine <= 0)
                {
                    return false;
                }
            }

            // Check ammo level for grenadelauncher
            if (newWeapon == WeaponTypes.GrenadeLauncher)
            {
                if (LevelManager.instance.inventory.grenadelauncher.ammo <= 0 && LevelManager.instance.inventory.grenadelauncher.magazine <= 0)
                {
                    return false;
                }
            }

            return true;
        }
        
        private void UpdateAmmoDisplay()
        {
            // Hides the text for None and shows magazine/ammo for the other weapons; the pistol
            // shows only its magazine followed by "/ --". Example: a carbine with magazine 12 and
            // ammo 60 shows "12/60".
            switch (LevelManager.instance.inventory.currentWeapon)
            {
                case WeaponTypes.None:
                    {
                        // SetActive is only called when the state has to change, not on every
                        // frame.
                        if (ammoDisplay.gameObject.activeInHierarchy)
                        {
                            ammoDisplay.gameObject.SetActive(false);
                        }
                        break;
                    }
                case WeaponTypes.Pistol:
                    {
                        if (!ammoDisplay.gameObject.activeInHierarchy)
                        {
                            ammoDisplay.gameObject.SetActive(true);
                        }

                        ammoDisplay.text = LevelManager.instance.inventory.pistol.magazine + "/ --";
                        break;
                    }
                case WeaponTypes.Carbine:
                    {
                        if (!ammoDisplay.gameObject.activeInHierarchy)
                        {
                            ammoDisplay.gameObject.SetActive(true);
                        }

                        ammoDisplay.text = LevelManager.instance.inventory.carbine.magazine + "/" + LevelManager.instance.inventory.carbine.ammo;
                        break;
                    }
                case WeaponTypes.Shotgun:
                    {
                        if (!ammoDisplay.gameObject.activeInHierarchy)
                        {
                            ammoDisplay.gameObject.SetActive(true);
                        }

                        ammoDisplay.text = LevelManager.instance.inventory.shotgun.magazine + "/" + LevelManager.instance.inventory.shotgun.ammo;
                        break;
                    }
                case WeaponTypes.GrenadeLauncher:
                    {
                        if (!ammoDisplay.gameObject.activeInHierarchy)
                        {
                            ammoDisplay.gameObject.SetActive(true);
                        }

                        ammoDisplay.text = LevelManager.instance.inventory.grenadelauncher.magazine + "/" + LevelManager.instance.inventory.grenadelauncher.ammo;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            // Check if the hud is hidden
            if(GlobalEventsAndFlags.instance.hideHUD)
            {
                // Sets only the alpha to 0 and keeps the RGB, so the text stays active and keeps
                // updating but cannot be seen.
                ammoDisplay.color = new Color(ammoDisplay.color.r, ammoDisplay.color.g, ammoDisplay.color.b, 0);
            }
        }


        // New weapon acquired
        private void NewWeapon(object sender, EventArgs e)
        {
            // Forced, so a newly acquired weapon is drawn even during a change, mid-animation or
            // with no ammo.
            ChangeWeapon(LevelManager.instance.inventory.newWeapon, true);
        }
    }
}
