/*
 * Explodes once when a projectile hits it, then damages whatever enters a growing trigger sphere.
 * ProjectileImpact sets exploded, enables the sphere, hides the listed intact pieces, spawns a
 * timed effect, plays the sound and reports the blast globally. Update grows the collider radius
 * toward range each frame. OnTriggerEnter sends a ProjectileImpact message to every collider that
 * enters while the sphere is growing. A player caught inside is switched to the "DebrisKill"
 * action.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2.Level
{
    public class ExplosiveObject : MonoBehaviour
    {
        public int damage;
        public float force;

        public float range = 3f;

        [SerializeField]
        private float explosionLifetime = 3f;

        [SerializeField]
        private float explosionSpeed = 3f;

        [SerializeField]
        private GameObject explosionEffect;

        [SerializeField]
        private string explosionAudioEffect;

        [SerializeField]
        private SphereCollider sphereCollider;

        [SerializeField]
        private List<GameObject> explosiveObjects;

        private bool exploded;

        //--------------------------------------------------------------------------------------------------------------------------------------------

        // Use this for initialization
        private void Start()
        {
            sphereCollider.enabled = false;
            exploded = false;
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        // Update is called once per frame
        private void Update()
        {
            if (exploded && sphereCollider.enabled)
            {
                // range is in world units, so it is divided by localScale.x to get the collider's
                // local radius. Lerp closes a fixed share of the remaining gap each frame. With
                // range 3, scale 1, speed 3 at 60 fps, each frame closes 5% of the gap, and a
                // radius that starts at 0.5 passes 2.94 after about 73 frames.
                sphereCollider.radius = Mathf.Lerp(sphereCollider.radius, range / transform.localScale.x, Time.deltaTime * explosionSpeed);

                // The eased radius never quite reaches the target, so growth stops at 98%;
                // disabling the collider also ends the damage from OnTriggerEnter.
                if (sphereCollider.radius >= range / transform.localScale.x * 0.98f)
                {
                    sphereCollider.enabled = false;
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void ProjectileImpact(ProjectileImpactProperties impact)
        {
            // Makes repeat hits do nothing, so the effect, the sound and the global event fire
            // only once.
            if (exploded)
            {
                return;
            }

            exploded = true;

            sphereCollider.enabled = true;

            foreach(var explosiveObject in explosiveObjects)
            {
                explosiveObject.SetActive(false);
            }

            if (explosionEffect != null)
            {
                var effectGO = Instantiate(explosionEffect, transform.position, Quaternion.identity);
                Destroy(effectGO, explosionLifetime);
            }

            AudioHandler.instance.PlayOneShot(explosionAudioEffect, gameObject);

            GlobalEventsAndFlags.instance.ExplosionHappened(new ExplosionArgs(range, transform));
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        private void OnTriggerEnter(Collider collider)
        {
            if(sphereCollider == null || !sphereCollider.enabled || !exploded)
            {
                return;
            }

            if (exploded)
            {
                var impact = new ProjectileImpactProperties();
                impact.impactObject = collider.transform.gameObject;
                impact.damage = damage;
                impact.force = force;
                // The hit point is the spot on the sphere's bounds nearest the victim; direction
                // runs outward from the centre and is not normalized.
                impact.position = sphereCollider.ClosestPointOnBounds(collider.transform.position);
                impact.direction = impact.position - transform.position;

                // Every component on the victim with a ProjectileImpact method receives the hit,
                // including another ExplosiveObject, which then explodes in turn.
                collider.gameObject.SendMessage("ProjectileImpact", impact, SendMessageOptions.DontRequireReceiver);


                if (collider.transform.tag == "Player")
                {
                    // Disabling the collider first means the player is handled only once. A new
                    // empty GameObject copies the player camera's pose and serves as the hand-off
                    // transform.
                    sphereCollider.enabled = false;
                    var shootingPosition = new GameObject();
                    shootingPosition.transform.position = LevelManager.instance.player.GetComponentInChildren<Camera>(true).transform.position;
                    shootingPosition.transform.rotation = LevelManager.instance.player.GetComponentInChildren<Camera>(true).transform.rotation;
                    LevelManager.instance.playersHandler.SwitchToActionPlayer("DebrisKill", shootingPosition.transform);
                }
            }
        }
    }
}
