/*
 * Carries level progress across scene loads. Init marks the object to survive loads and records
 * the level name and secret total, and AddSecret counts secrets found. SaveWeaponsData copies each
 * weapon's ammo and magazine, plus the selected weapon, from LevelManager's inventory into private
 * snapshots. LoadWeaponsData writes those snapshots back into whatever inventory LevelManager
 * holds at that moment. LoadWeaponsData does nothing until SaveWeaponsData has run.
 */
using UnityEngine;
using Metro2.Player;

namespace Metro2
{
    public class LevelProgressionData : MonoBehaviour
    {
        public bool hideHUD;

        public string levelName { get; private set; }

        public int secretCount { get; private set; }

        public int secretFound { get; private set; }

        private WeaponData pistol;
        private WeaponData carbine;
        private WeaponData shotgun;
        private WeaponData grenadelauncher;

        private WeaponTypes currentWeapon;

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void Init(string levelName, int secretCount)
        {
            // Keeps this object, with its counts and weapon snapshots, alive when later scenes
            // load.
            DontDestroyOnLoad(gameObject);

            this.levelName = levelName;
            this.secretCount = secretCount;
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void AddSecret()
        {
            // Init does not reset this count, and nothing here limits it to secretCount.
            secretFound++;
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void SaveWeaponsData()
        {
            // Only ammo and magazine are copied for each weapon; new WeaponData objects keep the
            // snapshot apart from the live inventory.
            pistol = new WeaponData();
            pistol.ammo = LevelManager.instance.inventory.pistol.ammo;
            pistol.magazine = LevelManager.instance.inventory.pistol.magazine;

            carbine = new WeaponData();
            carbine.ammo = LevelManager.instance.inventory.carbine.ammo;
            carbine.magazine = LevelManager.instance.inventory.carbine.magazine;

            shotgun = new WeaponData();
            shotgun.ammo = LevelManager.instance.inventory.shotgun.ammo;
            shotgun.magazine = LevelManager.instance.inventory.shotgun.magazine;

            grenadelauncher = new WeaponData();
            grenadelauncher.ammo = LevelManager.instance.inventory.grenadelauncher.ammo;
            grenadelauncher.magazine = LevelManager.instance.inventory.grenadelauncher.magazine;

            currentWeapon = LevelManager.instance.inventory.currentWeapon;
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void LoadWeaponsData()
        {
            // SaveWeaponsData fills all four snapshots together, so any null means no save has
            // happened and the inventory is left unchanged.
            if (pistol == null || carbine == null || shotgun == null || grenadelauncher == null)
            {
                return;
            }

            LevelManager.instance.inventory.pistol.ammo = pistol.ammo;
            LevelManager.instance.inventory.pistol.magazine = pistol.magazine;

            LevelManager.instance.inventory.carbine.ammo = carbine.ammo;
            LevelManager.instance.inventory.carbine.magazine = carbine.magazine;

            LevelManager.instance.inventory.shotgun.ammo = shotgun.ammo;
            LevelManager.instance.inventory.shotgun.magazine = shotgun.magazine;

            LevelManager.instance.inventory.grenadelauncher.ammo = grenadelauncher.ammo;
            LevelManager.instance.inventory.grenadelauncher.magazine = grenadelauncher.magazine;

            LevelManager.instance.inventory.currentWeapon = currentWeapon;
        }
    }
}
