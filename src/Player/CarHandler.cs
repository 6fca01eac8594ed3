/*
 * Drives a car along a PathTracker and carries the player on it. Each frame it pauses or resumes
 * with the game's pause flag and with whether the player is active. It also measures velocity,
 * eases currentSpeed toward desiredSpeed, and goes Idle at the end of the path or once braking
 * reaches near zero. While it accelerates or brakes, the player is pinned to playerPosition.
 * Triggers with a crash tag switch to Crash for good, and other triggers are forwarded to the
 * level FSM by object name. SetState is the one place where state changes, and it ignores repeats.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Metro2.Player
{
	public enum CarState
	{
		Idle,
		Pause,
		Accelerate,
		Break,
		Crash
	}

	public class CarHandler : MonoBehaviour
	{
		#region Serialize Fields
		[SerializeField] private float speed = 3.0f;
		[SerializeField] private float acceleration = 1.0f;
		[SerializeField] private float breaking = 2.0f;
		[SerializeField] private Animator animator;
		[SerializeField] private Transform playerPosition;
		[SerializeField] private float animMultiplier = 1.0f;
		[SerializeField] private List<string> crashTags;
		#endregion
		
		private float currentSpeed;
		private float desiredSpeed;
		/// <summary>
		/// Starts as Idle, the enum default, so SetState(Idle) at Start is ignored as a repeat.
		/// </summary>
		private CarState currentState;
		/// <summary>
		/// Remembers the state that was paused, so that resuming restores Accelerate or Break.
		/// </summary>
		private CarState lastState;
		private PathTracker pathTracker;
		private Transform player;
		/// <summary>
		/// Position from the previous frame, used by UpdateVelocity.
		/// </summary>
		private Vector3 position;

		public PlayMakerFSM levelFSM;
		
		#region Debug
		[Header("Debug")]
		public CarState startState;
		#endregion
		
		#region Unity Callback Methods
		void Start()
		{
			position = transform.position;
			pathTracker = GetComponent<PathTracker>();
			player = LevelManager.instance.player.transform;

			SetState(startState);
		}

		void Update()
		{
			// Pause checks run before Move, so a paused car keeps its speed but does not ease it.
			UpdatePauseState();
			UpdateVelocity();
			CheckPlayerState();
			Move();
		}

		void LateUpdate()
		{
			if (currentState == CarState.Accelerate || currentState == CarState.Break)
			{
				// Runs after the path moves the car this frame, so the player lands on the seat's
				// final pose.
				player.transform.rotation = transform.rotation;
				player.transform.position = playerPosition.position;
			}
		}

		void OnTriggerEnter(Collider other)
		{
			if (crashTags.Contains(other.tag))
			{
				SetState(CarState.Crash);
                return;
			}

			if (levelFSM == null)
			{
		        return;
			}

            // Writes the other object's name into the FSM's Trigger string before sending the
            // event, so the FSM can read which trigger fired.
            levelFSM.FsmVariables.FindFsmString("Trigger").Value = other.gameObject.name;
			levelFSM.SendEvent("Trigger");
		}
		#endregion
		
		#region Public Properties
		public Vector3 velocity { get; private set; }
		#endregion
		
		#region Private Methods
		private void UpdateVelocity()
		{
			// Position change divided by frame time. For example, 0.1 units in 0.02 s gives 5
			// units per second.
			velocity = (transform.position - position) * (1.0f / Time.deltaTime);
			position = transform.position;
		}
		
		private void UpdatePauseState()
		{
			if (GlobalEventsAndFlags.instance.GamePaused)
			{
				if (currentState == CarState.Accelerate || currentState == CarState.Break)
				{
					SetState(CarState.Pause);
				}
			}
			else
			{
				if (currentState == CarState.Pause)
				{
					SetState(lastState);
				}
			}
		}

		private void CheckPlayerState()
		{
			if (GlobalEventsAndFlags.instance.GamePaused)
			{
				return;
			}
			
			if (currentState == CarState.Accelerate || currentState == CarState.Break)
			{
				// Deactivating the player pauses the car, and reactivating the player restores
				// lastState.
				if (!player.gameObject.activeInHierarchy)
				{
					SetState(CarState.Pause);
				}
			}
			else
			{
				if (currentState == CarState.Pause && player.gameObject.activeInHierarchy)
				{
					SetState(lastState);
				}
			}
		}

		public void SetState(CarState newState)
		{
			// Crash is terminal: once entered, no later state is accepted.
			if (currentState == newState || currentState == CarState.Crash)
			{
				return;
			}

			switch (newState)
			{
				case CarState.Idle:

				currentSpeed = 0f;
				desiredSpeed = 0f;
				pathTracker.speed = currentSpeed;
				pathTracker.SetState(false);

				animator.SetBool("Move", false);
				break;

				case CarState.Pause:
				
				lastState = currentState;
				pathTracker.SetState(false);

				animator.SetBool("Move", false);
				break;
				
				case CarState.Accelerate:
				
				desiredSpeed = speed;
				// The tracker starts at the current speed, and Move then eases it toward
				// desiredSpeed.
				pathTracker.speed = currentSpeed;
				pathTracker.SetState(true);

				animator.SetBool("Move", true);

				player.transform.rotation = transform.rotation;
				player.transform.position = playerPosition.position;
				break;

				case CarState.Break:
				
				desiredSpeed = 0f;
				pathTracker.speed = currentSpeed;
				pathTracker.SetState(true);

				animator.SetBool("Move", true);

				player.transform.rotation = transform.rotation;
				player.transform.position = playerPosition.position;
				break;

				case CarState.Crash:
				
				currentSpeed = 0f;
				desiredSpeed = 0f;
				pathTracker.speed = currentSpeed;
				pathTracker.SetState(false);

				animator.SetBool("Move", false);

				GlobalEventsAndFlags.instance.CarCrashed = true;
				break;
			}

			currentState = newState;
		}

		private void Move()
		{
			if (pathTracker == null)
			{
				return;
			}

			if (currentState == CarState.Accelerate)
			{
			   // Lerp with t = deltaTime × acceleration approaches speed but never reaches it
			   // exactly. At 60 fps, with acceleration 1 and speed 3, the first step from 0 gives
			   // about 0.05.
			   currentSpeed = Mathf.Lerp(currentSpeed, desiredSpeed, Time.deltaTime * acceleration);
			}
			else if (currentState == CarState.Break)
			{
				currentSpeed = Mathf.Lerp(currentSpeed, desiredSpeed, Time.deltaTime * breaking);
			}

			if (pathTracker.trackPath)
			{
				pathTracker.speed = currentSpeed;
			}

			animator.speed = currentSpeed * animMultiplier;

			// Braking never reaches exactly zero, so 0.01 counts as stopped. Reaching the end of
			// the path idles the car in any state.
			if (((currentSpeed <= 0.01f) && (currentState == CarState.Break)) || pathTracker.endOfPath)
			{
				SetState(CarState.Idle);
			}
		}
		#endregion
	}
}
