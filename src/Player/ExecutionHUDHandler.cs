/*
 * Shows a timed execution prompt over an enemy the player is looking at and starts the execution
 * when the player swipes in the prompted direction. Each Update raycasts from the player camera.
 * If the enemy is within its execution distance band, has executions available, input and enemy
 * aggro are on and both cooldowns have passed, PopupExecution picks a random direction and
 * subscribes StartExecution to that ControllerHandler event. Otherwise ClearExecution removes the
 * prompt and the subscription. UpdateHUD fades the four arrow images toward target alphas and
 * shows the hud object while any arrow is visible. GlobalEventsAndFlags.ExecutionHUDEnabled is set
 * to true at once, but set back to false only in LateUpdate from nextExecutionHUDState.
 */
using Metro2.Controller;
using Metro2.Enemies;
using UnityEngine;
using UnityEngine.UI;

namespace Metro2.Player
{
	public enum ExecutionSwipeDirection
	{
		Up,
		Down,
		Left,
		Right
	}

	public class ExecutionHUDHandler : MonoBehaviour
	{
		/// <summary>
		/// Layers the look raycast can hit; the first hit decides which enemy is considered.
		/// </summary>
		[SerializeField]
		private LayerMask layermask;

		[SerializeField]
		private Color deniedColor;

		[SerializeField]
		private Color acceptColor;

		[SerializeField]
		private Image touchSwipeUp;

		[SerializeField]
		private Image touchSwipeDown;

		[SerializeField]
		private Image touchSwipeLeft;

		[SerializeField]
		private Image touchSwipeRight;

		[SerializeField]
		private Image contSwipeUp;

		[SerializeField]
		private Image contSwipeDown;

		[SerializeField]
		private Image contSwipeLeft;

		[SerializeField]
		private Image contSwipeRight;

		/// <summary>
		/// Target alpha of the prompted arrow while the prompt is up.
		/// </summary>
		[SerializeField]
		private float hudAlpha = 0.5f;

		[SerializeField]
		private float executionCooldown = 20f;

		/// <summary>
		/// Direction chosen by PopupExecution, kept so the same ControllerHandler event is
		/// unsubscribed later.
		/// </summary>
		private ExecutionSwipeDirection swipeDirection;

		private Enemy enemy;

		private Camera cam;

		/// <summary>
		/// Set to five seconds after an execution; Update shows no prompt until Time.time passes
		/// it.
		/// </summary>
		private float cooldownTimer;

		/// <summary>
		/// Set to executionCooldown seconds after an execution; while it is in the future,
		/// CheckExecutionAvailability refuses every enemy.
		/// </summary>
		private float executionCooldownTimer;

		/// <summary>
		/// Points at either the touch or the controller image, as chosen by ControllerChanged.
		/// </summary>
		private Image swipeUp;

		private Image swipeDown;

		private Image swipeLeft;

		private Image swipeRight;

		/// <summary>
		/// Target alphas that UpdateHUD fades each arrow image toward.
		/// </summary>
		private float swipeUpAlpha;

		private float swipeDownAlpha;

		private float swipeLeftAlpha;

		private float swipeRightAlpha;

		public GameObject hud;

		/// <summary>
		/// Value written to ExecutionHUDEnabled in LateUpdate, so turning the flag off lands at the
		/// end of the frame.
		/// </summary>
		private bool nextExecutionHUDState;

		private void Start()
		{
			cam = LevelManager.instance.player.GetComponentInChildren<Camera>();
			// Must run before the lines below, because it assigns the swipe fields they use.
			ControllerChanged(null, null);
			ControllerHandler.instance.OnControllerChanged += ControllerChanged;
			swipeUp.color = new Color(swipeUp.color.r, swipeUp.color.g, swipeUp.color.b, 0f);
			swipeDown.color = new Color(swipeDown.color.r, swipeDown.color.g, swipeDown.color.b, 0f);
			swipeLeft.color = new Color(swipeLeft.color.r, swipeLeft.color.g, swipeLeft.color.b, 0f);
			swipeRight.color = new Color(swipeRight.color.r, swipeRight.color.g, swipeRight.color.b, 0f);
			swipeUp.enabled = false;
			swipeDown.enabled = false;
			swipeLeft.enabled = false;
			swipeRight.enabled = false;
			swipeUpAlpha = 0f;
			swipeDownAlpha = 0f;
			swipeLeftAlpha = 0f;
			swipeRightAlpha = 0f;
			// Tints all arrows with the denied colour while keeping each image's own alpha.
			ChangeColor(deniedColor);
		}

		/// <summary>
		/// Points the four swipe fields at either the touch or the controller images. All eight
		/// images are disabled and the new set starts transparent, so UpdateHUD fades it back in
		/// to the current target alphas.
		/// </summary>
		private void ControllerChanged(object sender, System.EventArgs e)
		{
			if (ControllerHandler.instance.currentController == ControllerType.Touch)
			{
				touchSwipeUp.enabled = false;
				contSwipeUp.enabled = false;
				swipeUp = touchSwipeUp;
				swipeUp.color = new Color(swipeUp.color.r, swipeUp.color.g, swipeUp.color.b, 0f);
				touchSwipeDown.enabled = false;
				contSwipeDown.enabled = false;
				swipeDown = touchSwipeDown;
				swipeDown.color = new Color(swipeDown.color.r, swipeDown.color.g, swipeDown.color.b, 0f);
				touchSwipeLeft.enabled = false;
				contSwipeLeft.enabled = false;
				swipeLeft = touchSwipeLeft;
				swipeLeft.color = new Color(swipeLeft.color.r, swipeLeft.color.g, swipeLeft.color.b, 0f);
				touchSwipeRight.enabled = false;
				contSwipeRight.enabled = false;
				swipeRight = touchSwipeRight;
				swipeRight.color = new Color(swipeRight.color.r, swipeRight.color.g, swipeRight.color.b, 0f);
			}
			else
			{
				contSwipeUp.enabled = false;
				touchSwipeUp.enabled = false;
				swipeUp = contSwipeUp;
				swipeUp.color = new Color(swipeUp.color.r, swipeUp.color.g, swipeUp.color.b, 0f);
				contSwipeDown.enabled = false;
				touchSwipeDown.enabled = false;
				swipeDown = contSwipeDown;
				swipeDown.color = new Color(swipeDown.color.r, swipeDown.color.g, swipeDown.color.b, 0f);
				contSwipeLeft.enabled = false;
				touchSwipeLeft.enabled = false;
				swipeLeft = contSwipeLeft;
				swipeLeft.color = new Color(swipeLeft.color.r, swipeLeft.color.g, swipeLeft.color.b, 0f);
				contSwipeRight.enabled = false;
				touchSwipeRight.enabled = false;
				swipeRight = contSwipeRight;
				swipeRight.color = new Color(swipeRight.color.r, swipeRight.color.g, swipeRight.color.b, 0f);
			}
		}

		private void Update()
		{
			// The && chain stops at the first false, so CheckLookDirection has set enemy before
			// CheckExecutionAvailability reads it. ClearExecution runs on every other frame but
			// does work only while the flag is on.
			if (GlobalEventsAndFlags.instance.InputEnabled && CheckLookDirection() && CheckExecutionAvailability() && GlobalEventsAndFlags.instance.EnemyAgroEnabled && cooldownTimer < Time.time)
			{
				PopupExecution();
			}
			else
			{
				ClearExecution();
			}
			// The fade runs every frame whatever the prompt state, so arrows keep fading out after
			// the prompt is cleared.
			UpdateHUD();
			UpdateHUDPosition();
		}

		private void LateUpdate()
		{
			// The only place the shared flag goes back to false.
			if (GlobalEventsAndFlags.instance.ExecutionHUDEnabled != nextExecutionHUDState)
			{
				GlobalEventsAndFlags.instance.ExecutionHUDEnabled = nextExecutionHUDState;
			}
		}

		private void UpdateHUDPosition()
		{
			if (hud.activeInHierarchy && !(enemy == null))
			{
				hud.transform.position = enemy.executionHook.position;
				// Facing the camera's forward direction keeps the prompt turned toward the player.
				hud.transform.rotation = Quaternion.LookRotation(cam.transform.forward);
			}
		}

		private bool CheckLookDirection()
		{
			if (cam == null)
			{
				return false;
			}
			Ray ray = new Ray(cam.transform.position, cam.transform.forward);
			RaycastHit hitInfo;
			// Hits up to 100 units away. A hit object with no Enemy in its parents still returns
			// true with enemy null, and CheckExecutionAvailability then rejects it.
			if (Physics.Raycast(ray, out hitInfo, 100f, layermask.value))
			{
				enemy = hitInfo.transform.GetComponentInParent<Enemy>();
				return true;
			}
			return false;
		}

		private bool CheckExecutionAvailability()
		{
			if (executionCooldownTimer > Time.time || GlobalEventsAndFlags.instance.comfortMode)
			{
				return false;
			}
			// executionRange.x is the minimum and y the maximum camera distance: with (1, 3), 2.5
			// passes while 0.5 and 3.5 fail.
			if (enemy == null || Vector3.Distance(enemy.transform.position, cam.transform.position) > enemy.executionRange.y || Vector3.Distance(enemy.transform.position, cam.transform.position) < enemy.executionRange.x)
			{
				return false;
			}
			EnemyDamageModel damageModel = enemy.GetComponent<EnemyDamageModel>();
			if (damageModel != null && damageModel.GetAvailableExecutions().Count > 0)
			{
				return true;
			}
			return false;
		}

		private void PopupExecution()
		{
			// Returning while the prompt is up keeps one direction and one subscription per
			// prompt.
			if (GlobalEventsAndFlags.instance.ExecutionHUDEnabled)
			{
				return;
			}
			GlobalEventsAndFlags.instance.ExecutionHUDEnabled = true;
			nextExecutionHUDState = true;
			ChangeColor(deniedColor);
			swipeUpAlpha = 0f;
			swipeDownAlpha = 0f;
			swipeLeftAlpha = 0f;
			swipeRightAlpha = 0f;
			// The integer Random.Range excludes 4, giving one of the four directions with equal
			// chance.
			switch (Random.Range(0, 4))
			{
			case 0:
				swipeDirection = ExecutionSwipeDirection.Up;
				swipeUpAlpha = hudAlpha;
				ControllerHandler.instance.Up += StartExecution;
				break;
			case 1:
				swipeDirection = ExecutionSwipeDirection.Down;
				swipeDownAlpha = hudAlpha;
				ControllerHandler.instance.Down += StartExecution;
				break;
			case 2:
				swipeDirection = ExecutionSwipeDirection.Left;
				swipeLeftAlpha = hudAlpha;
				ControllerHandler.instance.Left += StartExecution;
				break;
			case 3:
				swipeDirection = ExecutionSwipeDirection.Right;
				swipeRightAlpha = hudAlpha;
				ControllerHandler.instance.Right += StartExecution;
				break;
			}
			// With the HUD hidden the arrow stays invisible, but the direction event is still
			// subscribed, so the swipe still works.
			if (GlobalEventsAndFlags.instance.hideHUD)
			{
				swipeUpAlpha = 0f;
				swipeDownAlpha = 0f;
				swipeLeftAlpha = 0f;
				swipeRightAlpha = 0f;
			}
		}

		private void ClearExecution()
		{
			if (GlobalEventsAndFlags.instance.ExecutionHUDEnabled)
			{
				nextExecutionHUDState = false;
				enemy = null;
				swipeUpAlpha = 0f;
				swipeDownAlpha = 0f;
				swipeLeftAlpha = 0f;
				swipeRightAlpha = 0f;
				// Unsubscribes only the event chosen when the prompt appeared.
				switch (swipeDirection)
				{
				case ExecutionSwipeDirection.Up:
					ControllerHandler.instance.Up -= StartExecution;
					break;
				case ExecutionSwipeDirection.Down:
					ControllerHandler.instance.Down -= StartExecution;
					break;
				case ExecutionSwipeDirection.Left:
					ControllerHandler.instance.Left -= StartExecution;
					break;
				case ExecutionSwipeDirection.Right:
					ControllerHandler.instance.Right -= StartExecution;
					break;
				}
			}
		}

		private void StartExecution(object sender, System.EventArgs e)
		{
			ChangeColor(acceptColor);
			// The short cooldown blocks any new prompt for five seconds; the longer one blocks
			// every enemy for executionCooldown.
			cooldownTimer = Time.time + 5f;
			executionCooldownTimer = Time.time + executionCooldown;
			// Leaves the accept colour on screen for half a second before the arrows start fading
			// out.
			Invoke("ClearAlphaValues", 0.5f);
			// The unsubscribe, the execution and the flag change happen only when an enemy is
			// still targeted.
			if (enemy != null)
			{
				switch (swipeDirection)
				{
				case ExecutionSwipeDirection.Up:
					ControllerHandler.instance.Up -= StartExecution;
					break;
				case ExecutionSwipeDirection.Down:
					ControllerHandler.instance.Down -= StartExecution;
					break;
				case ExecutionSwipeDirection.Left:
					ControllerHandler.instance.Left -= StartExecution;
					break;
				case ExecutionSwipeDirection.Right:
					ControllerHandler.instance.Right -= StartExecution;
					break;
				}
				enemy.Execution();
				nextExecutionHUDState = false;
			}
		}

		private void UpdateHUD()
		{
			if (swipeUp.color.a != swipeUpAlpha)
			{
				swipeUp.enabled = true;
				// Each frame moves the alpha a tenth of a second's share toward the target: at 60
				// fps t is about 0.17, so from 0 toward 0.5 the first frame reaches about 0.08.
				swipeUp.color = Color.Lerp(swipeUp.color, new Color(swipeUp.color.r, swipeUp.color.g, swipeUp.color.b, swipeUpAlpha), Time.deltaTime * 10f);
				// Lerp never reaches zero exactly, so below 0.01 the alpha is snapped to 0 and the
				// image is disabled, which ends the fade.
				if (swipeUpAlpha <= 0f && swipeUp.color.a < 0.01f)
				{
					swipeUp.color = new Color(swipeUp.color.r, swipeUp.color.g, swipeUp.color.b, 0f);
					swipeUp.enabled = false;
				}
			}
			if (swipeDown.color.a != swipeDownAlpha)
			{
				swipeDown.enabled = true;
				swipeDown.color = Color.Lerp(swipeDown.color, new Color(swipeDown.color.r, swipeDown.color.g, swipeDown.color.b, swipeDownAlpha), Time.deltaTime * 10f);
				if (swipeDownAlpha <= 0f && swipeDown.color.a < 0.01f)
				{
					swipeDown.color = new Color(swipeDown.color.r, swipeDown.color.g, swipeDown.color.b, 0f);
					swipeDown.enabled = false;
				}
			}
			if (swipeLeft.color.a != swipeLeftAlpha)
			{
				swipeLeft.enabled = true;
				swipeLeft.color = Color.Lerp(swipeLeft.color, new Color(swipeLeft.color.r, swipeLeft.color.g, swipeLeft.color.b, swipeLeftAlpha), Time.deltaTime * 10f);
				if (swipeLeftAlpha <= 0f && swipeLeft.color.a < 0.01f)
				{
					swipeLeft.color = new Color(swipeLeft.color.r, swipeLeft.color.g, swipeLeft.color.b, 0f);
					swipeLeft.enabled = false;
				}
			}
			if (swipeRight.color.a != swipeRightAlpha)
			{
				swipeRight.enabled = true;
				swipeRight.color = Color.Lerp(swipeRight.color, new Color(swipeRight.color.r, swipeRight.color.g, swipeRight.color.b, swipeRightAlpha), Time.deltaTime * 10f);
				if (swipeRightAlpha <= 0f && swipeRight.color.a < 0.01f)
				{
					swipeRight.color = new Color(swipeRight.color.r, swipeRight.color.g, swipeRight.color.b, 0f);
					swipeRight.enabled = false;
				}
			}
			// The hud object stays active while at least one arrow is visible and is deactivated
			// once all four are disabled.
			if ((swipeLeft.enabled || swipeRight.enabled || swipeUp.enabled || swipeDown.enabled) && !hud.activeInHierarchy)
			{
				hud.SetActive(true);
			}
			else if (!swipeLeft.enabled && !swipeRight.enabled && !swipeUp.enabled && !swipeDown.enabled && hud.activeInHierarchy)
			{
				hud.SetActive(false);
			}
		}

		private void ChangeColor(Color newColor)
		{
			// Only RGB changes; each image keeps its current alpha so fades aren't interrupted.
			swipeUp.color = new Color(newColor.r, newColor.g, newColor.b, swipeUp.color.a);
			swipeDown.color = new Color(newColor.r, newColor.g, newColor.b, swipeDown.color.a);
			swipeLeft.color = new Color(newColor.r, newColor.g, newColor.b, swipeLeft.color.a);
			swipeRight.color = new Color(newColor.r, newColor.g, newColor.b, swipeRight.color.a);
		}

		/// <summary>
		/// Called by name through Invoke from StartExecution.
		/// </summary>
		private void ClearAlphaValues()
		{
			swipeUpAlpha = 0f;
			swipeDownAlpha = 0f;
			swipeLeftAlpha = 0f;
			swipeRightAlpha = 0f;
		}
	}
}
