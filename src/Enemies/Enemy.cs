/*
 * Drives a NavMesh-steered enemy through a small state machine. Start registers it with
 * GlobalEventsAndFlags, subscribes to the agro and pause events and takes the player as target.
 * Each frame Update runs per-state behaviour, while SetState applies the one-time entry changes
 * such as agent speed. The agro and pause events move the enemy between Chase and Pause, and
 * Destroy is final because SetState refuses every change once in it. The pool methods toggle
 * renderers and, after a random delay, put the enemy into Chase or Idle; subclasses supply Attack
 * and richer state entry.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

namespace Metro2.Enemies {
    public enum EnemyStates {
        Idle,
        Patrol,
        Chase,
        Attack,
        Destroy,
        Pause
    }

    public class Enemy : MonoBehaviour {

        /// <summary>
        /// Origin and facing for the sight test in CheckTargetVisibility.
        /// </summary>
        public Transform head;
        public Animator animator;
        public NavMeshAgent nma;
        public string waypointTag;
        /// <summary>
        /// viewDistance is in world units; viewAngle is in degrees from head.forward, as
        /// Vector3.Angle returns, so the full cone is twice this value.
        /// </summary>
        public float viewDistance;
        public float viewAngle;
        public float attackDistance;
        public EnemyStates startState;
        public float alignRotSpeed = 1f;
        public Vector2 executionRange;
        /// <summary>
        /// Start of the downward ground ray in AlignToNavMesh; leaving it null turns the alignment
        /// off.
        /// </summary>
        public Transform alignPoint;

        public float walkSpeed;
        public float runSpeed;
        public bool chaseWithWalk;
        public bool walkOnEasyMode;

        [HideInInspector]
        public Transform executionHook;

        public bool visibility { get; protected set; }
        public bool isActive { get; protected set; }

        /// <summary>
        /// Defaults to Idle, the enum's first value, so a startState of Idle makes SetState in
        /// Start return early and never sets the agent speed to 0.
        /// </summary>
        protected EnemyStates state;
        protected Transform target;
        protected AudioSource audioSource;
        /// <summary>
        /// Set by Execution; a subclass's Attack reads it to choose StartExecution over its normal
        /// attack.
        /// </summary>
        protected bool markedForExecution;


        protected virtual void Start() {
            GlobalEventsAndFlags.instance.RegisterEnemy(this);
            audioSource = GetComponentInChildren<AudioSource>();
            GlobalEventsAndFlags.instance.OnEnemyAgroChanged += OnEnemyAgroChanged;
            GlobalEventsAndFlags.instance.OnGamePaused += OnGamePaused;

            target = LevelManager.instance.player.transform;
            // When the game is already paused, the state is written directly and OnGamePaused is
            // asked to react, so a Chase start turns into Pause; any other start state stays as
            // written without its entry actions.
            if(startState != EnemyStates.Idle && GlobalEventsAndFlags.instance.GamePaused) {
                state = startState;
                OnGamePaused(null, null);
            } else {
                SetState(startState);
            }
        }

        protected virtual void OnDestroy() {
            // Once the singleton is gone, unsubscribing is skipped.
            if(GlobalEventsAndFlags.instance == null) {
                return;
            }

            GlobalEventsAndFlags.instance.OnEnemyAgroChanged -= OnEnemyAgroChanged;
            GlobalEventsAndFlags.instance.OnGamePaused -= OnGamePaused;
        }

        protected virtual void Update() {
            UpdateState();
        }

        /// <summary>
        /// Leaving Pause needs both conditions (agro on and game unpaused), so either flag alone
        /// keeps the enemy paused; OnGamePaused mirrors this.
        /// </summary>
        protected virtual void OnEnemyAgroChanged(object sender, System.EventArgs e) {
            if(state == EnemyStates.Chase && !GlobalEventsAndFlags.instance.EnemyAgroEnabled) {
                SetState(EnemyStates.Pause);
            } else if(state == EnemyStates.Pause && GlobalEventsAndFlags.instance.EnemyAgroEnabled && !GlobalEventsAndFlags.instance.GamePaused) {
                SetState(EnemyStates.Chase);
            }
        }

        private void OnGamePaused(object sender, System.EventArgs e) {
            if(state == EnemyStates.Chase && GlobalEventsAndFlags.instance.GamePaused) {
                SetState(EnemyStates.Pause);
            } else if(state == EnemyStates.Pause && !GlobalEventsAndFlags.instance.GamePaused && GlobalEventsAndFlags.instance.EnemyAgroEnabled) {
                SetState(EnemyStates.Chase);
            }
        }

        /// <summary>
        /// Attack, Destroy and Pause do no per-frame work; everything for them happens on entry in
        /// SetState or in subclasses.
        /// </summary>
        protected virtual void UpdateState() {
            switch(state) {
                case EnemyStates.Idle:
                    AlignToNavMesh();
                    break;
                case EnemyStates.Patrol:
                    AlignToNavMesh();
                    Patrol();
                    break;
                case EnemyStates.Chase:
                    AlignToNavMesh();
                    Chase();
                    break;
                case EnemyStates.Attack:
                    break;
                case EnemyStates.Destroy:
                    break;
                case EnemyStates.Pause:
                    break;
            }
        }

        /// <summary>
        /// Repeats and any change out of Destroy are ignored. Entering Chase sets the destination
        /// once; later re-pathing happens in Chase.
        /// </summary>
        public virtual void SetState(EnemyStates newState) {
            if(state == EnemyStates.Destroy || newState == state) {
                return;
            }

            state = newState;

            switch(newState) {
                case EnemyStates.Idle:
                    nma.speed = 0;
                    break;
                case EnemyStates.Patrol:
                    nma.speed = walkSpeed;
                    break;
                case EnemyStates.Chase:
                    nma.speed = runSpeed;
                    nma.destination = target.position;
                    break;
                case EnemyStates.Attack:
                    Attack();
                    break;
                case EnemyStates.Destroy:
                    break;
                case EnemyStates.Pause:
                    nma.speed = 0;
                    break;
            }
        }

        /// <summary>
        /// Reached by name through SendMessage from EnemyDamageModel.GetDamage. A hit only wakes an
        /// idle or patrolling enemy, and only while agro is enabled.
        /// </summary>
        public virtual void Damage() {
            if(state == EnemyStates.Attack) {
                return;
            }

            if(state == EnemyStates.Idle || state == EnemyStates.Patrol) {
                if(GlobalEventsAndFlags.instance.EnemyAgroEnabled) {
                    SetState(EnemyStates.Chase);
                }
            }
        }

        public virtual void BodyPartDestroyed(string partName) {
            
        }

        /// <summary>
        /// Also reached through SendMessage; a kill during Attack is ignored.
        /// </summary>
        public virtual void DestroyEnemy() {
            if(state == EnemyStates.Attack) {
                return;
            }

            SetState(EnemyStates.Destroy);
        }

        protected virtual void Attack() {
            
        }

        /// <summary>
        /// Only sets the mark; it takes effect when a subclass's Attack calls StartExecution.
        /// </summary>
        public virtual void Execution() {
            markedForExecution = true;
        }

        /// <summary>
        /// Assumes an EnemyDamageModel sits on the same object. With no execution left, the mark is
        /// dropped and the enemy attacks as an unmarked one does.
        /// </summary>
        protected virtual void StartExecution() {
            EnemyDamageModel damageModel = GetComponent<EnemyDamageModel>();
            List<string> executions = damageModel.GetAvailableExecutions();
            if(executions.Count == 0) {
                markedForExecution = false;
                Attack();
                return;
            }
            // The integer Random.Range excludes its upper bound, so with 3 names the index is 0, 1
            // or 2, each equally likely; names listed twice are picked more often.
            LevelManager.instance.playersHandler.SwitchToActionPlayer(executions[Random.Range(0, executions.Count)], transform);
        }

        protected virtual void Patrol() {
            if(CheckTargetVisibility()) {
                SetState(EnemyStates.Chase);
                return;
            }

            SetState(EnemyStates.Chase);
        }

        /// <summary>
        /// Inside attackDistance the enemy switches to Attack. Otherwise it re-paths only when no
        /// path is pending and the stored destination has drifted more than attackDistance from the
        /// player, so it avoids a path request every frame.
        /// </summary>
        protected virtual void Chase() {
            if(Vector3.Distance(transform.position, target.position) < attackDistance) {
                SetState(EnemyStates.Attack);
                return;
            }

            if(!nma.pathPending && Vector3.Distance(nma.destination, target.position) > attackDistance) {
                // An agent off the NavMesh is disabled for this frame; the next qualifying frame
                // re-enables it and assigns the destination.
                if(!nma.isOnNavMesh && nma.enabled) {
                    nma.enabled = false;
                    return;
                } else if(!nma.enabled) {
                    nma.enabled = true;
                }

                nma.destination = target.position;
            }
        }

        /// <summary>
        /// Checks in order: the agro flag, then range and view cone, then a ray whose first hit
        /// must be the target's own transform, so any collider in between fails the test.
        /// </summary>
        private bool CheckTargetVisibility() {
            if(!GlobalEventsAndFlags.instance.EnemyAgroEnabled) {
                return false;
            }

            Vector3 dir = target.position - head.position;
            if(Vector3.Distance(head.position, target.position) > viewDistance || Vector3.Angle(dir, head.forward) > viewAngle) {
                return false;
            }

            Ray ray = new Ray(head.position, dir);
            RaycastHit hit;
            if(Physics.Raycast(ray, out hit, viewDistance) && hit.transform == target.transform) {
                return true;
            }

            return false;
        }

        #region Animations

        public void AnimPlaySound(string audioBankUnit) {
            AudioHandler.instance.PlayOneShot(audioBankUnit, audioSource);
        }

        public void AnimPlaySoundLocal(string audioBankUnit) {
            AudioHandler.instance.PlayOneShot(audioBankUnit, gameObject, true);
        }


        #endregion

        #region Pool

        public virtual void SetVisibility(bool enable) {
            visibility = enable;
            // The true argument includes renderers on inactive children.
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach(Renderer render in renderers) {
                render.enabled = visibility;
            }
        }

        /// <summary>
        /// The flags change now, but renderers and state follow after a random delay of up to 3 s
        /// when activating or up to 0.5 s when deactivating. Invoke finds DelayedActivator by name,
        /// so renaming that method breaks this.
        /// </summary>
        public void Activate(bool enable) {
            isActive = enable;
            visibility = enable;
            if(isActive) {
                Invoke("DelayedActivator", Random.Range(0f, 3));
            } else {
                Invoke("DelayedActivator", Random.Range(0f, 0.5f));
            }
        }

        private void DelayedActivator() {
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach(Renderer render in renderers) {
                render.enabled = visibility;
            }

            if(isActive) {
                SetState(EnemyStates.Chase);
            } else {
                SetState(EnemyStates.Idle);
            }
        }

        #endregion

        /// <summary>
        /// Casts up to 3 units down from alignPoint. On a hit tagged "Nav", the first child is
        /// tilted toward the ground normal; otherwise it eases back to level.
        /// </summary>
        private void AlignToNavMesh() {
            if(alignPoint == null) {
                return;
            }

            Quaternion localRotation = Quaternion.identity;
            Ray ray = new Ray(alignPoint.position, Vector3.down);
            RaycastHit hit;
            if(Physics.Raycast(ray, out hit, 3) && hit.transform.tag == "Nav") {
                localRotation = Quaternion.FromToRotation(transform.GetChild(0).up, transform.GetChild(0).InverseTransformDirection(hit.normal));
                // Only the x Euler angle is kept, so the model pitches to the slope but never
                // turns or rolls.
                localRotation = Quaternion.Euler(localRotation.eulerAngles.x, 0, 0);
            }
            // The lerp factor is the frame time times alignRotSpeed, so the easing keeps the same
            // pace all game long.
            transform.GetChild(0).localRotation = Quaternion.Lerp(transform.GetChild(0).localRotation, localRotation, Time.deltaTime * alignRotSpeed);
        }

        /// <summary>
        /// EnemyDamageModel checks this before applying damage, so hits during Attack, Pause or
        /// Destroy are dropped.
        /// </summary>
        public bool IsVulnerable() {
            if(state == EnemyStates.Attack || state == EnemyStates.Pause || state == EnemyStates.Destroy) {
                return false;
            }

            return true;
        }
    }
}
