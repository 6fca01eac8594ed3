/*
 * Player weapon logic driven by controller events and animation events. Fire and Reload come from
 * ControllerHandler events and only set Animator triggers or bools; the clips then call AnimShot,
 * AnimReload and the other public Anim methods, which spawn projectiles and change the WeaponData
 * counts taken from the inventory in Start. Accuracy drops when the camera turns quickly or a shot
 * is fired, recovers over time, widens projectile spread on the touch controller and is shown on
 * the crosshair. ActivateWeapon gates input and hides the renderers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Metro2.Controller;
using Metro2.Enemies;

namespace Metro2.Player {
    [Serializable]
    public class WeaponPart {
        public string name;
        public GameObject gameObject;
    }

    public class Weapon : MonoBehaviour {

        [SerializeField]
        private ParticleSystem muzzleFlash;
        [SerializeField]
        private GameObject projectile;
        [SerializeField]
        private string shotSound;
        [SerializeField]
        private AudioSource audioSource;
        [SerializeField]
        private bool reloadOneByOne;
        [SerializeField]
        private float pelletSpread;

        public WeaponTypes type;
        public Transform muzzle;
        public Crosshair crosshair;
        public List<WeaponPart> weaponParts;
        /// <summary>
        /// Ranges from 0 to 1, where 1 is full accuracy; shots and head turns lower it and it
        /// recovers toward 1 over time.
        /// </summary>
        private float currentAccuracy;
        /// <summary>
        /// Camera forward from the previous frame, used to measure how far the view turned since
        /// then.
        /// </summary>
        private Vector3 accuracyRefDirection;

        /// <summary>
        /// Set only through ActivateWeapon; Fire, Reload and the crosshair all require it.
        /// </summary>
        public bool isActive { get; private set; }

        [SerializeField]
        private string emptySound = "EmptyGun";

        [SerializeField]
        private int pelletCount = 1;
        [SerializeField]
        private float accuracyMp = 3f;
        [SerializeField]
        private float accuracyInertia = 1f;
        [SerializeField]
        private float accuracySensitivity = 3f;
        [SerializeField]
        private float accuracyFireEffect = 0.2f;
        [SerializeField]
        private GameObject ammoShellPrefab;
        [SerializeField]
        private Transform ammoShellTransform;
        [SerializeField]
        private Vector3 ammoShellThrowForce;

        public Animator animator;
        /// <summary>
        /// Magazine and ammo counts for this weapon, taken from the inventory according to type in
        /// Start.
        /// </summary>
        private WeaponData weaponData;
        private Camera weaponCamera;

        private void Start() {
            muzzleFlash.Stop();
            muzzleFlash.Clear();
            // Requires LevelManager.instance.player to be set and to have a Camera among its
            // children.
            weaponCamera = LevelManager.instance.player.GetComponentInChildren<Camera>();
            switch (type) {
            case WeaponTypes.Pistol:
                weaponData = LevelManager.instance.inventory.pistol;
                break;
            case WeaponTypes.Carbine:
                weaponData = LevelManager.instance.inventory.carbine;
                break;
            case WeaponTypes.Shotgun:
                weaponData = LevelManager.instance.inventory.shotgun;
                break;
            case WeaponTypes.GrenadeLauncher:
                weaponData = LevelManager.instance.inventory.grenadelauncher;
                break;
            default:
                break;
            }

            currentAccuracy = 1f;
            // Seeding the reference with the current view means the first frame measures no turn.
            accuracyRefDirection = weaponCamera.transform.forward;
        }

        /// <summary>
        /// Subscribes while enabled and unsubscribes when disabled, so a disabled weapon gets no
        /// input; if ControllerHandler has no instance yet, nothing is subscribed.
        /// </summary>
        private void OnEnable() {
            if (ControllerHandler.instance == null) {
                return;
            }
            ControllerHandler.instance.Fire += Fire;
            ControllerHandler.instance.Reload += Reload;
        }

        private void OnDisable() {
            if (ControllerHandler.instance == null) {
                return;
            }
            ControllerHandler.instance.Fire -= Fire;
            ControllerHandler.instance.Reload -= Reload;
        }

        private void Update() {
            UpdateCrosshair();
            UpdateAccuracy();
        }

        private void UpdateCrosshair() {
            if (animator == null) {
                animator = GetComponent<Animator>();
            }
            // Layer 0 state tags decide visibility: the crosshair shows only in states tagged
            // Crosshair while the weapon is active.
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (crosshair != null && isActive && stateInfo.IsTag("Crosshair")) {
                crosshair.EnableCrosshair();
                crosshair.SetAccuracy(currentAccuracy);
            } else if (crosshair != null) {
                crosshair.DisableCrosshair();
            }
        }

        private void UpdateAccuracy() {
            // Angle in degrees between this frame's view direction and last frame's.
            float angle = Vector3.Angle(weaponCamera.transform.forward, accuracyRefDirection);
            // A turn larger than accuracySensitivity degrees in one frame pulls accuracy down at
            // twice the recovery rate; otherwise it eases back toward 1 at a rate set by
            // accuracyInertia.
            if (angle > accuracySensitivity) {
                angle = Mathf.Clamp(angle, accuracySensitivity, 1f);
                currentAccuracy = Mathf.Lerp(currentAccuracy, 1f - angle, Time.deltaTime * accuracyInertia * 2f);
            } else {
                currentAccuracy = Mathf.Lerp(currentAccuracy, 1f, Time.deltaTime * accuracyInertia);
            }
            currentAccuracy = Mathf.Clamp(currentAccuracy, 0f, 1f);

            // Stored after use so the next frame compares against this one.
            accuracyRefDirection = weaponCamera.transform.forward;
        }

        private void Fire(object sender, EventArgs e) {
            if (!isActive) {
                return;
            }
            if (animator == null) {
                animator = GetComponent<Animator>();
            }
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            // In one-by-one mode, pressing fire during the Reload state ends the reload instead of
            // shooting.
            if (reloadOneByOne && stateInfo.IsName("Reload")) {
                animator.SetBool("Reload", false);
                SendMessage("FinishOneByOneReloadAnimator", SendMessageOptions.DontRequireReceiver);
                return;
            }
            // Shots are accepted only from the Idle state, so input during other animations is
            // dropped, not buffered.
            if (!stateInfo.IsName("Idle")) {
                return;
            }
            if (weaponData.magazine <= 0) {
                AudioHandler.instance.PlayOneShot(emptySound, audioSource);
                // auto weapon handling
                if (LevelManager.instance.inventory.AutoWeaponHandling) {
                    if (weaponData.ammo <= 0) {
                        // no ammo, this weapon is no longer useful
                        LevelManager.instance.inventory.NoAmmo();
                    } else {
                        // try to reload
                        Reload(this, null);
                    }
                }
                return;
            }
            // This only starts the animation; the shot itself happens when the clip calls
            // AnimShot.
            animator.SetTrigger("Fire");
        }

        private void Reload(object sender, EventArgs e) {
            if (!isActive) {
                return;
            }
            if (animator == null) {
                animator = GetComponent<Animator>();
            }
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            // Reload is refused when the magazine is full, the weapon is busy, no spare ammo
            // remains, or a HUD is open on the touchpad.
            if (((GlobalEventsAndFlags.instance.WeaponHudEnabled || GlobalEventsAndFlags.instance.ExecutionHUDEnabled) && ControllerHandler.instance.currentController == ControllerType.Touch) ||
                weaponData.magazine == weaponData.magazineSize || !stateInfo.IsName("Idle") || weaponData.ammo <= 0) {
                return;
            }
            // One-by-one reloading holds a Reload bool that AnimReload or Fire clears, while the
            // normal mode uses a one-shot trigger; the SendMessage calls reach a ReloadAnimator on
            // this object if there is one.
            if (reloadOneByOne) {
                animator.SetBool("Reload", true);
                SendMessage("StartOneByOneReloadAnimator", SendMessageOptions.DontRequireReceiver);
            } else {
                animator.SetTrigger("Reload");
                SendMessage("StartReloadAnimator", SendMessageOptions.DontRequireReceiver);
            }

            // A 20 percent chance of a reload voice line, and only when some enemy is within 7
            // units.
            if (GlobalEventsAndFlags.instance.Enemies.Exists(i => Vector3.Distance(i.transform.position, transform.position) < 7f) && UnityEngine.Random.Range(0, 100) < 20) {
                AudioHandler.instance.PlayVoiceover("Reload", 10f);
            }
        }

        /// <summary>
        /// Called by the firing animation; spawns pelletCount projectiles and uses one round.
        /// </summary>
        public void AnimShot() {
            muzzleFlash.Stop();
            muzzleFlash.Clear();
            muzzleFlash.Play();
            // Each shot costs accuracyFireEffect; with the default 0.2, five shots in quick
            // succession take full accuracy to 0 before recovery.
            currentAccuracy -= accuracyFireEffect;
            currentAccuracy = Mathf.Clamp(currentAccuracy, 0f, 1f);
            // Spread is capped at half accuracy, and only applies on the touchpad, where aim follows
            // the head; other controllers aim from the muzzle without drift.
            float pelletAcc = Mathf.Clamp(currentAccuracy, 0.5f, 1f);
            if (ControllerHandler.instance.currentController != ControllerType.Touch) {
                pelletAcc = 1f;
            }
            for (int i = 0; i < pelletCount; i++) {
                // On touch the ray starts at the camera so projectiles head to what the player
                // looks at; with other controllers it follows the muzzle.
                Ray ray = new Ray(weaponCamera.transform.position, weaponCamera.transform.forward);
                if (ControllerHandler.instance.currentController != ControllerType.Touch) {
                    ray = new Ray(muzzle.position, muzzle.forward);
                }
                RaycastHit hit;
                // If nothing is hit within 200 units, the projectile aims at a point 20 units
                // along the ray.
                Vector3 direction = ray.GetPoint(20f) - muzzle.position;
                // The Execution layer is left out of the aim raycast.
                if (Physics.Raycast(ray, out hit, 200f, ~(1 << LayerMask.NameToLayer("Execution")))) {
                    direction = hit.point - muzzle.position;
                }
                // Random rotation of up to (1 - pelletAcc) * accuracyMp degrees per axis; at
                // pelletAcc 0.5 and accuracyMp 3, each axis gets up to 1.5 degrees.
                direction = Quaternion.Euler(
                    UnityEngine.Random.Range(-1f * (1f - pelletAcc), 1f - pelletAcc) * accuracyMp,
                    UnityEngine.Random.Range(-1f * (1f - pelletAcc), 1f - pelletAcc) * accuracyMp,
                    UnityEngine.Random.Range(-1f * (1f - pelletAcc), 1f - pelletAcc) * accuracyMp
                ) * direction;
                // Extra per-pellet rotation of up to half of pelletSpread degrees on each axis.
                if (pelletSpread != 0f) {
                    direction = Quaternion.Euler(
                        UnityEngine.Random.Range(-pelletSpread, pelletSpread) * 0.5f,
                        UnityEngine.Random.Range(-pelletSpread, pelletSpread) * 0.5f,
                        UnityEngine.Random.Range(-pelletSpread, pelletSpread) * 0.5f
                    ) * direction;
                }
                PoolManager.instance.InstantiateObject(projectile, muzzle.position, Quaternion.LookRotation(direction), null);
            }

            AudioHandler.instance.PlayOneShot(shotSound, audioSource);
            // The magazine drops by one per call, whatever pelletCount is.
            weaponData.magazine--;
        }

        /// <summary>
        /// Called by the reload animation. In one-by-one mode each call loads one round and ends
        /// the reload once ammo runs out or the magazine is full; otherwise the magazine is filled
        /// from the combined pool in one go.
        /// </summary>
        public void AnimReload() {
            if (animator == null) {
                animator = GetComponent<Animator>();
            }
            if (reloadOneByOne) {
                if (weaponData.ammo > 0) {
                    weaponData.magazine++;
                    weaponData.ammo--;
                }
                if (weaponData.ammo <= 0 || weaponData.magazine == weaponData.magazineSize) {
                    animator.SetBool("Reload", false);
                    SendMessage("FinishOneByOneReloadAnimator", SendMessageOptions.DontRequireReceiver);
                }
            } else {
                // Example: magazine 2, ammo 10, size 8 gives magazine 8 and ammo 4; magazine 2,
                // ammo 3 gives magazine 5 and ammo 0.
                int sum = weaponData.ammo + weaponData.magazine;
                if (sum >= weaponData.magazineSize) {
                    weaponData.magazine = weaponData.magazineSize;
                    weaponData.ammo = sum - weaponData.magazineSize;
                } else {
                    weaponData.magazine = sum;
                    weaponData.ammo = 0;
                }
            }
            // The pistol's spare ammo is set back to one full magazine after every reload call, so
            // its reload pool is refilled each time.
            if (type == WeaponTypes.Pistol) {
                weaponData.ammo = weaponData.magazineSize;
            }
        }

        #region AEs
        public void AnimPlaySound(string audioBankUnit) {
            AudioHandler.instance.PlayOneShot(audioBankUnit, audioSource);
        }

        public void AnimPlaySoundLocal(string audioBankUnit) {
            AudioHandler.instance.PlayOneShot(audioBankUnit, gameObject, true);
        }

        public void AnimEnable(string partName) {
            // partName may list several parts separated by commas; names matching no part are
            // skipped, and a name with surrounding spaces does not match.
            string[] names = partName.Split(',');
            for (int i = 0; i < names.Length; i++) {
                string name = names[i];
                WeaponPart part = weaponParts.Find(p => p.name == name);
                if (part != null) {
                    part.gameObject.SetActive(true);
                }
            }
        }

        public void AnimDisable(string partName) {
            string[] names = partName.Split(',');
            for (int i = 0; i < names.Length; i++) {
                string name = names[i];
                WeaponPart part = weaponParts.Find(p => p.name == name);
                if (part != null) {
                    part.gameObject.SetActive(false);
                }
            }
        }

        public void AnimSpawnAmmoShell() {
            // Weapons with no shell prefab or eject point skip this silently.
            if (ammoShellPrefab == null || ammoShellTransform == null) {
                return;
            }
            GameObject ammoShell = PoolManager.instance.InstantiateObject(ammoShellPrefab, ammoShellTransform.position, ammoShellTransform.rotation, null);
            Vector3 force = ammoShellThrowForce;
            // When a car is present, its velocity is added in the shell's local space so shells
            // keep moving with the vehicle instead of being left behind.
            if (LevelManager.instance.car != null) {
                force += ammoShell.transform.InverseTransformDirection(LevelManager.instance.car.velocity);
            }
            // VelocityChange applies the force as an instant velocity change regardless of mass;
            // the shell needs a Rigidbody and goes back to the pool after 1 second.
            ammoShell.GetComponent<Rigidbody>().AddRelativeForce(force, ForceMode.VelocityChange);
            PoolManager.instance.DestroyObject(ammoShell, 1f);
        }
        #endregion

        /// <summary>
        /// Renderers are toggled instead of the GameObject, so a hidden weapon stays enabled and
        /// keeps its input subscriptions.
        /// </summary>
        public void ActivateWeapon(bool enable) {
            isActive = enable;
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in renderers) {
                rend.enabled = isActive;
            }
        }
    }
}
