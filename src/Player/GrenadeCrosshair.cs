/*
 * Two horizontal lines that spread apart as accuracy falls. Start records the resting gap between
 * the left line and the centre and sets both lines' alpha to the target, which base.Start has just
 * set to 0. Each Update places the lines at the computed gap, eases their alpha toward
 * desiredTransparency, and deactivates them once faded out. It reactivates them when the target
 * rises above zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Metro2.Player
{
	public class GrenadeCrosshair : Crosshair
	{
		[SerializeField] private RectTransform crosshairLineLeft;
		[SerializeField] private RectTransform crosshairLineRight;
		[SerializeField] private float maxSize = 100f;

		private float size;
		private RectTransform rectTransform;
		private Image crosshairLineLeftImg;
		private Image crosshairLineRightImg;
		
		protected override void Start()
		{
			base.Start();

			rectTransform = GetComponent<RectTransform>();
			// Full 2D distance from the left line to the centre, used as the minimum gap.
			size = Vector2.Distance(crosshairLineLeft.anchoredPosition, rectTransform.anchoredPosition);

			crosshairLineLeftImg = crosshairLineLeft.gameObject.GetComponent<Image>();
			crosshairLineRightImg = crosshairLineRight.gameObject.GetComponent<Image>();

			crosshairLineLeftImg.color = new Color(crosshairLineLeftImg.color.r, crosshairLineLeftImg.color.g, crosshairLineLeftImg.color.b, desiredTransparency);
			crosshairLineRightImg.color = new Color(crosshairLineRightImg.color.r, crosshairLineRightImg.color.g, crosshairLineRightImg.color.b, desiredTransparency);
		}
		
		protected override void Update()
		{
			base.Update();
			
			UpdateCrosshair();
		}
		
		private void UpdateCrosshair()
		{
			// The gap is size divided by accuracy, with an accuracy of zero or less treated as
			// 0.01. With size 20: accuracy 0.5 gives 40, accuracy 2 gives 10, raised by the clamp
			// to 20, and accuracy 0 gives 2000, capped at maxSize 100.
			float newSize = size * (1f / (currentAccuracy > 0f ? currentAccuracy : 0.01f));

			newSize = Mathf.Clamp(newSize, size, maxSize);

			crosshairLineLeft.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x - newSize, crosshairLineLeft.anchoredPosition.y);
			crosshairLineRight.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x + newSize, crosshairLineRight.anchoredPosition.y);

			// Exponential fade: each frame covers deltaTime × 5 of the remaining distance, about
			// 8% per frame at 60 fps.
			crosshairLineLeftImg.color = Color.Lerp(crosshairLineLeftImg.color, new Color(crosshairLineLeftImg.color.r, crosshairLineLeftImg.color.g, crosshairLineLeftImg.color.b, desiredTransparency), Time.deltaTime * 5f);
			crosshairLineRightImg.color = Color.Lerp(crosshairLineRightImg.color, new Color(crosshairLineRightImg.color.r, crosshairLineRightImg.color.g, crosshairLineRightImg.color.b, desiredTransparency), Time.deltaTime * 5f);

			// Only the left line's alpha is checked, because both lines start at the same alpha
			// and fade at the same rate.
			if (crosshairLineLeftImg.color.a <= 0.01f && desiredTransparency == 0f)
			{
				if (crosshairLineLeft.gameObject.activeInHierarchy)
				{
					crosshairLineLeft.gameObject.SetActive(false);
					crosshairLineRight.gameObject.SetActive(false);
				}
			}
			else if (!crosshairLineLeft.gameObject.activeInHierarchy)
			{
				// A line that is hidden comes back only when the target alpha is above zero.
				if (desiredTransparency > 0f)
				{
					crosshairLineLeft.gameObject.SetActive(true);
					crosshairLineRight.gameObject.SetActive(true);
				}
			}
		}
	}
}
