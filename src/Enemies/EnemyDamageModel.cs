/*
 * Tracks an enemy's total HP and each part's phase HP, and turns hits into messages sent to the
 * components on the same object. GetDamage, called by body-part handlers, sends "Damage" on every
 * accepted hit. It sends "DestroyEnemy" when total HP reaches zero, when a critical part or a full
 * set of related parts is destroyed, or when one hit reaches the instant threshold. SendMessage
 * dispatches by method name, so Enemy subclasses receive these messages through their overrides.
 * GetAvailableExecutions reads the current phases to list possible executions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Metro2.Enemies {
    public class EnemyDamageModel : MonoBehaviour {

        /// <summary>
        /// Zero or below turns the instant kill off; otherwise any single hit at or above it wipes
        /// every part.
        /// </summary>
        [SerializeField]
        private int insantDestroyThreshold;
        [SerializeField]
        private int hp;
        [SerializeField]
        private bool forcedExecution;
        /// <summary>
        /// Replaces hp only when both forcedExecution and the global comfortMode are on.
        /// </summary>
        [SerializeField]
        private int comfortModeHP;
        public List<EnemyBodyPart> bodyParts;

        private int currentHP;
        /// <summary>
        /// Set to one second past the current time on each accepted hit.
        /// </summary>
        private float executionTimer;
        private Enemy enemy;

        private void Start() {
            enemy = GetComponent<Enemy>();
            currentHP = hp;
            if(forcedExecution && GlobalEventsAndFlags.instance.comfortMode) {
                currentHP = comfortModeHP;
            }
        }

        /// <summary>
        /// Sets the threshold to 30 and deals 40 to the first intact part, so 40 &gt;= 30 takes the
        /// instant path. Nothing happens if every part is destroyed or the enemy is not vulnerable.
        /// </summary>
        public void SelfDestruct() {
            insantDestroyThreshold = 30;
            EnemyBodyPart ebp = bodyParts.Find(i => !i.destroyed);
            if(ebp != null) {
                GetDamage(ebp.partName, 40);
            }
        }

        public void GetDamage(string bodyPart, int damage) {
            EnemyBodyPart ebp = bodyParts.Find(i => i.partName == bodyPart);
            if(ebp == null || ebp.destroyed) {
                return;
            }

            // Without an Enemy component the vulnerability check is skipped.
            if(enemy != null && !enemy.IsVulnerable()) {
                return;
            }

            // "Damage" is sent before the outcome is known, so an enemy wakes into Chase even on a
            // fatal hit.
            SendMessage("Damage");
            executionTimer = Time.time + 1;

            if(insantDestroyThreshold > 0 && damage >= insantDestroyThreshold) {
                foreach(EnemyBodyPart part in bodyParts) {
                    // Setting currentPhase one past the last phase lets handlers show the
                    // destroyed slot, and lets InstantDestroy pick the last phase's fragment.
                    part.currentPhase = part.phases.Count;
                    part.destroyed = true;
                }
                EnemyBodyPartHandler[] handlers = GetComponentsInChildren<EnemyBodyPartHandler>();
                foreach(EnemyBodyPartHandler handler in handlers) {
                    handler.InstantDestroy();
                }
                currentHP = 0;
                SendMessage("DestroyEnemy");
            } else {
                //Damage
                ebp.phases[ebp.currentPhase].hp -= damage;
                // Example: 12 damage to a part with multiplier 3 takes 12 from the phase and 36
                // from the total.
                currentHP -= damage * ebp.damageMultiplier;

                if(currentHP <= 0) {
                    currentHP = 0;
                    SendMessage("DestroyEnemy");
                } else {
                    // Surplus damage is not carried into the next phase: a phase with 5 HP hit for
                    // 12 clamps to 0 and the part advances one phase only.
                    if(ebp.phases[ebp.currentPhase].hp <= 0) {
                        ebp.phases[ebp.currentPhase].hp = 0;
                        ebp.currentPhase++;
                        if(ebp.currentPhase >= ebp.phases.Count) {
                            ebp.destroyed = true;
                            SendMessage("BodyPartDestroyed", ebp.partName);
                            List<EnemyBodyPart> result = bodyParts.FindAll(i => ebp.relatedBodyParts.Contains(i.partName) && i.destroyed);
                            // With an empty relatedBodyParts list, only the critical flag can kill
                            // here.
                            if(ebp.critical || (ebp.relatedBodyParts.Count > 0 && result.Count == ebp.relatedBodyParts.Count)) {
                                currentHP = 0;
                                SendMessage("DestroyEnemy");
                            }
                        }
                    }
                }
            }
        }       

        public EnemyBodyPart GetBodyPart(string bodyPart) {
            EnemyBodyPart ebp = bodyParts.Find(i => i.partName == bodyPart);
            return ebp;
        }

        public List<string> GetDestroyedBodyParts() {
            List<string> dbp = new List<string>();
            foreach(EnemyBodyPart part in bodyParts) {
                if(part.destroyed) {
                    dbp.Add(part.partName);
                }
            }
            return dbp;
        }

        public List<string> GetAvailableExecutions() {
            List<string> result = new List<string>();
            // Once total HP is zero, no executions are offered.
            if(currentHP <= 0) {
                return result;
            }

            foreach(EnemyBodyPart part in bodyParts) {
                // Parts already past their last phase contribute nothing. Names are not
                // deduplicated across parts, so a shared name weighs more in Enemy's random pick.
                if(part.phases.Count > part.currentPhase && part.phases[part.currentPhase].relatedExecutions != null &&
                    part.phases[part.currentPhase].relatedExecutions.Count > 0) {
                    result.AddRange(part.phases[part.currentPhase].relatedExecutions);
                }
            }
            return result;
        }
    }
}
