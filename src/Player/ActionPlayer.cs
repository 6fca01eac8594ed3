/*
 * Runs scripted close-combat actions in which the view leaves the player's camera. StartAction
 * looks up a named ActionSetup, activates and initializes its enemy, and resets its elements. It
 * then places this object at the player's horizontal position with the enemy's height and
 * rotation, and glides the head from the player camera toward the action's camera holder. While
 * the action runs, other code shows or hides elements by name or tag, or reparents the head onto
 * an element, which ends the glide. ActionFinished either passes a matching death method to
 * PlayersHandler or glides the head back and switches to the player, then clears currentAction.
 */
using Metro2.Player;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Metro2.Player
{
	public class ActionPlayer : MonoBehaviour
	{
		#region Public Properties
		/// <summary>
		/// Parent of the action camera, so moving or reparenting it carries the camera with it.
		/// </summary>
		public Transform head { get; private set; }
		public Camera actionCamera { get; private set; }
		#endregion

		#region Serialize Fields
		[SerializeField] private List<ActionSetup> actionSetups;
		[SerializeField] private List<PlayerDeathMethod> deathMethods;
		#endregion

		#region Private Fields
		/// <summary>
		/// Set by StartAction and cleared by ActionFinished. The element and attach methods do
		/// nothing while it is null, and the killed branch of ActionFinished reads its deathMethod.
		/// </summary>
		private ActionSetup currentAction;
		/// <summary>
		/// Set by AttachCameraToActionElement and reset by StartAction. While it is true,
		/// HeadPositionTransition stops pulling the head, so the head follows its new parent.
		/// </summary>
		private bool cameraAttached;
		/// <summary>
		/// Keeps a second glide coroutine from starting. A running glide reads desiredHeadTransPos
		/// on every step, so it follows a new target.
		/// </summary>
		private bool isHeadTransition;
		private Vector3 desiredHeadTransPos;
		#endregion

		#region Unity Callback Methods
		void Start()
		{
			actionCamera = GetComponentInChildren<Camera>(true);
			head = actionCamera.transform.parent;
		}

		void Update()
		{
			
		}
		#endregion

		#region Public Methods
		public void SetState(bool enable)
		{
			// Resolved here as well as in Start, because this can be called before Start has run.
			// The lookup includes inactive children.
			if (actionCamera == null)
			{
				actionCamera = GetComponentInChildren<Camera>(true);
				head = actionCamera.transform.parent;
			}

			if (enable)
			{
				if (currentAction != null)
				{
					// Turns the player's head to look along the current action's camera holder.
					LevelManager.instance.playersHandler.SetHeadDirection(this.gameObject, currentAction.cameraHolder.forward);
				}
			}
			else
			{
				// Returns the head to this object and hides the enemy of every setup, not only the
				// current one.
				head.parent = this.transform;

				foreach (ActionSetup action in actionSetups)
				{
					action.enemy.gameObject.SetActive(false);
				}
			}
		}

		public void StartAction(string actionName, Transform enemy)
		{
			if (actionCamera == null)
			{
				actionCamera = GetComponentInChildren<Camera>(true);
				head = actionCamera.transform.parent;
			}

			cameraAttached = false;

			// If no setup has this name, the method returns here and nothing else changes,
			// although cameraAttached has already been reset.
			ActionSetup newAction = actionSetups.Find(i => i.actionName == actionName);

			if (newAction == null)
			{
				return;
			}

			newAction.enemy.gameObject.SetActive(true);
			newAction.enemy.Init(this, enemy, newAction);

			// Set current action
			currentAction = newAction;

			// Reset all elements to their default state
			foreach (ActionElement element in newAction.setupElements)
			{
				// Restores each element to its configured default, so a repeated action starts
				// from the same state.
				element.gameObject.SetActive(element.defaultState);
			}

			// Disable All Highlighted Elements
			if (!newAction.intPossible)
			{
				// DisableElements returns early while currentAction is null, so this call relies
				// on currentAction having been assigned above.
				DisableElements("Highlighted");
			}

			transform.position = new Vector3(LevelManager.instance.player.transform.position.x, enemy.position.y, LevelManager.instance.player.transform.position.z);
			transform.rotation = enemy.rotation;

			Camera playerCamera = LevelManager.instance.player.GetComponentInChildren<Camera>(true);
			// The head starts at the player camera's position, so the glide begins from the
			// player's own view.
			head.position = playerCamera.transform.position;
			desiredHeadTransPos = newAction.cameraHolder.position;

			// Set head position
			if (!isHeadTransition)
			{
				// If a glide is already running, no second one starts; the running one moves
				// toward the new target.
				StartCoroutine(HeadPositionTransition());
			}
			
			SetState(true);
		}

		public void ActionFinished(bool playerKilled)
		{
			PlayersHandler ph = GetComponentInParent<PlayersHandler>();

			if (playerKilled)
			{
				// Looks up the death method whose name matches the finished action's deathMethod.
				PlayerDeathMethod death = deathMethods.Find(i => i.name == currentAction.deathMethod);

				ph.PlayerKilled(death);
			}
			else
			{
				Camera playerCamera = LevelManager.instance.player.GetComponentInChildren<Camera>(true);
				// Sets the glide target back to the player camera before control returns to the
				// player.
				desiredHeadTransPos = playerCamera.transform.position;

				// Set head position
				if (!isHeadTransition)
				{
					StartCoroutine(HeadPositionTransition());
				}

				ph.SwitchToPlayer();
			}

			// Cleared in both branches, so element calls made after the action ends are ignored.
			currentAction = null;
		}

		private IEnumerator HeadPositionTransition()
		{
			isHeadTransition = true;

			// MoveTowards lands exactly on the target once it is within one step, so the distance
			// reaches zero and the loop ends. With a fixedDeltaTime of 0.02, each step moves 0.06
			// units, which is 3 units per second.
			while ((Vector3.Distance(head.position, desiredHeadTransPos) > 0.0f) && !cameraAttached)
			{
				head.position = Vector3.MoveTowards(head.position, desiredHeadTransPos, Time.fixedDeltaTime * 3);

				yield return new WaitForFixedUpdate();
			}

			isHeadTransition = false;
		}

		public void AttachCameraToActionElement(string cameraHolderElement)
		{
			if (currentAction == null)
			{
				return;
			}

			ActionElement element = currentAction.setupElements.Find(i => i.name == cameraHolderElement);

			if (element != null)
			{
				// Setting parent keeps the head's world position. AdjustHeadPosition then slides
				// its local position to zero at 1 unit per second.
				head.parent = element.gameObject.transform;
				cameraAttached = true;
				StartCoroutine(AdjustHeadPosition());
			}
		}

		private IEnumerator AdjustHeadPosition()
		{
			while (Vector3.Distance(head.localPosition, Vector3.zero) > 0.0f)
			{
				head.localPosition = Vector3.MoveTowards(head.localPosition, Vector3.zero, Time.fixedDeltaTime * 1);

				yield return new WaitForFixedUpdate();
			}
		}

		public void EnableElement(string element)
		{
			if (currentAction == null)
			{
				return;
			}

			// Takes a comma-separated list of names and compares each one exactly, without
			// trimming. For "a, b", the second name searched for is " b".
			string[] split = element.Split(new char[] { ',' });

			foreach (string name in split)
			{
				ActionElement newElement = currentAction.setupElements.Find(i => i.name == name);

				if (newElement != null)
				{
					newElement.gameObject.SetActive(true);

					// Elements tagged Blood or BloodSlow also send a FadeScreen message with a
					// different effect name to the action camera's object.
					if (newElement.tag == "Blood")
					{
						actionCamera.gameObject.SendMessage("FadeScreen", "BloodSplatter");
					}
					else if (newElement.tag == "BloodSlow")
					{
						actionCamera.gameObject.SendMessage("FadeScreen", "BloodSplatter2");
					}
				}
			}
		}

		public void DisableElement(string element)
		{
			if (currentAction == null)
			{
				return;
			}

			string[] split = element.Split(new char[] { ',' });

			foreach (string name in split)
			{
				ActionElement newElement = currentAction.setupElements.Find(i => i.name == name);

				if (newElement != null)
				{
					newElement.gameObject.SetActive(false);

					// Only the Blood tag triggers a fade when an element is hidden; BloodSlow does
					// not.
					if (newElement.tag == "Blood")
					{
						actionCamera.gameObject.SendMessage("FadeScreen", "BloodSplatter");
					}
				}
			}
		}

		public void EnableElements(string tag)
		{
			if (currentAction == null)
			{
				return;
			}

			// Matches elements by tag, not by name, and shows every match.
			List<ActionElement> newElements = currentAction.setupElements.FindAll(i => i.tag == tag);

			if (newElements != null && newElements.Count > 0)
			{
				foreach (ActionElement element in newElements)
				{
					element.gameObject.SetActive(true);
				}
			}
		}

		public void DisableElements(string tag)
		{
			if (currentAction == null)
			{
				return;
			}

			List<ActionElement> newElements = currentAction.setupElements.FindAll(i => i.tag == tag);

			if (newElements != null && newElements.Count > 0)
			{
				foreach (ActionElement element in newElements)
				{
					element.gameObject.SetActive(false);
				}
			}
		}
		#endregion
	}
}
