/*
 * Shows a weapon selection panel while the player's camera looks at this object. Each frame a
 * 3-unit ray from the camera decides whether the panel is active, and changes go to
 * GlobalEventsAndFlags.WeaponHudEnabled. The border and four weapon silhouettes then ease toward
 * their target colours. A silhouette shows only for a weapon with ammo or a loaded magazine, and
 * the equipped weapon uses activeColor. Images that have faded out are deactivated.
 */
using UnityEngine;

using UnityEngine.UI;

namespace Metro2.Player
{
    public class WeaponSelectorHUD : MonoBehaviour
    {
        public Transform hud;
        public Color baseColor;
        public Color activeColor;
        public Image border;
        public Image pistolSil;
        public Image carbineSil;
        public Image shotgunSil;
        public Image grenadeSil;

        bool isActive;

        Camera cam;

        void Start()
        {
            // Requires LevelManager's player to exist when Start runs; the gaze test uses the
            // first Camera found under the player.
            cam = LevelManager.instance.player.GetComponentInChildren<Camera>();
            isActive = false;
            GlobalEventsAndFlags.instance.WeaponHudEnabled = isActive;
            // Every image starts fully transparent in baseColor, so the first fade-in begins from
            // invisible.
            border.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0);
            pistolSil.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0);
            carbineSil.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0);
            shotgunSil.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0);
            grenadeSil.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0);
        }

        void Update()
        {
            bool wasActive = isActive;

            RaycastHit hit;
            Ray ray = new Ray(cam.transform.position, cam.transform.forward);
            // The mask covers every layer except Player, so the player's own colliders do not
            // block the ray.
            if (Physics.Raycast(ray, out hit, 3, ~(1 << LayerMask.NameToLayer("Player"))))
            {
                // The panel is active only when the first thing the ray hits is this object, so
                // anything in front of it hides the panel.
                if (hit.transform == gameObject.transform)
                {
                    isActive = true;
                }
                else
                {
                    isActive = false;
                }
            }
            else
            {
                isActive = false;
            }

            if (wasActive != isActive)
            {
                wasActive = isActive;
                GlobalEventsAndFlags.instance.WeaponHudEnabled = isActive;
            }

            // Points the hud's forward along this object's down axis and uses the camera's up as
            // its up, which keeps the panel upright for the viewer.
            hud.rotation = Quaternion.LookRotation(-transform.up, cam.transform.up);

            if (isActive)
            {
                border.gameObject.SetActive(true);
                // Lerping by deltaTime * 5 closes about 8% of the remaining gap per frame at 60
                // fps: an easing curve, not a fixed-length fade.
                border.color = Color.Lerp(border.color, baseColor, Time.deltaTime * 5);
            }
            else
            {
                // The alpha is tested before this frame's fade step, so the image is switched off
                // once an earlier frame has taken it below 0.01.
                if (border.color.a < 0.01f)
                    border.gameObject.SetActive(false);
                border.color = Color.Lerp(border.color, new Color(baseColor.r, baseColor.g, baseColor.b, 0), Time.deltaTime * 5);
            }

            // A silhouette appears only while the panel is active and the weapon has reserve ammo
            // or magazine rounds; a pistol with 0 and 0 stays hidden.
            if (isActive && (LevelManager.instance.inventory.pistol.ammo > 0 || LevelManager.instance.inventory.pistol.magazine > 0))
            {
                pistolSil.gameObject.SetActive(true);
                if (LevelManager.instance.inventory.currentWeapon == WeaponTypes.Pistol)
                {
                    pistolSil.color = Color.Lerp(pistolSil.color, activeColor, Time.deltaTime * 5);
                }
                else
                {
                    pistolSil.color = Color.Lerp(pistolSil.color, baseColor, Time.deltaTime * 5);
                }
            }
            else
            {
                if (pistolSil.color.a < 0.01f)
                    pistolSil.gameObject.SetActive(false);

                // While hiding, the fade keeps the hue it was showing and only takes alpha to 0,
                // so the equipped weapon fades out in activeColor.
                if (LevelManager.instance.inventory.currentWeapon == WeaponTypes.Pistol)
                    pistolSil.color = Color.Lerp(pistolSil.color, new Color(activeColor.r, activeColor.g, activeColor.b, 0), Time.deltaTime * 5);
                else
                    pistolSil.color = Color.Lerp(pistolSil.color, new Color(baseColor.r, baseColor.g, baseColor.b, 0), Time.deltaTime * 5);
            }

            // The carbine, shotgun and grenade launcher blocks repeat the pistol logic with their
            // own inventory entries and WeaponTypes values.
            if (isActive && (LevelManager.instance.inventory.carbine.ammo > 0 || LevelManager.instance.inventory.carbine.magazine > 0))
            {
                carbineSil.gameObject.SetActive(true);
                if (LevelManager.instance.inventory.currentWeapon == WeaponTypes.Carbine)
                {
                    carbineSil.color = Color.Lerp(carbineSil.color, activeColor, Time.deltaTime * 5);
                }
                else
                {
                    carbineSil.color = Color.Lerp(carbineSil.color, baseColor, Time.deltaTime * 5);
                }
            }
            else
            {
                if (carbineSil.color.a < 0.01f)
                    carbineSil.gameObject.SetActive(false);

                if (LevelManager.instance.inventory.currentWeapon == WeaponTypes.Carbine)
                    carbineSil.color = Color.Lerp(carbineSil.color, new Color(activeColor.r, activeColor.g, activeColor.b, 0), Time.deltaTime * 5);
                else
                    carbineSil.color = Color.Lerp(carbineSil.color, new Color(baseColor.r, baseColor.g, baseColor.b, 0), Time.deltaTime * 5);
            }

            if (isActive && (LevelManager.instance.inventory.shotgun.ammo > 0 || LevelManager.instance.inventory.shotgun.magazine > 0))
            {
                shotgunSil.gameObject.SetActive(true);
                if (LevelManager.instance.inventory.currentWeapon == WeaponTypes.Shotgun)
                {
                    shotgunSil.color = Color.Lerp(shotgunSil.color, activeColor, Time.deltaTime * 5);
                }
                else
                {
                    shotgunSil.color = Color.Lerp(shotgunSil.color, baseColor, Time.deltaTime * 5);
                }
            }
            else
            {
                if (shotgunSil.color.a < 0.01f)
                    shotgunSil.gameObject.SetActive(false);

                if (LevelManager.instance.inventory.currentWeapon == WeaponTypes.Shotgun)
                    shotgunSil.color = Color.Lerp(shotgunSil.color, new Color(activeColor.r, activeColor.g, activeColor.b, 0), Time.deltaTime * 5);
                else
                    shotgunSil.color = Color.Lerp(shotgunSil.color, new Color(baseColor.r, baseColor.g, baseColor.b, 0), Time.deltaTime * 5);
            }

            if (isActive && (LevelManager.instance.inventory.grenadelauncher.ammo > 0 || LevelManager.instance.inventory.grenadelauncher.magazine > 0))
            {
                grenadeSil.gameObject.SetActive(true);
                if (LevelManager.instance.inventory.currentWeapon == WeaponTypes.GrenadeLauncher)
                {
                    grenadeSil.color = Color.Lerp(grenadeSil.color, activeColor, Time.deltaTime * 5);
                }
                else
                {
                    grenadeSil.color = Color.Lerp(grenadeSil.color, baseColor, Time.deltaTime * 5);
                }
            }
            else
            {
                if (grenadeSil.color.a < 0.01f)
                    grenadeSil.gameObject.SetActive(false);


                if (LevelManager.instance.inventory.currentWeapon == WeaponTypes.GrenadeLauncher)
                    grenadeSil.color = Color.Lerp(grenadeSil.color, new Color(activeColor.r, activeColor.g, activeColor.b, 0), Time.deltaTime * 5);
                else
                    grenadeSil.color = Color.Lerp(grenadeSil.color, new Color(baseColor.r, baseColor.g, baseColor.b, 0), Time.deltaTime * 5);
            }

        }
    }
}
