/*
 * Four-line cross crosshair that spreads as accuracy falls. Start takes the resting gap from the
 * up line's distance to the centre, caches the four images, and sets their alpha to the target,
 * which is 0 after base.Start. Each Update moves the lines outward by the computed gap, eases all
 * four alphas toward desiredTransparency, and deactivates the lines once faded out. It reactivates
 * them when the target rises above zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Metro2.Player
{
	public class PistolCrosshair : Crosshair
	{
		[SerializeField] private RectTransform crosshairLineUp;
		[SerializeField] private RectTransform crosshairLineDown;
		[SerializeField] private RectTransform crosshairLineLeft;
		[SerializeField] private RectTransform crosshairLineRight;
		[SerializeField] private float maxSize = 100f;

		private float size;
		private RectTransform rectTransform;
		private Image crosshairLineLeftImg;
		private Image crosshairLineRightImg;
		private Image crosshairLineUpImg;
		private Image crosshairLineDownImg;

		protected override void Start()
		{
			base.Start();

			rectTransform = GetComponent<RectTransform>();
			// Full 2D distance from the up line to the centre. It is used as the minimum gap on
			// all four sides.
			size = Vector2.Distance(crosshairLineUp.anchoredPosition, rectTransform.anchoredPosition);

			crosshairLineLeftImg = crosshairLineLeft.gameObject.GetComponent<Image>();
			crosshairLineRightImg = crosshairLineRight.gameObject.GetComponent<Image>();
			crosshairLineUpImg = crosshairLineUp.gameObject.GetComponent<Image>();
			crosshairLineDownImg = crosshairLineDown.gameObject.GetComponent<Image>();

			crosshairLineLeftImg.color = new Color(crosshairLineLeftImg.color.r, crosshairLineLeftImg.color.g, crosshairLineLeftImg.color.b, desiredTransparency);
			crosshairLineRightImg.color = new Color(crosshairLineRightImg.color.r, crosshairLineRightImg.color.g, crosshairLineRightImg.color.b, desiredTransparency);
			crosshairLineUpImg.color = new Color(crosshairLineUpImg.color.r, crosshairLineUpImg.color.g, crosshairLineUpImg.color.b, desiredTransparency);
			crosshairLineDownImg.color = new Color(crosshairLineDownImg.color.r, crosshairLineDownImg.color.g, crosshairLineDownImg.color.b, desiredTransparency);
		}

		protected override void Update()
		{
			base.Update();

			UpdateCrosshair();
		}

		private void UpdateCrosshair()
		{
			// Gap = size ÷ accuracy, with an accuracy of zero or less treated as 0.01, then
			// clamped. With size 15, accuracy 0.3 gives 50 and accuracy 1 gives 15. Any accuracy
			// below 0.15 hits maxSize 100.
			float newSize = size * (1f / (currentAccuracy > 0f ? currentAccuracy : 0.01f));

			newSize = Mathf.Clamp(newSize, size, maxSize);

			// The vertical lines move only along y and keep their x, and the horizontal lines
			// below move only along x.
			crosshairLineUp.anchoredPosition = new Vector2(crosshairLineUp.anchoredPosition.x, rectTransform.anchoredPosition.y + newSize);
			crosshairLineDown.anchoredPosition = new Vector2(crosshairLineDown.anchoredPosition.x, rectTransform.anchoredPosition.y - newSize);
			crosshairLineLeft.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x - newSize, crosshairLineLeft.anchoredPosition.y);
			crosshairLineRight.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x + newSize, crosshairLineRight.anchoredPosition.y);

			// All four alphas ease by deltaTime × 5 of the remaining difference each frame, so
			// they change together.
			crosshairLineLeftImg.color = Color.Lerp(crosshairLineLeftImg.color, new Color(crosshairLineLeftImg.color.r, crosshairLineLeftImg.color.g, crosshairLineLeftImg.color.b, desiredTransparency), Time.deltaTime * 5f);
			crosshairLineRightImg.color = Color.Lerp(crosshairLineRightImg.color, new Color(crosshairLineRightImg.color.r, crosshairLineRightImg.color.g, crosshairLineRightImg.color.b, desiredTransparency), Time.deltaTime * 5f);
			crosshairLineUpImg.color = Color.Lerp(crosshairLineUpImg.color, new Color(crosshairLineUpImg.color.r, crosshairLineUpImg.color.g, crosshairLineUpImg.color.b, desiredTransparency), Time.deltaTime * 5f);
			crosshairLineDownImg.color = Color.Lerp(crosshairLineDownImg.color, new Color(crosshairLineDownImg.color.r, crosshairLineDownImg.color.g, crosshairLineDownImg.color.b, desiredTransparency), Time.deltaTime * 5f);

			// Only the left line is checked, because all four share the same start alpha, target
			// and rate.
			if (crosshairLineLeftImg.color.a <= 0.01f && desiredTransparency == 0f)
			{
				if (crosshairLineLeft.gameObject.activeInHierarchy)
				{
					crosshairLineLeft.gameObject.SetActive(false);
					crosshairLineRight.gameObject.SetActive(false);
					crosshairLineUp.gameObject.SetActive(false);
					crosshairLineDown.gameObject.SetActive(false);
				}
			}
			else if (!crosshairLineLeft.gameObject.activeInHierarchy)
			{
				// While the target is zero and alpha is still above 0.01, neither branch changes
				// visibility.
				if (desiredTransparency > 0f)
				{
					crosshairLineLeft.gameObject.SetActive(true);
					crosshairLineRight.gameObject.SetActive(true);
					crosshairLineUp.gameObject.SetActive(true);
					crosshairLineDown.gameObject.SetActive(true);
				}
			}
		}
	}
}
