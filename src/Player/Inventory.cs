/*
 * Tracks loaded and reserve ammo for four weapon kinds and asks for weapon switches through the
 * NewWeapon event. AddAmmo routes a pickup to one weapon's data, and NoAmmo picks a fallback
 * weapon. Before raising NewWeapon, both set newWeapon, which listeners read because the event
 * passes null args. Requests are made only when AutoWeaponHandling is on: a stored "Weapon"
 * preference of 0, or none stored, turns it on, and the level flag can force it off.
 */
using System;
using UnityEngine;

namespace Metro2.Player
{
	public enum WeaponTypes
	{
		None,
		Pistol,
		Carbine,
		Shotgun,
		GrenadeLauncher
	}

	[Serializable]
	public class WeaponData
	{
		public WeaponTypes type;

		/// <summary>
		/// Reserve rounds outside the magazine.
		/// </summary>
		public int ammo;

		/// <summary>
		/// Rounds loaded in the magazine.
		/// </summary>
		public int magazine;

		public int magazineSize;
	}

	public class Inventory : MonoBehaviour
	{
		/// <summary>
		/// Set in Start, so it reads false until Start has run.
		/// </summary>
		public bool AutoWeaponHandling { get; private set; }

		public WeaponData pistol;

		public WeaponData carbine;

		public WeaponData shotgun;

		public WeaponData grenadelauncher;

		[HideInInspector]
		public WeaponTypes currentWeapon;

		[HideInInspector]
		public WeaponTypes newWeapon;

		public event EventHandler NewWeapon;

		private void Start()
		{
			AutoWeaponHandling = PlayerPrefs.GetInt("Weapon", 0) == 0;
			if (LevelManager.instance.forceDisableWeaponHandling)
			{
				AutoWeaponHandling = false;
			}
		}

		public void AddAmmo(WeaponTypes type, int amount)
		{
			switch (type)
			{
			case WeaponTypes.Pistol:
				// If the reserve is empty and this is not the weapon in hand, the pickup and the
				// rounds still loaded fill the magazine first and the remainder goes to the reserve.
				// For example, with magazineSize 8 and 2 loaded, a pickup of 20 gives magazine 8
				// and ammo 14. A pickup of 5 gives magazine 7 and leaves the reserve unchanged.
				if (pistol.ammo == 0 && currentWeapon != WeaponTypes.Pistol)
				{
					// Adds the rounds already loaded to the pickup, so the magazine is refilled
					// from both.
					amount += pistol.magazine;
					if (amount > pistol.magazineSize)
					{
						pistol.magazine = pistol.magazineSize;
						pistol.ammo = amount - pistol.magazineSize;
					}
					else
					{
						pistol.magazine = amount;
					}
					if (AutoWeaponHandling && this.NewWeapon != null)
					{
						newWeapon = WeaponTypes.Pistol;
						this.NewWeapon(base.gameObject, null);
					}
				}
				else
				{
					// Reserve only; the magazine is not touched on this path.
					pistol.ammo += amount;
				}
				break;
			// Same rule as the pistol: an empty reserve on a weapon not in hand fills the magazine
			// first and requests a switch.
			case WeaponTypes.Carbine:
				if (carbine.ammo == 0 && currentWeapon != WeaponTypes.Carbine)
				{
					amount += carbine.magazine;
					if (amount > carbine.magazineSize)
					{
						carbine.magazine = carbine.magazineSize;
						carbine.ammo = amount - carbine.magazineSize;
					}
					else
					{
						carbine.magazine = amount;
					}
					if (AutoWeaponHandling && this.NewWeapon != null)
					{
						newWeapon = WeaponTypes.Carbine;
						this.NewWeapon(base.gameObject, null);
					}
				}
				else
				{
					carbine.ammo += amount;
				}
				break;
			case WeaponTypes.Shotgun:
				if (shotgun.ammo == 0 && currentWeapon != WeaponTypes.Shotgun)
				{
					amount += shotgun.magazine;
					if (amount > shotgun.magazineSize)
					{
						shotgun.magazine = shotgun.magazineSize;
						shotgun.ammo = amount - shotgun.magazineSize;
					}
					else
					{
						shotgun.magazine = amount;
					}
					if (AutoWeaponHandling && this.NewWeapon != null)
					{
						newWeapon = WeaponTypes.Shotgun;
						this.NewWeapon(base.gameObject, null);
					}
				}
				else
				{
					shotgun.ammo += amount;
				}
				break;
			// With magazineSize 1 and an empty magazine, a pickup of 4 gives magazine 1 and ammo
			// 3.
			case WeaponTypes.GrenadeLauncher:
				if (grenadelauncher.ammo == 0 && currentWeapon != WeaponTypes.GrenadeLauncher)
				{
					amount += grenadelauncher.magazine;
					if (amount > grenadelauncher.magazineSize)
					{
						grenadelauncher.magazine = grenadelauncher.magazineSize;
						grenadelauncher.ammo = amount - grenadelauncher.magazineSize;
					}
					else
					{
						grenadelauncher.magazine = amount;
					}
					if (AutoWeaponHandling && this.NewWeapon != null)
					{
						newWeapon = WeaponTypes.GrenadeLauncher;
						this.NewWeapon(base.gameObject, null);
					}
				}
				else
				{
					grenadelauncher.ammo += amount;
				}
				// Any other type, including None, matches no case and is ignored.
				break;
			}
		}

		public void NoAmmo()
		{
			// Nothing is requested unless a listener is subscribed and auto handling is on.
			if (this.NewWeapon != null && AutoWeaponHandling)
			{
				// Checks run from grenade launcher to shotgun to carbine and skip the weapon in
				// hand; only reserve ammo counts, not the magazine.
				if (currentWeapon != WeaponTypes.GrenadeLauncher && grenadelauncher.ammo > 0)
				{
					newWeapon = WeaponTypes.GrenadeLauncher;
					this.NewWeapon(base.gameObject, null);
				}
				else if (currentWeapon != WeaponTypes.Shotgun && shotgun.ammo > 0)
				{
					newWeapon = WeaponTypes.Shotgun;
					this.NewWeapon(base.gameObject, null);
				}
				else if (currentWeapon != WeaponTypes.Carbine && carbine.ammo > 0)
				{
					newWeapon = WeaponTypes.Carbine;
					this.NewWeapon(base.gameObject, null);
				}
				else
				{
					// Pistol is the fallback whatever its ammo, and it is requested even when it
					// is already the current weapon.
					newWeapon = WeaponTypes.Pistol;
					this.NewWeapon(base.gameObject, null);
				}
			}
		}
	}
}
