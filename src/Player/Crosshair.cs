/*
 * Base for weapon crosshairs. It holds the active flag, the target transparency and the current
 * accuracy, which subclasses read each Update to fade and resize their images. Start disables the
 * crosshair, so it begins hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Metro2.Player
{
	public class Crosshair : MonoBehaviour
	{
		#region Public Properties
		public bool isActive { get; protected set; }
		#endregion
		
		#region Serialize Fields
		[SerializeField, Range(0f, 1f)] protected float transparency = 0.8f;
		#endregion
		
		#region Protected Fields
		protected float desiredTransparency;
		protected float currentAccuracy;
		#endregion
		
		#region Unity Callback Methods
		protected virtual void Start()
		{
			DisableCrosshair();
		}

		protected virtual void Update()
		{
			
		}
		#endregion

		#region Public Methods
		public virtual void EnableCrosshair()
		{
			// With a gamepad, the target alpha is 0, so the crosshair is invisible but still
			// counts as active.
			if (Controller.ControllerHandler.instance.currentController == Controller.ControllerType.Gamepad)
			{
				desiredTransparency = 0f;
			}
			else
			{
				desiredTransparency = transparency;
			}
			
			isActive = true;

			// Hiding the HUD overrides the chosen transparency after the fact.
			if (GlobalEventsAndFlags.instance.hideHUD)
			{
				desiredTransparency = 0f;
			}
		}
		
		public virtual void DisableCrosshair()
		{
			desiredTransparency = 0f;
			isActive = false;
		}
		
		/// <summary>
		/// Only stored here; subclasses read it every frame, and a higher value draws a tighter
		/// crosshair.
		/// </summary>
		public void SetAccuracy(float accuracy)
		{
			currentAccuracy = accuracy;
		}
		#endregion
	}
}
