/*
 * Single-image crosshair that grows as accuracy falls. Start records the image's resting width as
 * the minimum size and sets its alpha to the target, which is 0 after base.Start. Each Update sets
 * a square size from accuracy, eases alpha toward desiredTransparency, and deactivates the image
 * once faded out, reactivating it when the target rises above zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Metro2.Player
{
	public class ShotgunCrosshair : Crosshair
	{
		[SerializeField] private RectTransform crosshair;
		[SerializeField] private float maxSize = 100f;
		
		private float size;
		private Image crosshairImg;
		
		protected override void Start()
		{
			base.Start();
			
			// Only the width is read, and each Update sets the height equal to it.
			size = crosshair.sizeDelta.x;
			crosshairImg = crosshair.gameObject.GetComponent<Image>();
			crosshairImg.color = new Color(crosshairImg.color.r, crosshairImg.color.g, crosshairImg.color.b, desiredTransparency);
		}
		
		protected override void Update()
		{
			base.Update();
			
			UpdateCrosshair();
		}
		
		private void UpdateCrosshair()
		{
			// Size = resting width ÷ accuracy, with an accuracy of zero or less treated as 0.01.
			// With width 30, accuracy 0.5 gives 60, and any accuracy above 1 stays at 30.
			float newSize = size * (1f / (currentAccuracy > 0f ? currentAccuracy : 0.01f));

			newSize = Mathf.Clamp(newSize, size, maxSize);

			crosshair.sizeDelta = new Vector2(newSize, newSize);

			crosshairImg.color = Color.Lerp(crosshairImg.color, new Color(crosshairImg.color.r, crosshairImg.color.g, crosshairImg.color.b, desiredTransparency), Time.deltaTime * 5f);

			if (crosshairImg.color.a <= 0.01f && desiredTransparency == 0f)
			{
				if (crosshair.gameObject.activeInHierarchy)
				{
					crosshair.gameObject.SetActive(false);
				}
			}
			else if (!crosshair.gameObject.activeInHierarchy)
			{
				if (desiredTransparency > 0f)
				{
					crosshair.gameObject.SetActive(true);
				}
			}
		}
	}
}
