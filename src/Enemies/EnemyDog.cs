/*
 * Specializes Enemy into a dog that chases and attacks the player. Start adds an execution hook
 * above the head. SetState is overridden in full, without calling the base, and also drives the
 * Walk, Run and Jump animator bools and engine audio; with easy difficulty and walkOnEasyMode the
 * dog chases at walk speed. Chase adds a jump animation over off-mesh links. Death plays one of
 * three animations and then Explode swaps the dog for a pooled explosion. Attack waits for the
 * global AttackEnabled flag, then either starts an execution or hands the player to the "DogKill"
 * action.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;


namespace Metro2.Enemies {

    public class EnemyDog : Enemy {

        [SerializeField]
        private GameObject destroyExplosion;
        [SerializeField]
        private string engineSound;
        /// <summary>
        /// Places the hook 0.3 units above the head.
        /// </summary>
        private Vector3 executionHUDOffset = new Vector3(0, 0.3f, 0);

        protected override void Start() {
            base.Start();
            // Transform.parent keeps the world position when set, so the offset is applied in
            // world space at spawn and the hook then follows the head.
            GameObject go = new GameObject();
            executionHook = go.transform;
            executionHook.position = head.position + executionHUDOffset;
            executionHook.parent = head;

            if(GlobalEventsAndFlags.instance.easyDiff && walkOnEasyMode) {
                chaseWithWalk = true;
            }
        }

        protected override void Update() {
            base.Update();
        }

        public override void Damage() {
            base.Damage();
            // Range(0, 100) < 5 gives a 5% chance of the voiceover per accepted hit.
            if(Random.Range(0,100) < 5) {
                AudioHandler.instance.PlayVoiceover("AttackCyborg", 15f);
            }
        }

        public override void SetState(EnemyStates newState) {
            // Checked on every transition as well as in Start, so a difficulty flag raised later
            // takes effect at the next state change.
            if(GlobalEventsAndFlags.instance.easyDiff && walkOnEasyMode) {
                chaseWithWalk = true;
            }

            // Same guard as Enemy.SetState. Since the base is not called, any change to base entry
            // behaviour must be copied here.
            if(state == EnemyStates.Destroy || newState == state) {
                return;
            }

            state = newState;

            switch(newState) {
                case EnemyStates.Idle:
                    nma.speed = 0;
                    // Clearing all bools before setting one keeps Walk, Run and Jump from being
                    // true together.
                    ResetAnimator();
                    AudioHandler.instance.Pause(audioSource);
                    break;
                case EnemyStates.Patrol:
                    nma.speed = walkSpeed;
                    ResetAnimator();
                    animator.SetBool("Walk", true);
                    AudioHandler.instance.Play(engineSound, audioSource);
                    break;
                case EnemyStates.Chase:
                    AudioHandler.instance.Play(engineSound, audioSource);
                    nma.destination = target.position;
                    ResetAnimator();
                    if(chaseWithWalk) {
                        animator.SetBool("Walk", true);
                        nma.speed = walkSpeed;
                    } else {
                        animator.SetBool("Run", true);
                        nma.speed = runSpeed;
                    }
                    break;
                case EnemyStates.Attack:
                    AudioHandler.instance.Play(engineSound, audioSource);
                    // The dog stops before Attack runs, so it does not keep sliding during the
                    // kill or the wait for AttackEnabled.
                    nma.speed = 0;
                    Attack();
                    break;
                case EnemyStates.Destroy:
                    AudioHandler.instance.Stop(audioSource);
                    nma.speed = 0;
                    break;
                case EnemyStates.Pause:
                    AudioHandler.instance.Pause(audioSource);
                    nma.speed = 0;
                    ResetAnimator();
                    break;
            }
        }

        private void ResetAnimator() {
            animator.SetBool("Walk", false);
            animator.SetBool("Run", false);
            animator.SetBool("Jump", false);
        }

        /// <summary>
        /// The Attack guard is repeated so no death animation starts mid-attack; base.DestroyEnemy
        /// then locks the state at Destroy.
        /// </summary>
        public override void DestroyEnemy() {
            if(state == EnemyStates.Attack) {
                return;
            }

            base.DestroyEnemy();
            // The integer range gives 0, 1 or 2, one per death trigger; each schedules Explode
            // 0.25 to 0.4 s later by name.
            switch(Random.Range(0, 3)) {
                case 0:
                    animator.SetTrigger("Death1");
                    Invoke("Explode", Random.Range(0.25f, 0.4f));
                    break;
                case 1:
                    animator.SetTrigger("Death2");
                    Invoke("Explode", Random.Range(0.25f, 0.4f));
                    break;
                case 2:
                    animator.SetTrigger("Death3");
                    Invoke("Explode", Random.Range(0.25f, 0.4f));
                    break;
            }

            // 15% chance of the kill voiceover.
            if(Random.Range(0, 100) < 15) {
                AudioHandler.instance.PlayVoiceover("DestroyCyborg", 15f);
            }
        }

        private void Explode() {
            // The explosion appears a third of the agent height above the dog's position and
            // returns to the pool after 2 s, while the dog object itself is destroyed.
            GameObject explosion = PoolManager.instance.InstantiateObject(destroyExplosion, transform.position + new Vector3(0, nma.height / 3, 0), Quaternion.identity, null);
            PoolManager.instance.DestroyObject(explosion, 2f);
            Destroy(gameObject);
        }

        /// <summary>
        /// Runs the base approach and re-pathing first, then layers the jump animation over
        /// off-mesh links.
        /// </summary>
        protected override void Chase() {
            base.Chase();

            // Jump starts only while more than 1 unit from the link's end point, so a link being
            // finished does not retrigger it.
            if(nma.isOnOffMeshLink) {
                if(Vector3.Distance(nma.currentOffMeshLinkData.endPos, transform.position) > 1 && !animator.GetBool("Jump")) {
                    ResetAnimator();
                    animator.SetBool("Jump", true);
                }
            } 
            
            // Leaving the link, or coming within 1 unit of its end, ends the jump and restores the
            // gait and speed from chaseWithWalk.
            if(!nma.isOnOffMeshLink || Vector3.Distance(nma.currentOffMeshLinkData.endPos, transform.position) < 1){
                if(animator.GetBool("Jump")) {
                    ResetAnimator();
                    if(chaseWithWalk) {
                        animator.SetBool("Walk", true);
                        nma.speed = walkSpeed;
                    } else {
                        animator.SetBool("Run", true);
                        nma.speed = runSpeed;
                    }
                }
            }
        }

        /// <summary>
        /// While attacks are globally disabled, a coroutine waits and retries; the state stays
        /// Attack, so damage and kills are still refused meanwhile.
        /// </summary>
        protected override void Attack() {
            if(!GlobalEventsAndFlags.instance.AttackEnabled) {
                StartCoroutine(WaitingForAttack());
                return;
            }

            base.Attack();
            // Enemy.Attack has no body, so the choice here is the whole attack: a marked dog
            // starts an execution, otherwise the player is handed to "DogKill".
            if(markedForExecution) {
                StartExecution();
            } else {
                animator.SetTrigger("Attack");
                LevelManager.instance.playersHandler.SwitchToActionPlayer("DogKill", transform);
            }
        }

        /// <summary>
        /// Polls the flag every fixed step, waits a further random 0.1 to 0.5 s, and calls Attack
        /// again, which checks the flag afresh.
        /// </summary>
        private IEnumerator WaitingForAttack() {
            ResetAnimator();
            while(!GlobalEventsAndFlags.instance.AttackEnabled) {
                yield return new WaitForFixedUpdate();
            }
            yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));
            Attack();
        }
    }
}
