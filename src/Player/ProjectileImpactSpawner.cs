/*
 * Throttles pooled impact effects so that at most effectCount spawns of the same prefab can start
 * within one effectCooldown window, and none are spawned at Low graphics quality. Each spawn
 * records an expiry time, and Update prunes expired records every frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2.Player {
    /// <summary>
    /// In this use lifeTime holds the time at which the entry stops counting toward the limit, not
    /// a duration.
    /// </summary>
    public class EffectData {
        public GameObject prefab;
        public float lifeTime;

        public EffectData(GameObject prefab, float lifeTime) {
            this.prefab = prefab;
            this.lifeTime = lifeTime;
        }
    }

    public class ProjectileImpactSpawner : MonoBehaviour {
        [SerializeField]
        private float effectCooldown = 0.8f;
        [SerializeField]
        private int effectCount = 3;

        private List<EffectData> currentEffects;

        /// <summary>
        /// Found lazily on first access and then cached; FindObjectOfType returns null when no such
        /// component is in the scene.
        /// </summary>
        private static ProjectileImpactSpawner _instance;
        
        public static ProjectileImpactSpawner instance {
            get {
                if (_instance == null) {
                    _instance = FindObjectOfType<ProjectileImpactSpawner>();
                }

                return _instance;
            }
        }

        private void Start() {
            currentEffects = new List<EffectData>();
        }

        private void Update() {
            // Dropping expired entries frees their slot for that prefab.
            currentEffects.RemoveAll(i => i.lifeTime < Time.time);
        }

        public void CreateImpactEffect(GameObject prefab, Vector3 position, Quaternion rotation, float lifeTime) {
            if (GraphicsQualityControl.instance.Quality == GraphicsQuality.Low) {
                return;
            }
            List<EffectData> effects = currentEffects.FindAll(i => i.prefab == prefab);
            // Example: with 3 and 0.8, a fourth hit using the same prefab within 0.8 s of the
            // first is skipped.
            if (effects != null && effects.Count >= effectCount) {
                return;
            }
            GameObject effect = PoolManager.instance.InstantiateObject(prefab, position, rotation, null);
            // The effect stays visible for lifeTime, which is separate from the cooldown slot it
            // occupies.
            PoolManager.instance.DestroyObject(effect, lifeTime);
            currentEffects.Add(new EffectData(prefab, Time.time + effectCooldown));
        }
    }
}
