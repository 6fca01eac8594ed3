/*
 * Controls a ground enemy that chases the target on a NavMeshAgent. It can stop to threaten, throw
 * debris from range, and perform a melee kill or an execution when close. SetState sets speed,
 * animator flags, engine sound, and the threat and throw timers. On each chase step, Chase chooses
 * between the threat animation and a throw, then manages the Jump flag on off-mesh links. A throw
 * spans AnimEnable, which shows the debris in hand, and AnimDisable, which sends the debris Throw
 * with rangedAttackForce. InterruptRangedAttack cancels a throw, and Attack waits in a coroutine
 * while attacks are globally disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Metro2.Enemies
{
	public class EnemyKollie : Enemy
	{
		[SerializeField] GameObject debrisInHand;
		[SerializeField] GameObject destroyExplosion;		
		/// <summary>
		/// Throws are allowed only when the target is strictly farther than x and nearer than y.
		/// </summary>
		[SerializeField] Vector2 rangedAttackDistance = new Vector2(15.0f, 30.0f);		
		[SerializeField] float rangedAttackForce = 5.0f;
		float threatTimer;
		float rangedAttackTimer;
		/// <summary>
		/// Offset above the head for the execution hook created in Start.
		/// </summary>
		Vector3 executionHUDOffset = new Vector3(0, 0.3f, 0);

		[SerializeField] string engineSound;

		protected override void Start()
		{
			base.Start();

			// An empty object 0.3 units above the head, parented to the head so it follows the
			// head's movement.
			GameObject emptyGO = new GameObject();
			executionHook = emptyGO.transform;
			executionHook.position = head.position + executionHUDOffset;
			executionHook.parent = head;

			if (GlobalEventsAndFlags.instance.easyDiff && walkOnEasyMode)
				chaseWithWalk = true;

			// The debris starts hidden until AnimEnable shows it.
			if (debrisInHand != null)
				debrisInHand.SetActive(false);
		}


		protected override void Update()
		{	
			base.Update();
		}
		
		public override void Damage() 
		{
			base.Damage();
			if (Random.Range(0, 100) < 5)
				AudioHandler.instance.PlayVoiceover("AttackCyborg", 15.0f);
		}
		
		public override void SetState(EnemyStates newState)
		{
			// Checked before the state guard, so the walk choice is refreshed on every call,
			// including a repeated state.
			if (GlobalEventsAndFlags.instance.easyDiff && walkOnEasyMode)
				chaseWithWalk = true;

			if (state == EnemyStates.Destroy || newState == state) return;

			state = newState;
			
			// state entered
			switch (newState)
			{
				case EnemyStates.Idle:
					nma.speed = 0;
					ResetAnimator();
					
					AudioHandler.instance.Play(engineSound, audioSource);
				break;

				case EnemyStates.Patrol:
					nma.speed = walkSpeed;
					ResetAnimator();
					animator.SetBool("Walk", true);
					
					AudioHandler.instance.Play(engineSound, audioSource);
				break;

				case EnemyStates.Chase:
					nma.destination = target.position;
					// Int Random.Range excludes the maximum, so the first threat comes 5 to 14
					// whole seconds and the first throw 5 to 9 seconds after the chase begins.
					threatTimer = Time.time + Random.Range(5, 15);
					rangedAttackTimer = Time.time + Random.Range(5, 10);
					
					AudioHandler.instance.Play(engineSound, audioSource);
					ResetAnimator();
					if (chaseWithWalk)
					{
						animator.SetBool("Walk", true);
						nma.speed = walkSpeed;
					}
					else
					{
						animator.SetBool("Run", true);
						nma.speed = runSpeed;
					}
				break;

				case EnemyStates.Attack:
					nma.speed = 0;
					
					AudioHandler.instance.Play(engineSound, audioSource);
					Attack();
				break;

				case EnemyStates.Destroy:
					nma.speed = 0;
					
					AudioHandler.instance.Stop(audioSource);
				break;

				case EnemyStates.Pause:
					nma.speed = 0;
					ResetAnimator();
					
					AudioHandler.instance.Stop(audioSource);
				break;
			}
		}

		public override void BodyPartDestroyed(string partName)
		{
			// on destroyed part event
			base.BodyPartDestroyed(partName);

			// Without the throwing arm, any throw in progress is cancelled.
			if (partName == "RightArm")
				InterruptRangedAttack();
		}

		public override void DestroyEnemy()
		{
			// Destruction is ignored once the enemy is attacking.
			if (state == EnemyStates.Attack) return;
			// on enemy destoyed event
			base.DestroyEnemy();

			// play destroy animation and destroy
			List<string> partList = new List<string>();
			EnemyDamageModel damageModel = GetComponent(typeof(EnemyDamageModel)) as EnemyDamageModel;
			if (damageModel != null)
					partList = damageModel.GetDestroyedBodyParts();
			
			// Cancels any throw; debris still in hand is sent Explode.
			InterruptRangedAttack();
		
			// LeftLeg is checked before RightLeg, so losing both legs plays Death2; with no leg
			// lost, Death1 plays.
			if (partList.Contains("LeftLeg"))
				animator.SetTrigger("Death2");
			else if (partList.Contains("RightLeg"))
				animator.SetTrigger("Death3");
			else
				animator.SetTrigger("Death1");

			Invoke("Explode", Random.Range(0.4f, 0.7f));

			if (Random.Range(0, 100) < 15)
				AudioHandler.instance.PlayVoiceover("DestroyCyborg", 15.0f);
		}

		void Explode()
		{
			GameObject explosion = PoolManager.instance.InstantiateObject(destroyExplosion, transform.position + new Vector3(0, nma.height / 3, 0), Quaternion.identity);
			PoolManager.instance.DestroyObject(explosion, 2);

			Destroy(gameObject);
		}


		protected override void Chase()
		{
			// movement within the given area
			base.Chase();
			// A threat only starts while the Run state is playing, after threatTimer expires and
			// when the target is beyond 1.5 times attackDistance; for example, an attackDistance
			// of 2 needs more than 3 units.
			if (animator.GetCurrentAnimatorStateInfo(0).IsName("Run") &&
				threatTimer < Time.time &&
				Vector3.Distance(target.position, transform.position) > attackDistance * 1.5f)
			{
				threatTimer = Time.time + Random.Range(5, 15);
				animator.SetTrigger("Threatening");
			}
			else if (RangedAttackPossible())
			{
				// The throw timer is rearmed as soon as Throw is set, so the next throw waits 5 to
				// 14 seconds.
				rangedAttackTimer = Time.time + Random.Range(5, 15);
				animator.SetBool("Throw", true);
			}

			if (nma.isOnOffMeshLink)
			{
				// Jump is set once when the enemy is on an off-mesh link more than 1 unit from its
				// end; ResetAnimator clears Walk and Run first.
				if (Vector3.Distance(nma.currentOffMeshLinkData.endPos, transform.position) > 1 && !animator.GetBool("Jump"))
				{
					ResetAnimator();
					animator.SetBool("Jump", true);
					
				}
			}

			// Off the link, or within 1 unit of its end, a set Jump flag is replaced by the chase
			// gait.
			if (!nma.isOnOffMeshLink || Vector3.Distance(nma.currentOffMeshLinkData.endPos, transform.position) < 1)
			{
				if (animator.GetBool("Jump"))
				{
					ResetAnimator();
					if (chaseWithWalk)
						animator.SetBool("Walk", true);
					else
						animator.SetBool("Run", true);

				}
			}
		}
		
		bool RangedAttackPossible()
		{
			AnimatorStateInfo currentState = animator.GetCurrentAnimatorStateInfo(0);
			float distance = Vector3.Distance(transform.position, target.position);
			if (currentState.IsName("Run") &&
				rangedAttackTimer < Time.time &&
				distance > rangedAttackDistance.x &&
				distance < rangedAttackDistance.y &&
				debrisInHand != null)
			{
				List<string> partList = new List<string>();
				// A missing damage model counts as no destroyed parts, so the arm check then
				// passes.
				EnemyDamageModel damageModel = GetComponent(typeof(EnemyDamageModel)) as EnemyDamageModel;
				if (damageModel != null)
						partList = damageModel.GetDestroyedBodyParts();

				if (!partList.Contains("RightArm"))
					return true;
			}
			return false;
		}

		protected override void Attack()
		{
			// While attacks are globally disabled, the attack is deferred to WaitingForAttack,
			// which calls Attack again later.
			if (!GlobalEventsAndFlags.instance.AttackEnabled)
			{
				StartCoroutine(WaitingForAttack());
				return;
			}
			
			// basic melee attack
			base.Attack();
			
			// A marked enemy runs the base execution instead of the normal kill action.
			if (markedForExecution)
				StartExecution();
			else
			{
				animator.SetTrigger("Attack");
				LevelManager.instance.playersHandler.SwitchToActionPlayer("KollieKill", transform);
			}
		}

		IEnumerator WaitingForAttack()
		{
			ResetAnimator();
			while(!GlobalEventsAndFlags.instance.AttackEnabled)
			{
				// Polls once per physics step until attacks are enabled, then waits another 0.1 to
				// 0.5 seconds.
				yield return new WaitForFixedUpdate();
			}
			yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));
			Attack();
		}

		void ResetAnimator()
		{
			animator.SetBool("Walk", false);
			animator.SetBool("Run", false);
			animator.SetBool("Jump", false);
		}

		// method called if enemy is destroyed during throwing
		public void InterruptRangedAttack()
		{
			// Clearing Throw stops the throw animation; SendMessage calls any Explode method on
			// the debris components, such as EnemyRangedAttack.Explode.
			animator.SetBool("Throw", false);
			if (debrisInHand != null && debrisInHand.activeInHierarchy)
			{
				debrisInHand.SendMessage("Explode");
			}
		}

		// ANIMATION METHODS ---------------------------------------------------------
		public void AnimEnable(string param)
		{
			if (param == "Debris")
				if (debrisInHand != null)
					debrisInHand.SetActive(true);

		}

		public void AnimDisable(string param)
		{
			if (param == "Debris")
				if (debrisInHand != null && debrisInHand.activeInHierarchy)
				{
					// The throw completes here: Throw is cleared and the held debris is sent Throw
					// with rangedAttackForce, reaching any Throw(float) method on its components,
					// as in EnemyRangedAttack.
					animator.SetBool("Throw", false);
					debrisInHand.SendMessage("Throw", rangedAttackForce);
				}
		}
	}
}
