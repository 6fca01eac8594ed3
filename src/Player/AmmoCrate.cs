/*
 * Ammo pickup that is collected by shooting it. On the first projectile impact it marks itself
 * destroyed and doubles its amount on easy difficulty. It then logs messages for the weapon type,
 * adds the ammo to the inventory, spawns a destruction effect that is removed after 2 seconds, and
 * destroys its own object.
 */
using UnityEngine;

namespace Metro2.Player
{
	public class AmmoCrate : MonoBehaviour
	{
		#region Public Properties
		public WeaponTypes type;
		public int amount;
		public GameObject destructionEffect;
		#endregion

		#region Private Fields
		private bool destroyed;
		#endregion

		#region Public Methods
		public void ProjectileImpact(ProjectileImpactProperties impact)
		{
			// Destroy takes effect only at the end of the frame, so this flag blocks a second
			// impact from granting the ammo again.
			if (destroyed)
			{
				return;
			}

			destroyed = true;

			if (GlobalEventsAndFlags.instance.easyDiff)
			{
				// For example, an amount of 12 becomes 24 in both the log message and the
				// inventory.
				amount *= 2;
			}

			switch (type)
			{
				case WeaponTypes.Pistol:
					// When the weapon has no ammo yet, the weapon's name is logged before the ammo
					// message.
					if (LevelManager.instance.inventory.pistol.ammo <= 0)
					{
						LogHandler.instance.AddMessage("Pistol", 3f);
					}

					LogHandler.instance.AddMessage("+" + amount + " pistol ammo", 3f);
				break;
				case WeaponTypes.Carbine:
					if (LevelManager.instance.inventory.carbine.ammo <= 0)
					{
						LogHandler.instance.AddMessage("Carbine", 3f);
					}

					LogHandler.instance.AddMessage("+" + amount + " carbine ammo", 3f);
				break;
				case WeaponTypes.Shotgun:
					if (LevelManager.instance.inventory.shotgun.ammo <= 0)
					{
						LogHandler.instance.AddMessage("Shotgun", 3f);
					}

					LogHandler.instance.AddMessage("+" + amount + " shotgun shell", 3f);
				break;
				case WeaponTypes.GrenadeLauncher:
					if (LevelManager.instance.inventory.grenadelauncher.ammo <= 0)
					{
						LogHandler.instance.AddMessage("Grenade Launcher", 3f);
					}

					LogHandler.instance.AddMessage("+" + amount + " grenade", 3f);

					// The integer Random.Range excludes its upper bound and returns 0 to 99, so
					// the voiceover plays for 30 of those 100 values.
					if (Random.Range(0, 100) < 30)
					{
                        AudioHandler.instance.PlayVoiceover("GrenadeLauncherPickup", 5f);
					}
				break;
			}

			// Add Ammo
			LevelManager.instance.inventory.AddAmmo(type, amount);

			if (destructionEffect != null)
			{
				GameObject effect = Instantiate(destructionEffect, transform.position, Quaternion.identity);
				Destroy(effect, 2f);
			}

			// Destroy
			Destroy(this.gameObject);
		}
		#endregion
	}
}
