/*
 * Handles the debris held in an enemy's hand. Throw launches a separate projectile copy toward the
 * player and hides the held object, and Explode replaces it with an explosion. When the held
 * debris is hit by a projectile, it asks the owning enemy to interrupt its throw.
 */
using UnityEngine;

namespace Metro2.Enemies
{
	// helper script for throwing debris
	// spawns flying debris at animator event
	public class EnemyRangedAttack : MonoBehaviour
	{
		[SerializeField] GameObject throwablePrefab;
		[SerializeField] GameObject explosion;

		GameObject parent;

		public void OnEnable()
		{
			// The owning Enemy is looked up on the first enable and kept for later enables.
			if (parent == null)
				parent = GetComponentInParent<Enemy>().gameObject;
		}

		public void ProjectileImpact(ProjectileImpactProperties impact)
		{
			parent.SendMessage("InterruptRangedAttack");
		}

		public void Explode()
		{
			GameObject myExplosion = Instantiate(explosion, transform.position, Quaternion.identity);
			Destroy(myExplosion, 2);
			gameObject.SetActive(false);
		}

		public void Throw(float throwForce)
		{
			Transform playerTransform = LevelManager.instance.player.transform;
			if (throwablePrefab != null && playerTransform != null)
			{
				GameObject throwable = Instantiate(throwablePrefab, transform.position, transform.rotation);
				Rigidbody throwableRigidbody = throwable.GetComponent<Rigidbody>();
				if (throwableRigidbody != null)
					throwableRigidbody.AddForce((new Vector3(playerTransform.position.x + Random.Range(-1.0f, 1.0f),
															playerTransform.position.y + Random.Range(2.0f, 3.0f),
															playerTransform.position.z + Random.Range(-1.0f, 1.0f)) - throwable.transform.position) * throwForce,
												ForceMode.Impulse);
				else Destroy(throwable);
			}
			// The held object is hidden rather than destroyed, so AnimEnable can show it again.
			gameObject.SetActive(false);
		}		
	}
}
