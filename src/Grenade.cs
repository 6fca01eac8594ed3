/*
 * A pooled projectile that flies along its forward axis and, on touching a collider that isn't
 * neutral, turns into a growing blast sphere. OnEnable gives it a velocity change of
 * muzzleVelocity and schedules its return to the pool after lifeTime. The first trigger contact
 * freezes the body, spawns a pooled effect, plays the sound and raises the global explosion event.
 * Update then widens the sphere collider toward range, so every overlap delivers a
 * ProjectileImpact message until the sphere is switched off. OnDisable restores the collider and
 * body for the next reuse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2
{
	/// <summary>
	/// Passed to GlobalEventsAndFlags.ExplosionHappened at detonation, carrying the grenade's range
	/// and its transform as the blast centre.
	/// </summary>
	public class ExplosionArgs : System.EventArgs
	{
		public float range;

		public Transform explosion;

		public ExplosionArgs()
		{
		}

		public ExplosionArgs(float range, Transform explosion)
		{
			this.range = range;
			this.explosion = explosion;
		}
	}

	public class Grenade : MonoBehaviour
	{
		[SerializeField]
		private float lifeTime = 5f;

		public int damage;

		public float force;

		[SerializeField]
		private float muzzleVelocity = 150f;

		[SerializeField]
		private GameObject explosionEffect;

		[SerializeField]
		private string explosionAudioEffect;

		[SerializeField]
		private float explosionLifetime = 3f;

		public float range = 3f;

		[SerializeField]
		private float explosionSpeed = 3f;

		[SerializeField]
		private TrailRenderer trail;

		public List<string> neutralTags;

		private SphereCollider sphereCollider;

		private Rigidbody rb;

		private bool exploded;

		/// <summary>
		/// Stays false through the first OnEnable, so the launch voiceover roll is skipped on that
		/// enable and happens only on later ones.
		/// </summary>
		private bool inited;

		/// <summary>
		/// Radius the collider had at enable; the blast enlarges the radius, and OnDisable writes
		/// this value back so a reused grenade starts small.
		/// </summary>
		private float sphereSize;

		private void OnEnable()
		{
			if (trail != null)
			{
				trail.Clear();
			}
			sphereCollider = GetComponent<SphereCollider>();
			sphereSize = sphereCollider.radius;
			rb = GetComponent<Rigidbody>();
			exploded = false;
			if (sphereCollider == null || rb == null)
			{
				PoolManager.instance.DestroyObject(gameObject);
				return;
			}
			rb.isKinematic = false;
			rb.AddForce(base.transform.forward * muzzleVelocity, ForceMode.VelocityChange);
			PoolManager.instance.DestroyObject(gameObject, lifeTime);
			// The integer Random.Range excludes 100, so values 0 to 19 give a 20 in 100 chance.
			if (Random.Range(0, 100) < 20 && inited)
			{
				AudioHandler.instance.PlayVoiceover("GrenadeLaunch", 10f);
			}
			inited = true;
		}

		private void OnDisable()
		{
			exploded = false;
			sphereCollider.enabled = true;
			sphereCollider.radius = sphereSize;
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
			rb.isKinematic = false;
		}

		private void Update()
		{
			if (exploded && sphereCollider.enabled)
			{
				// The radius is in the collider's local space, so the world range is divided by
				// the x scale: range 3 at scale 0.5 gives a target of 6. Lerp only approaches its
				// target, so the 98% check below is what ends the growth.
				sphereCollider.radius = Mathf.Lerp(sphereCollider.radius, range / base.transform.localScale.x, Time.deltaTime * explosionSpeed);
				if (sphereCollider.radius >= range / base.transform.localScale.x * 0.98f)
				{
					sphereCollider.enabled = false;
				}
			}
		}

		private void OnTriggerEnter(Collider collider)
		{
			// Neutral tags neither set the grenade off nor take damage, and a disabled sphere
			// means the blast has finished.
			if (sphereCollider == null || rb == null || !sphereCollider.enabled || neutralTags.Contains(collider.tag))
			{
				return;
			}
			if (!exploded)
			{
				exploded = true;
				rb.isKinematic = true;
				TrailRenderer trailRenderer = GetComponent<TrailRenderer>();
				if (trailRenderer != null)
				{
					trailRenderer.Clear();
				}
				if (explosionEffect != null)
				{
					GameObject explosion = PoolManager.instance.InstantiateObject(explosionEffect, base.transform.position, Quaternion.identity);
					PoolManager.instance.DestroyObject(explosion, explosionLifetime);
				}
				AudioHandler.instance.PlayOneShot(explosionAudioEffect, base.gameObject);
				GlobalEventsAndFlags.instance.ExplosionHappened(new ExplosionArgs(range, base.transform));
			}
			// Runs for the collider that set the grenade off and for every collider the growing
			// sphere reaches afterwards.
			if (exploded)
			{
				ProjectileImpactProperties projectileImpactProperties = new ProjectileImpactProperties();
				projectileImpactProperties.impactObject = collider.transform.gameObject;
				projectileImpactProperties.damage = damage;
				projectileImpactProperties.force = force;
				projectileImpactProperties.position = sphereCollider.ClosestPointOnBounds(collider.transform.position);
				// Points from the grenade centre toward the closest point of the sphere's bounds
				// to the hit object, used as the push direction.
				projectileImpactProperties.direction = projectileImpactProperties.position - base.transform.position;
				collider.gameObject.SendMessage("ProjectileImpact", projectileImpactProperties, SendMessageOptions.DontRequireReceiver);
				if (collider.transform.tag == "Player")
				{
					// Disabling the sphere stops further impacts; the new object only carries the
					// camera pose handed to SwitchToActionPlayer.
					sphereCollider.enabled = false;
					GameObject shootingPosition = new GameObject();
					shootingPosition.transform.position = LevelManager.instance.player.GetComponentInChildren<Camera>(true).transform.position;
					shootingPosition.transform.rotation = LevelManager.instance.player.GetComponentInChildren<Camera>(true).transform.rotation;
					LevelManager.instance.playersHandler.SwitchToActionPlayer("DebrisKill", shootingPosition.transform);
				}
			}
		}
	}
}
