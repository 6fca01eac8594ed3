/*
 * Drives a flying enemy that first flies straight to an optional start point and then lets its
 * NavMeshAgent move it, while a child model hovers and tilts around its resting offset. SetState
 * applies speed, animator flags and rotor sound when the state changes. Chase runs the approach
 * and the hover logic. Attack removes the enemy at once after switching to an action player;
 * DestroyEnemy instead plays a death animation and calls Explode after a delay. The agent only
 * drives the transform once startReached is set, and startReached is set when the start point is
 * reached or when there is none.
 */
using UnityEngine;
using System.Collections.Generic;



namespace Metro2.Enemies
{
	public class EnemyDuck : Enemy
	{
		[SerializeField] GameObject destroyExplosion;
		/// <summary>
		/// Child model that hovers and tilts; its local position at Start becomes the hover centre.
		/// </summary>
		[SerializeField] Transform duckObject;
		/// <summary>
		/// Half-range of the random hover offsets on local x and y around originalPosition.
		/// </summary>
		[SerializeField] Vector2 flyDistanceFromCenter;
		[SerializeField] GameObject smoke;// particles...
		
		[SerializeField] string rotorSound;

		[SerializeField] Transform startPosition;
		/// <summary>
		/// False while the duck flies directly to startPosition; Chase hands movement to the agent
		/// once it turns true.
		/// </summary>
		bool startReached;

		Vector3 originalPosition;
		Vector2 desiredPosition;

		protected override void Start()
		{
			// Turned off before base.Start so the agent does not move the transform during the
			// direct flight to startPosition.
			nma.updatePosition = false;
			base.Start();

			originalPosition = duckObject.localPosition;
			desiredPosition = new Vector2(originalPosition.x, originalPosition.y);

			// With no start point there is nothing to fly to, so the agent takes over at once.
			if (startPosition == null)
			{
				startReached = true;
				nma.updatePosition = true;
			}
		}


		protected override void Update()
		{	
			base.Update();
		}
		
		public override void Damage() 
		{
			base.Damage();
			// Random.Range(0, 100) returns 0 to 99, so this is a 5 percent chance per hit.
			if (Random.Range(0, 100) < 5)
				AudioHandler.instance.PlayVoiceover("AttackCyborg", 15.0f);
		}
		
		public override void SetState(EnemyStates newState)
		{
			// Destroy is final, and re-entering the current state is ignored, so animator flags
			// and sounds are only reset on a real change.
			if (state == EnemyStates.Destroy || newState == state) return;

			state = newState;
			
			// state entered
			switch (newState)
			{
				case EnemyStates.Idle:
					nma.speed = 0;
					ResetAnimator();
				break;

				case EnemyStates.Patrol:
					// Patrol hands movement to the agent even if startPosition was never reached.
					nma.updatePosition = true;
					nma.speed = walkSpeed;
					ResetAnimator();
					animator.SetBool("Patrol", true);
					AudioHandler.instance.Play(rotorSound, audioSource);
				break;

				case EnemyStates.Chase:
					// The duck chases at walk speed only when easy difficulty is on and
					// walkOnEasyMode is set.
					nma.speed = GlobalEventsAndFlags.instance.easyDiff && walkOnEasyMode ? walkSpeed : runSpeed;
					ResetAnimator();
					animator.SetBool("Chase", true);
					AudioHandler.instance.Play(rotorSound, audioSource);
				break;

				case EnemyStates.Attack:
					nma.speed = 0;
					Attack();
				break;

				case EnemyStates.Destroy:
					nma.speed = 0;
					ResetAnimator();
				break;

				case EnemyStates.Pause:
					nma.speed = 0;
					ResetAnimator();
				break;
			}
		}

		public override void BodyPartDestroyed(string partName)
		{
			// on destroyed part event
			base.BodyPartDestroyed(partName);
		}

		public override void DestroyEnemy()
		{
			// An attacking duck has already removed itself in Attack, so destruction is ignored.
			if (state == EnemyStates.Attack) return;

			// on enemy destoyed event
			base.DestroyEnemy();

			// play destroy animation and destroy
			List<string> partList = new List<string>();
			EnemyDamageModel damageModel = GetComponent(typeof(EnemyDamageModel)) as EnemyDamageModel;
			if (damageModel != null)
					partList = damageModel.GetDestroyedBodyParts();
		
			// The death animation follows the lost wing. LeftWing is tested first, so losing both
			// wings plays Death1. With no wing lost, int Random.Range(1, 3) gives 1 or 2, so
			// Death1 or Death2 plays.
			if (partList.Contains("LeftWing"))
				animator.SetTrigger("Death1");
			else if (partList.Contains("RightWing"))
				animator.SetTrigger("Death2");
			else
				animator.SetTrigger("Death" + Random.Range(1,3));

			// Explode runs 0.3 to 0.5 seconds later so the death animation can start first.
			Invoke("Explode", Random.Range(0.3f, 0.5f));

			if (Random.Range(0, 100) < 15)
				AudioHandler.instance.PlayVoiceover("DestroyCyborg", 15.0f);
		}

		void Explode()
		{
			// The explosion appears a third of the agent height above the pivot and returns to the
			// pool after 2 seconds.
			GameObject explosion = PoolManager.instance.InstantiateObject(destroyExplosion, transform.position + new Vector3(0, nma.height / 3, 0), Quaternion.identity);
			PoolManager.instance.DestroyObject(explosion, 2);

			Destroy(gameObject);
		}


		protected override void Chase()
		{
			// check start position reached (in air)
			if (!startReached)
			{
				if (startPosition != null)
				{
					// Moves straight through the air at runSpeed units per second, ignoring the
					// navmesh; MoveTowards stops exactly on the target, so the equality test below
					// is eventually met.
					transform.position = Vector3.MoveTowards(transform.position, startPosition.position, Time.deltaTime * runSpeed);
					if (transform.position == startPosition.position)
					{
						nma.updatePosition = true;
						startReached = true;
					}
				}
				else
				{
					nma.updatePosition = true;
					startReached = true;
				}
			}
			else
			{
				// movement within the given area
				base.Chase();
				
				// A new hover target is picked within plus or minus flyDistanceFromCenter of the
				// resting position once the current one is within 0.1 units.
				if (Vector2.Distance(desiredPosition, new Vector2(duckObject.localPosition.x, duckObject.localPosition.y)) < 0.1f)
				{
					// Example: originalPosition (0, 2) and flyDistanceFromCenter (1, 0.5) give a
					// target with x from -1 to 1 and y from 1.5 to 2.5.
					desiredPosition = new Vector2(originalPosition.x + Random.Range(-flyDistanceFromCenter.x, flyDistanceFromCenter.x),
													originalPosition.y + Random.Range(-flyDistanceFromCenter.y, flyDistanceFromCenter.y));
				}
					
				// The model drifts at 0.3 units per second and keeps its z, so it only hovers in x
				// and y.
				duckObject.localPosition = Vector3.MoveTowards(duckObject.localPosition,
						new Vector3(desiredPosition.x, desiredPosition.y, duckObject.localPosition.z), Time.deltaTime * 0.3f);

				// Pitch eases toward -5 degrees while climbing and +5 while descending; Lerp by
				// deltaTime approaches the angle gradually rather than snapping to it.
				if (duckObject.localPosition.y < desiredPosition.y)
					duckObject.localRotation = Quaternion.Lerp(duckObject.localRotation, Quaternion.Euler(-5, duckObject.localRotation.eulerAngles.y, duckObject.localRotation.eulerAngles.z), Time.deltaTime);
				else
					duckObject.localRotation = Quaternion.Lerp(duckObject.localRotation, Quaternion.Euler(5, duckObject.localRotation.eulerAngles.y, duckObject.localRotation.eulerAngles.z), Time.deltaTime);

				// Roll eases toward -2 degrees while moving toward larger local x and toward +2
				// otherwise.
				if (duckObject.localPosition.x < desiredPosition.x)
					duckObject.localRotation = Quaternion.Lerp(duckObject.localRotation, Quaternion.Euler(duckObject.localRotation.eulerAngles.x, duckObject.localRotation.eulerAngles.y, -2), Time.deltaTime);
				else
					duckObject.localRotation = Quaternion.Lerp(duckObject.localRotation, Quaternion.Euler(duckObject.localRotation.eulerAngles.x, duckObject.localRotation.eulerAngles.y, 2), Time.deltaTime);
			}
		}
		
		protected override void Attack()
		{
			// play debris action!
			base.Attack();
			// The kill sequence starts at the camera pose.
			if (GlobalEventsAndFlags.instance.AttackEnabled)
			{
				// An empty object at the player camera's pose gives the action player its starting
				// transform.
				GameObject emptyGO = new GameObject();
				emptyGO.transform.position = LevelManager.instance.player.GetComponentInChildren<Camera>(true).transform.position;
				emptyGO.transform.rotation = LevelManager.instance.player.GetComponentInChildren<Camera>(true).transform.rotation;

				LevelManager.instance.playersHandler.SwitchToActionPlayer("DebrisKill", emptyGO.transform);
			}

			// Unlike Explode, this path removes the duck immediately and uses a non-pooled
			// explosion.
			GameObject explosion = Instantiate(destroyExplosion, transform.position + new Vector3(0, nma.height / 3, 0), Quaternion.identity);
			Destroy(explosion, 2);
			Destroy(gameObject);
		}

		void ResetAnimator()
		{
			animator.SetBool("Patrol", false);
			animator.SetBool("Chase", false);
		}
		
		// ANIMATION METHODS ---------------------------------------------------------
		public void AnimEnable(string param)
		{
			// Only the Smoke parameter has an effect; other names are ignored, and so is an
			// unassigned smoke object.
			if (param == "Smoke")
				if (smoke != null)
					smoke.SetActive(true);
		}


		public void AnimDisable(string param)
		{
			if (param == "Smoke")
				if (smoke != null)
					smoke.SetActive(false);
		}
	}
}
