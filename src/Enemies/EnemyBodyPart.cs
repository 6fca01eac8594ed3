/*
 * Links one piece of an enemy model to its entry in the parent's EnemyDamageModel. Each phase of
 * the part has its own child object, and only the object for the current phase stays active. When
 * damage moves the part to a later phase, the prefab of the phase just left is spawned as a
 * short-lived physics fragment. ProjectileImpact forwards hit damage to the model and then reacts
 * to any phase change; InstantDestroy is the model's call on an instant kill. EnemyBodyPart and
 * EnemyBodyPartPhase are the serialized data the model changes in place.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Metro2.Enemies {
    public class EnemyBodyPartHandler : MonoBehaviour {

        [SerializeField]
        private string partName;
        /// <summary>
        /// Indexed by phase, and null slots are skipped. A slot at index phases.Count, if present,
        /// is shown once the part is destroyed.
        /// </summary>
        [SerializeField]
        private List<GameObject> phaseBodyObjects;
        /// <summary>
        /// Indexed by the phase being left, not the phase entered.
        /// </summary>
        [SerializeField]
        private List<GameObject> phaseBodyPrefabs;
        [SerializeField]
        private List<Collider> relatedColliders;

        private EnemyBodyPart bodyPart;
        private EnemyDamageModel damageModel;
        /// <summary>
        /// Once set, later hits still pass damage to the model but no longer change the visuals.
        /// </summary>
        private bool instantDestroy;

        private void Start() {
            damageModel = GetComponentInParent<EnemyDamageModel>();
            bodyPart = damageModel.GetBodyPart(partName);
            for(int i = 0; i < phaseBodyObjects.Count; i++) {
                // The part may already be past phase 0 when this handler starts, so the visible
                // object follows the stored phase.
                if(phaseBodyObjects[i] != null && i != bodyPart.currentPhase) {
                    phaseBodyObjects[i].SetActive(false);
                }
            }
        }

        public void ProjectileImpact(ProjectileImpactProperties impact) {
            // Read before damage is applied. GetBodyPart returned the model's own EnemyBodyPart
            // object, so GetDamage changes the phase this handler sees.
            int prevPhase = bodyPart.currentPhase;
            damageModel.GetDamage(partName, impact.damage);
            if(instantDestroy) {
                return;
            }

            if(prevPhase != bodyPart.currentPhase) {
                for(int i = 0; i < phaseBodyObjects.Count; i++) {
                    if(phaseBodyObjects[i] != null) {
                        if(i != bodyPart.currentPhase) {
                            phaseBodyObjects[i].SetActive(false);
                        } else {
                            phaseBodyObjects[i].SetActive(true);
                        }
                    }
                }

                if(phaseBodyPrefabs != null &&
                phaseBodyPrefabs.Count > prevPhase &&
                phaseBodyPrefabs[prevPhase] != null) {
                    // Range(0, 100) < 50 gives a 50% chance of the voiceover.
                    if(partName == "Head" && UnityEngine.Random.Range(0, 100) < 50) {
                        AudioHandler.instance.PlayVoiceover("Headshot", 5f);
                    }
                    // The fragment is spawned at this part's pose, pushed along the hit direction
                    // with the impact force, and removed after 5 s.
                    GameObject fragment = Instantiate(phaseBodyPrefabs[prevPhase], transform.position, transform.rotation);
                    Rigidbody explBone = fragment.GetComponentInChildren<Rigidbody>();
                    if(explBone != null) {
                        explBone.AddForce(impact.force * impact.direction, ForceMode.Impulse);
                    }
                    Destroy(fragment, 5);
                }

                // Disabling the related colliders stops further hits on a part that is already
                // gone.
                if(bodyPart.destroyed) {
                    foreach(Collider col in relatedColliders) {
                        col.enabled = false;
                    }

                    instantDestroy = true;
                }
            }
        }

        public void InstantDestroy() {
            if(instantDestroy) {
                return;
            }
            instantDestroy = true;
            // After an instant kill the model sets currentPhase to phases.Count, so with 3 phases
            // currentPhase is 3 and the prefab at index 2 is used.
            int prevPhase = bodyPart.currentPhase - 1;
            for(int i = 0; i < phaseBodyObjects.Count; i++) {
                if(phaseBodyObjects[i] != null) {
                    if(i != bodyPart.currentPhase) {
                        phaseBodyObjects[i].SetActive(false);
                    } else {
                        phaseBodyObjects[i].SetActive(true);
                    }
                }
            }
            if(phaseBodyPrefabs != null &&
                phaseBodyPrefabs.Count > prevPhase &&
                phaseBodyPrefabs[prevPhase] != null) {
                GameObject fragment = Instantiate(phaseBodyPrefabs[prevPhase], transform.position, transform.rotation);
                Rigidbody explBone = fragment.GetComponentInChildren<Rigidbody>();
                if(explBone != null) {
                    // The impulse has a random direction and a fixed size of 20.
                    explBone.AddForce((new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f))).normalized * 20, ForceMode.Impulse);
                }
                Destroy(fragment, 5);
            }

            if(bodyPart.destroyed) {
                foreach(Collider col in relatedColliders) {
                    col.enabled = false;
                }
            }
        }
    }

    [Serializable]
    public class EnemyBodyPart {
        public string partName;
        /// <summary>
        /// Scales a hit's damage to the whole enemy's HP; the phase HP takes the raw damage.
        /// </summary>
        public int damageMultiplier;
        /// <summary>
        /// Destroying a critical part kills the enemy.
        /// </summary>
        public bool critical;
        public List<EnemyBodyPartPhase> phases;
        /// <summary>
        /// When this part is destroyed and every part named here is also destroyed, the enemy dies.
        /// </summary>
        public List<string> relatedBodyParts;
        [HideInInspector]
        public bool destroyed;
        [HideInInspector]
        public int currentPhase;
    }

    [Serializable]
    public class EnemyBodyPartPhase {
        public int hp;
        /// <summary>
        /// Offered by GetAvailableExecutions while this phase is current.
        /// </summary>
        public List<string> relatedExecutions;
    }
}
