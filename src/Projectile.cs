/*
 * Hitscan-style projectile: on enable it raycasts its full range at once and schedules the impact
 * for when a bullet at muzzleVelocity would arrive, after which it only moves visually until it
 * covers that distance. On impact it sends ProjectileImpact to the hit object and asks
 * ProjectileImpactSpawner for an effect chosen by that object's tag. Instances are pooled, so
 * OnEnable and OnDisable set up and reset per-shot state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2 {
    [System.Serializable]
    public class ProjectileImpactTypes {
        public List<string> tags;
        public string audioEffect;
        public GameObject impactEffect;
        public float lifeTime;
    }
    /// <summary>
    /// Payload passed to the hit object's ProjectileImpact receiver.
    /// </summary>
    public class ProjectileImpactProperties {
        public GameObject impactObject;
        public int damage;
        public float force;
        public Vector3 position;
        public Vector3 direction;
    }
    public class Projectile : MonoBehaviour {
        [SerializeField]
        private LayerMask ignoredLayers;
        [SerializeField]
        private TrailRenderer trail;
        [SerializeField]
        private float lifeTime = 1.0f;
        [SerializeField]
        private float muzzleVelocity = 150f;

        public int damage = 0;
        public float force = 5f;
        public List<ProjectileImpactTypes> impactTypes;

        private ProjectileImpactProperties impactProperties;
        private float targetDistance;
        private bool impacted;

        private void OnEnable() {
            if (trail != null) {
                trail.Clear();
            }
            if (trail != null && GraphicsQualityControl.instance.Quality == GraphicsQuality.Low) {
                trail.enabled = false;
            }

            Ray ray = new Ray(transform.position, transform.forward);
            RaycastHit hit;
            // The range is muzzleVelocity * lifeTime, 150 units with the defaults, and
            // ignoredLayers are left out of the cast.
            if (Physics.Raycast(ray, out hit, muzzleVelocity * lifeTime, ~ignoredLayers.value)) {
                impactProperties = new ProjectileImpactProperties();
                impactProperties.impactObject = hit.transform.gameObject;
                impactProperties.position = hit.point;
                impactProperties.direction = transform.forward;
                impactProperties.damage = damage;
                impactProperties.force = force;
                targetDistance = Vector3.Distance(transform.position, impactProperties.position);
                // The impact waits for the travel time; a hit 30 units away at 150 units per
                // second lands after 0.2 s. The target is fixed by this ray, so it is still hit if
                // it moves during the delay.
                Invoke("DoAction", targetDistance / muzzleVelocity);
            } else {
                // On a miss the projectile simply flies its whole range.
                targetDistance = lifeTime * muzzleVelocity;
            }

            // Returned to the pool after lifeTime whether or not it hit anything.
            PoolManager.instance.DestroyObject(gameObject, lifeTime);
        }

        /// <summary>
        /// Clears per-shot state when the pooled object is returned, so the next shot starts fresh.
        /// </summary>
        private void OnDisable() {
            impacted = false;
            targetDistance = 0f;
        }

        private void FixedUpdate() {
            // In FixedUpdate, Time.deltaTime reports the fixed timestep.
            float stepDistance = muzzleVelocity * Time.deltaTime;

            targetDistance -= stepDistance;
            // Shortens the last step so the projectile stops exactly at the target distance; with
            // 2 units left and a 3-unit step it moves only 2.
            if (targetDistance < 0f) {
                stepDistance -= Mathf.Abs(targetDistance);
            }
            if (stepDistance > 0f) {
                transform.Translate(Vector3.forward * stepDistance, Space.Self);
            }

            // Once it has stopped, the trail is cleared once so no streak is left at the impact
            // point.
            if (stepDistance <= 0f && !impacted) {
                impacted = true;
                if (trail != null && trail.enabled) {
                    trail.Clear();
                }
            }
        }

        private void DoAction() {
            // The hit object may have been destroyed during the flight delay.
            if (impactProperties == null || impactProperties.impactObject == null) {
                return;
            }
            impactProperties.impactObject.SendMessage("ProjectileImpact", impactProperties, SendMessageOptions.DontRequireReceiver);

            // The first entry whose tags contain the hit object's tag is used; no match means no
            // effect.
            ProjectileImpactTypes impactType = impactTypes.Find(i => i.tags.Contains(impactProperties.impactObject.tag));

            if (impactType != null) {
                Metro2.Player.ProjectileImpactSpawner.instance.CreateImpactEffect(impactType.impactEffect, impactProperties.position, Quaternion.LookRotation(-impactProperties.direction), impactType.lifeTime);
            }
        }
    }
}
