/*
 * Manages a thrown projectile that lives at most lifeTime seconds. It explodes when shot or on its
 * first collision after a short delay. Hitting the player also switches to the DebrisKill action
 * at the camera pose.
 */
using UnityEngine;


namespace Metro2.Enemies
{
	// basic logic for debris flying through the air
	// throws the player in air after collison and dies
	public class EnemyThrowableDebris : MonoBehaviour
	{
		[SerializeField] float lifeTime = 5.0f;
		[SerializeField] GameObject explosion;
		float initTimer;
		
		void Start()
		{
			// Collisions in the first 0.2 seconds after spawning are ignored.
			initTimer = Time.time + 0.2f;
			Destroy (gameObject, lifeTime);
		}

		public void ProjectileImpact(ProjectileImpactProperties impact)
		{
			if (explosion != null)
			{
				GameObject myExplosion = Instantiate(explosion, transform.position, Quaternion.identity);
				Destroy(myExplosion, 2);
			}
			Destroy (gameObject);
		}
		
		void OnCollisionEnter(Collision collision)
		{
			if (initTimer > Time.time) return;

			// Any collision after the delay destroys the debris; only an object tagged Player also
			// triggers the kill action.
			if (collision.transform.tag == "Player")
			{
				GameObject emptyGO = new GameObject();
				// The action starts from the player camera's position and rotation, copied onto a
				// new empty object.
				emptyGO.transform.position = LevelManager.instance.player.GetComponentInChildren<Camera>(true).transform.position;
				emptyGO.transform.rotation = LevelManager.instance.player.GetComponentInChildren<Camera>(true).transform.rotation;

				LevelManager.instance.playersHandler.SwitchToActionPlayer("DebrisKill", emptyGO.transform);
			}

			if (explosion != null)
			{
				GameObject myExplosion = Instantiate(explosion, transform.position, Quaternion.identity);
				Destroy(myExplosion, 2);
			}
			Destroy(gameObject);
		}
	}
}
