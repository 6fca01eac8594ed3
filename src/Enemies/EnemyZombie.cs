/*
 * Controls an enemy that walks or runs after its target on a NavMeshAgent and kills the player
 * through action players whose names start with actionPrefix. SetState applies speed, animator
 * flags and zombie sound for each state. Attack waits while attacks are globally disabled, then
 * plays the attack and starts either an execution or the prefixed ZombieKill action.
 * StartExecution picks a random execution from the damage model's list and falls back to a normal
 * attack when the list is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Metro2.Enemies
{
	public class EnemyZombie : Enemy
	{
		[SerializeField] GameObject destroyExplosion;
		[SerializeField] string actionPrefix;
		/// <summary>
		/// Offset above the head for the execution hook created in Start.
		/// </summary>
		Vector3 executionHUDOffset = new Vector3(0, 0.12f, 0);

		[SerializeField] string zombieSound;

		[SerializeField] bool randomDeathAnim = true;

		protected override void Start()
		{
			base.Start();

			GameObject emptyGO = new GameObject();
			executionHook = emptyGO.transform;
			executionHook.position = head.position + executionHUDOffset;
			executionHook.parent = head;

			if (GlobalEventsAndFlags.instance.easyDiff && walkOnEasyMode)
				chaseWithWalk = true;

			// Random.Range(0, 2) returns 0 or 1, so about half of the zombies get the Mirror flag.
			if (Random.Range(0, 2) == 1)
				animator.SetBool("Mirror", true);
		}


		protected override void Update()
		{	
			base.Update();
		}
		
		public override void Damage() 
		{
			base.Damage();
			if (Random.Range(0, 100) < 5)
				AudioHandler.instance.PlayVoiceover("AttackZombie", 15.0f);
		}
		
		public override void SetState(EnemyStates newState)
		{
			if (GlobalEventsAndFlags.instance.easyDiff && walkOnEasyMode)
				chaseWithWalk = true;


			// Destroy is final, and repeating the current state does nothing.
			if (state == EnemyStates.Destroy || newState == state) return;

			state = newState;
			
			// state entered
			switch (newState)
			{
				case EnemyStates.Idle:
					nma.speed = 0;
					ResetAnimator();
					
					AudioHandler.instance.Play(zombieSound, audioSource);
				break;

				case EnemyStates.Patrol:
					nma.speed = walkSpeed;
					ResetAnimator();
					animator.SetBool("Walk", true);
					
					AudioHandler.instance.Play(zombieSound, audioSource);
				break;

				case EnemyStates.Chase:
					nma.destination = target.position;
					ResetAnimator();
					
					AudioHandler.instance.Play(zombieSound, audioSource);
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
					
					AudioHandler.instance.Play(zombieSound, audioSource);
					Attack();
				break;

				case EnemyStates.Destroy:
					nma.speed = 0;
					AudioHandler.instance.Stop(audioSource);
				break;

				case EnemyStates.Pause:
					nma.speed = 0;
					ResetAnimator();
					AudioHandler.instance.Pause(audioSource);
				break;
			}
		}

		void ResetAnimator()
		{
			animator.SetBool("Walk", false);
			animator.SetBool("Run", false);
		}

		/// <summary>
		/// This override has no Attack-state guard, so destruction goes ahead even during an
		/// attack.
		/// </summary>
		public override void DestroyEnemy()
		{
			// on enemy destoyed event
			base.DestroyEnemy();

			// play destroy animation and destroy
			if (randomDeathAnim)
			{
				// Each case has an equal chance: Death1 explodes 0.5 to 1 second later, and Death2
				// explodes 1 to 2 seconds later.
				switch (Random.Range(0,2))
				{
					case 0:
						animator.SetTrigger("Death1");
						Invoke("Explode", Random.Range(0.5f, 1.0f));
					break;
					case 1:
						animator.SetTrigger("Death2");
						Invoke("Explode", Random.Range(1.0f, 2.0f));
					break;
				}
			}
			else
			{
				animator.SetTrigger("Death1");
				Invoke("Explode", Random.Range(0.5f, 1.0f));
			}

			if (Random.Range(0, 100) < 15)
				AudioHandler.instance.PlayVoiceover("KillZombie", 15.0f);
		}

		void Explode()
		{
			GameObject explosion = PoolManager.instance.InstantiateObject(destroyExplosion, transform.position + new Vector3(0, nma.height / 3, 0), Quaternion.identity);
			PoolManager.instance.DestroyObject(explosion, 2);

			// The object is removed 0.1 seconds after the explosion spawns.
			Destroy(gameObject, 0.1f);
		}


		protected override void Chase()
		{
			// movement within the given area
			base.Chase();
		}
		
		protected override void Attack()
		{
			if (!GlobalEventsAndFlags.instance.AttackEnabled)
			{
				StartCoroutine(WaitingForAttack());
				return;
			}
			
			// The Attack trigger is set before branching, so it plays for both executions and
			// normal kills.
			animator.SetTrigger("Attack");

			// basic melee attack
			base.Attack();
			
			// The normal kill uses the action name formed by actionPrefix followed by ZombieKill.
			if (markedForExecution)
				StartExecution();
			else
				LevelManager.instance.playersHandler.SwitchToActionPlayer(actionPrefix + "ZombieKill", transform);
		}

		IEnumerator WaitingForAttack()
		{
			ResetAnimator();
			while(!GlobalEventsAndFlags.instance.AttackEnabled)
			{
				yield return new WaitForFixedUpdate();
			}
			yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));
			Attack();
		}

		// random execution for zombies
		protected override void StartExecution()
		{
			EnemyDamageModel damageModel = GetComponent(typeof(EnemyDamageModel)) as EnemyDamageModel;

			List<string> availableExecutions = damageModel.GetAvailableExecutions();
			if (availableExecutions.Count == 0)
			{
				// Clearing the flag first makes the retried Attack take the normal kill path
				// instead of returning here.
				markedForExecution = false;
				Attack();
				return;
			}
			// Int Random.Range excludes Count, so with 3 executions the index is 0, 1 or 2; the
			// chosen name is also prefixed with actionPrefix.
			LevelManager.instance.playersHandler.SwitchToActionPlayer(actionPrefix + availableExecutions[Random.Range(0, availableExecutions.Count)], transform);
		}
	}
}
