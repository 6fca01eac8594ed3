/*
 * Data and behaviour for scripted action sequences with an enemy. ActionSetup describes one
 * sequence: its name, animator parameters, camera holder, ActionEnemy and toggled elements.
 * ActionEnemy.Init takes over from the live enemy: it copies the damage phase each body part
 * shows, stores the ActionPlayer and setup, fires the start trigger, remembers the enemy's
 * position and destroys the real enemy. While the interaction window is open, Update checks
 * whether the action camera still looks at this object. The public Anim* methods end the sequence,
 * toggle elements, move the camera and play sounds. ActionEnemyDebris replaces Init with a version
 * that only moves the player's head to the camera holder.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2.Player
{
    /// <summary>
    /// Matched by name to a body part of the enemy's EnemyDamageModel; phases[i] is the object
    /// shown while that part is at phase i.
    /// </summary>
    [System.Serializable]
    public class ActionEnemyBodyPart
    {
        public string name;

        public List<GameObject> phases;
    }

    public class ActionEnemy : MonoBehaviour
    {
        /// <summary>
        /// Init reads this field, not ActionSetup.intPossible. When false, the "Highlighted"
        /// elements are hidden at once.
        /// </summary>
        public bool intPossible;

        public AudioSource audioSource;

        public GameObject explosion;

        public List<ActionEnemyBodyPart> bodyParts;

        protected Animator animator;

        protected ActionSetup actionSetup;

        /// <summary>
        /// Taken from the real enemy in Init and used for the explosion spawned on disable.
        /// </summary>
        protected Vector3 explosionPosition;

        protected ActionPlayer actionPlayer;

        protected bool intEnabled;

        /// <summary>
        /// Set only by AnimEnemyKilled, so the explosion appears on disable after the enemy dies,
        /// not after the player dies.
        /// </summary>
        protected bool explosionOnDisable;

        /// <summary>
        /// Seconds left before looking away closes the interaction window.
        /// </summary>
        protected float intCounter;

        //--------------------------------------------------------------------------------------------------------------------------------------------

        protected virtual void Start()
        {

        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        protected virtual void Update()
        {
            CheckActionInt();
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        protected virtual void OnDisable()
        {
            // Explosion comes from the pool and is returned after 3 seconds.
            if(explosionOnDisable && explosion != null)
            {
                var go = PoolManager.instance.InstantiateObject(explosion, explosionPosition, Quaternion.identity, null);
                PoolManager.instance.DestroyObject(go, 3f);
            }

            if(audioSource != null)
            {
                // Clearing the clip means a looped sound from this run is not left on the source.
                audioSource.Stop();
                audioSource.clip = null;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public virtual void Init(ActionPlayer actionPlayer, Transform enemy, ActionSetup actionSetup)
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            //body parts
            var enemyDamageModel = enemy.GetComponent<Enemies.EnemyDamageModel>();
            if (enemyDamageModel != null)
            {
                foreach (var bodyPart in bodyParts)
                {
                    var enemyBodyPart = enemyDamageModel.bodyParts.Find(i => i.partName == bodyPart.name);
                    if (enemyBodyPart != null)
                    {
                        // Example: with three phases and the enemy part at currentPhase 1 and
                        // intact, only phases[1] is shown. A destroyed part hides every phase. A
                        // part with no match keeps its existing state.
                        for (var i = 0; i < bodyPart.phases.Count; i++)
                        {
                            if (bodyPart.phases[i] != null)
                            {
                                if (enemyBodyPart.currentPhase == i && !enemyBodyPart.destroyed)
                                {
                                    bodyPart.phases[i].SetActive(true);
                                }
                                else
                                {
                                    bodyPart.phases[i].SetActive(false);
                                }
                            }
                        }
                    }
                }
            }
            
            //int highlight
            if (intPossible)
            {
                intEnabled = true;
                // Gives the player 0.5 s of looking away before the window closes.
                intCounter = 0.5f;
            }
            else
            {
                // Uses the parameter because the field is assigned only further down.
                actionPlayer.DisableElements("Highlighted");
                intEnabled = false;
            }
            
            
            this.actionPlayer = actionPlayer;
            this.actionSetup = actionSetup;
            animator.SetTrigger(actionSetup.animStart);
            explosionPosition = enemy.transform.position;
            explosionOnDisable = false;

            // The real enemy is removed and this object takes its place; the explosion later uses
            // the position saved above.
            Destroy(enemy.gameObject);

            // Integer Random.Range excludes the upper bound, so values 0–79 out of 0–99 give an
            // 80% chance of the voice line.
            if (actionSetup.actionName == "KollieExecution3" && Random.Range(0, 100) < 80)
            {
                AudioHandler.instance.PlayVoiceover("HeartExecution", 5f);
            }else if (actionSetup.actionName.Contains("ZombieExecution2") && Random.Range(0, 100) < 80)
            {
                AudioHandler.instance.PlayVoiceover("BrainExecution", 5f);
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        protected virtual void CheckActionInt()
        {
            if (!gameObject.activeInHierarchy || actionSetup == null || actionPlayer == null || !intEnabled)
            {
                return;
            }

            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            // A ray from the action camera, 5 units long. At 60 fps, looking away for about 30
            // frames fires animInt and closes the window, while any hit resets the countdown to
            // 0.5.
            var ray = new Ray(actionPlayer.actionCamera.transform.position, actionPlayer.actionCamera.transform.forward);
            // The mask 1 << layer matches every collider on this object's layer, not only this
            // object's own.
            if (!Physics.Raycast(ray, 5f, 1 << gameObject.layer))
            {
                intCounter -= Time.deltaTime;
            }
            else
            {
                intCounter = 0.5f;
            }

            if (intCounter <= 0)
            {
                if (animator != null)
                {
                    animator.SetTrigger(actionSetup.animInt);
                }    
                
                // intEnabled stays false afterwards, so the check stays off until Init runs again.
                actionPlayer.DisableElements("Highlighted");
                intEnabled = false;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public virtual void AnimEnemyKilled()
        {
            if(actionPlayer == null)
            {
                return;
            }

            // Passes false, where AnimPlayerKilled passes true. The flag set next makes the coming
            // disable spawn the explosion.
            actionPlayer.ActionFinished(false);
            explosionOnDisable = true;
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public virtual void AnimPlayerKilled()
        {
            if(actionPlayer == null)
            {
                return;
            }

            actionPlayer.ActionFinished(true);
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public virtual void AnimNoInt()
        {
            // The window is closed even when no actionPlayer has been set.
            intEnabled = false;

            if (actionPlayer == null)
            {
                return;
            }

            actionPlayer.DisableElements("Highlighted");
            
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public virtual void AnimEnable(string part)
        {
            if (actionPlayer == null)
            {
                return;
            }

            actionPlayer.EnableElement(part);
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public virtual void AnimDisable(string part)
        {
            if (actionPlayer == null)
            {
                return;
            }

            actionPlayer.DisableElement(part);
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public virtual void AnimAttachCamera(string part)
        {
            if (actionPlayer == null)
            {
                return;
            }

            actionPlayer.AttachCameraToActionElement(part);
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void AnimPlaySound(string audioBankUnit)
        {
            AudioHandler.instance.PlayOneShot(audioBankUnit, audioSource);
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void AnimPlaySoundLoop(string audioBankUnit)
        {
            // Uses Play rather than PlayOneShot, so AnimStopAudio, or OnDisable stopping the
            // source, can cut it off.
            AudioHandler.instance.Play(audioBankUnit, audioSource);
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void AnimPlaySoundLocal(string audioBankUnit)
        {
            AudioHandler.instance.PlayOneShot(audioBankUnit, gameObject, true);
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void AnimStopAudio()
        {
            AudioHandler.instance.Stop(audioSource);
        }
    }

    //--------------------------------------------------------------------------------------------------------------------------------------------

    public class ActionEnemyDebris : ActionEnemy
    {
        //--------------------------------------------------------------------------------------------------------------------------------------------
        
		public override void Init(ActionPlayer actionPlayer, Transform enemy, ActionSetup actionSetup)
		{
            // Replaces the base Init entirely: there is no body-part sync, no interaction window
            // and no enemy destruction. actionSetup stays null, so CheckActionInt always returns
            // early.
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            this.actionPlayer = actionPlayer;

            // Moves the player's head under the setup's camera holder with zero offset, so the
            // view follows the holder.
            actionPlayer.head.parent = actionSetup.cameraHolder;
            actionPlayer.head.localPosition = Vector3.zero;

            // For this variant animStart names a bool parameter; the base Init fires it as a
            // trigger.
            animator.SetBool(actionSetup.animStart, true);
        }
	}


    /// <summary>
    /// One configured action sequence. animStart and animInt name animator parameters, and
    /// cameraHolder is where ActionEnemyDebris places the player's head.
    /// </summary>
    [System.Serializable]
    public class ActionSetup
    {
        public string actionName;

        //animations related
        public string animStart;
        public string animInt;

        public bool intPossible;

        public string deathMethod;

        //cam related
        public Transform cameraHolder;

        public ActionEnemy enemy;

        public List<ActionElement> setupElements;
    }


    /// <summary>
    /// A named, tagged scene object with a default on/off state, listed in
    /// ActionSetup.setupElements.
    /// </summary>
    [System.Serializable]
    public class ActionElement
    {
        public string name;
        public string tag;
        public bool defaultState;
        public GameObject gameObject;
    }
}
