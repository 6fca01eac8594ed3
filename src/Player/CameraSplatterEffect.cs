/*
 * When enabled, and unless graphics quality is Low, rolls against chance and after delay seconds
 * fades the main camera's screen overlay with effectName, but only if the camera is within
 * distance of this object.
 */
using UnityEngine;

namespace Metro2.Player
{
	public class CameraSplatterEffect : MonoBehaviour
	{

		[SerializeField] private float distance;
		[SerializeField] private float chance;
		[SerializeField] private string effectName;
		[SerializeField] private float delay;

		void OnEnable()
		{
			if (GraphicsQualityControl.instance.Quality == GraphicsQuality.Low)
			{
				return;
			}

			// chance is a percentage compared against an integer from 0 to 99. A chance of 25 lets
			// the values 0 to 25 through, 26 out of 100.
			if (Random.Range(0, 100) > chance)
			{
				return;
			}

			Invoke("CreateSplatter", delay);
		}

		void CreateSplatter()
		{
			Camera cam = Camera.main;

			if (cam == null)
			{
				return;
			}
			
			// The distance is measured when the delayed call runs, not at enable time.
			if (Vector3.Distance(cam.transform.position, transform.position) <= distance)
			{
				ScreenOverlayHandler screenOverlay = cam.GetComponent<ScreenOverlayHandler>();
				
				if (screenOverlay != null)
				{
					screenOverlay.FadeScreen(effectName);
				}
			}
		}
	}
}
