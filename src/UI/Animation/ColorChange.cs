/*
 * Fades an Image between startColor and endColor with LeanTween, as one of the IGBAnimation
 * effects. Play snaps to the start colour and tweens to the end colour, and can deactivate the
 * object when done. PlayBackwards does the reverse and never deactivates. When LeanTween already
 * runs its maximum number of tweens, both jump straight to the final colour instead.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Animation
{
	public class ColorChange:MonoBehaviour, IGBAnimation
	{
		public float timeTaken = 0.3f;
		public Color startColor = Color.white;
		public Color endColor = new Color(0f, 0f, 0f, 0f);

		public float startDelay;
		public Image image;
		public bool setInactiveAtEnd;

		private LTDescr delayTweenId;
		private LTDescr colorTweenId;

		public void StartState()
		{
			image.color = startColor;
		}

		public void EndState()
		{
			image.color = endColor;
		}

		public void OnDisable()
		{
		}

		public void Cancel()
		{
			// Passing false to cancel stops the tween without running its completion callback, so
			// a cancelled Play does not deactivate the object.
			if (delayTweenId != null && LeanTween.isTweening(delayTweenId.id))
			{
				LeanTween.cancel(delayTweenId.id, false);
			}
			if (colorTweenId != null && LeanTween.isTweening(colorTweenId.id))
			{
				LeanTween.cancel(colorTweenId.id, false);
			}
		}

		public void Play()
		{
			StartState();
				if (LeanTween.tweensRunning < LeanTween.maxSimulataneousTweens)
				{
					colorTweenId = LeanTween.color(image.rectTransform, endColor, timeTaken).setOnComplete(() =>
					{
						if (setInactiveAtEnd)
						{
							gameObject.SetActive(false);
						}
					});
				}
				else
				{
					EndState();
					if (setInactiveAtEnd)
					{
						gameObject.SetActive(false);
					}
				}
		}

		public void PlayBackwards()
		{
			EndState();
			if (LeanTween.tweensRunning < LeanTween.maxSimulataneousTweens)
			{
				colorTweenId = LeanTween.color(image.rectTransform, startColor, timeTaken);
			}
			else
			{
				StartState();
			}
		}
	}
}
