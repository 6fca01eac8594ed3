/*
 * Controls a crawling enemy whose model is parented either to a ground anchor or a ceiling anchor,
 * and which swaps between them after jumping across an off-mesh link. SetState applies speed,
 * animator flags and engine sound for each state. Chase sets Jump and the fall flag when a link
 * jump starts and restores the gait near the link's end. AnimLand then flips onCeil and re-parents
 * the model. Attack waits while attacks are globally disabled, then runs an execution or the
 * SpiderKill action.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Metro2.Enemies
{
	public class EnemySpider : Enemy
	{
		[SerializeField] GameObject destroyExplosion;
		[SerializeField] Transform spider;
		[SerializeField] Transform groundTransform;
		[SerializeField] Transform ceilTransform;
		/// <summary>
		/// Set when a link jump starts; AnimLand only swaps surfaces while it is true, so each jump
		/// causes one swap.
		/// </summary>
		bool fall;
		Vector3 executionHUDOffset = new Vector3(0, 0.3f, 0);
		
		/// <summary>
		/// Which anchor the spider starts on; AnimLand toggles it after each link jump.
		/// </summary>
		[SerializeField] bool onCeil;
		
		[SerializeField] string engineSound;
		[SerializeField] string landSound;


		protected override void Start()
		{
			base.Start();

			GameObject emptyGO = new GameObject();
			executionHook = emptyGO.transform;
			executionHook.position = head.position + executionHUDOffset;
			executionHook.parent = head;

			if (GlobalEventsAndFlags.instance.easyDiff && walkOnEasyMode)
				chaseWithWalk = true;

			// The model is snapped to the chosen anchor with zero local offset and rotation, which
			// aligns it to that surface.
			if (!onCeil)
				spider.parent = groundTransform;
			else
				spider.parent = ceilTransform;

			spider.localPosition = Vector3.zero;
			spider.localRotation = Quaternion.identity;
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
			// Refreshed before the state guard, so the walk choice applies even when the state
			// repeats.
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
					ResetAnimator();
					
					AudioHandler.instance.Play(engineSound, audioSource);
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
					
					Attack();
					
					AudioHandler.instance.Play(engineSound, audioSource);
				break;

				case EnemyStates.Destroy:
					nma.speed = 0;
					
					AudioHandler.instance.Stop(audioSource);
				break;

				case EnemyStates.Pause:
					nma.speed = 0;
					ResetAnimator();
					
					// Pause pauses the engine sound, while Destroy stops it.
					AudioHandler.instance.Pause(audioSource);
				break;
			}
		}

		void ResetAnimator()
		{
			animator.SetBool("Walk", false);
			animator.SetBool("Run", false);
			animator.SetBool("Jump", false);
		}

		public override void DestroyEnemy()
		{
			if (state == EnemyStates.Attack) return;
			// on enemy destoyed event
			base.DestroyEnemy();

			// play destroy animation and destroy
			if (nma.isOnOffMeshLink || onCeil)
				Explode();

			// Int Random.Range(0, 3) yields 0, 1 or 2, picking Death1, Death2 or Death3 with equal
			// chance, each followed by Explode 0.3 to 0.6 seconds later.
			switch (Random.Range(0,3))
			{
				case 0:
					animator.SetTrigger("Death1");
					Invoke("Explode", Random.Range(0.3f, 0.6f));
				break;
				case 1:
					animator.SetTrigger("Death2");
					Invoke("Explode", Random.Range(0.3f, 0.6f));
				break;
				case 2:
					animator.SetTrigger("Death3");
					Invoke("Explode", Random.Range(0.3f, 0.6f));
				break;
			}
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
			if (nma.isOnOffMeshLink)
			{
				// Jump starts once the spider is more than 1.3 units from the link end; a walking
				// spider clears Walk first, while a running spider keeps Run set alongside Jump.
				if (Vector3.Distance(nma.currentOffMeshLinkData.endPos, transform.position) > 1.3f && !animator.GetBool("Jump"))
				{
					if (chaseWithWalk)
						ResetAnimator();

					animator.SetBool("Jump", true);
					fall = true;
					
					
				}
			}

			// Off the link, or within 1.3 units of its end, the gait flag is set again and Jump is
			// cleared.
			if (!nma.isOnOffMeshLink || Vector3.Distance(nma.currentOffMeshLinkData.endPos, transform.position) < 1.3f)
			{
				if (animator.GetBool("Jump"))
				{
					if (chaseWithWalk) 
					{
						ResetAnimator();
						animator.SetBool("Walk", true);
					}
					else
						animator.SetBool("Run", true);

					animator.SetBool("Jump", false);
				}
			}
		}
		
		protected override void Attack()
		{
			if (!GlobalEventsAndFlags.instance.AttackEnabled)
			{
				// Deferred until attacks are enabled; WaitingForAttack polls each physics step and
				// then retries after 0.1 to 0.5 seconds.
				StartCoroutine(WaitingForAttack());
				return;
			}
			// basic melee attack
			base.Attack();
			
			if (markedForExecution)
				StartExecution();
			else
			{
				animator.SetTrigger("Attack");
				LevelManager.instance.playersHandler.SwitchToActionPlayer("SpiderKill", transform);
			}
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


		// ANIMATION METHODS ---------------------------------------------------------

		public void AnimLand()
		{
			if (fall)
			{
				fall = false;
				// Each landing moves the model to the other anchor; for example, a ceiling spider
				// lands on groundTransform with onCeil now false.
				if (onCeil)
				{
					onCeil = false;
					spider.parent = groundTransform;
				}
				else
				{
					onCeil = true;
					spider.parent = ceilTransform;
				}

				spider.localPosition = Vector3.zero;
				spider.localRotation = Quaternion.identity;
				AudioHandler.instance.PlayOneShot(landSound, gameObject, true);
			}

		}
	}
}
