/*
 * Scales this object's transform between startSize and endSize with LeanTween, as one of the
 * IGBAnimation effects. By default it grows from zero to full size. Play and PlayBackwards mirror
 * each other, and Cancel stops any running scale tween without its completion callback.
 */
using UnityEngine;

namespace JALNERO.UI.Animation
{
	public class ScaleChange:MonoBehaviour, IGBAnimation
	{
		public float timeTaken = 0.3f;
		public Vector3 startSize = Vector3.zero;
		public Vector3 endSize = Vector3.one;

		public float startDelay;
		public bool setInactiveAtEnd;

		private LTDescr delayTweenId;
		private LTDescr scaleTweenId;

		public void StartState()
		{
			transform.localScale = startSize;
		}

		public void EndState()
		{
			transform.localScale = endSize;
		}

		public void OnDisable()
		{
		}

		public void Cancel()
		{
			if (delayTweenId != null && LeanTween.isTweening(delayTweenId.id))
			{
				LeanTween.cancel(delayTweenId.id, false);
			}
			if (scaleTweenId != null && LeanTween.isTweening(scaleTweenId.id))
			{
				LeanTween.cancel(scaleTweenId.id, false);
			}
		}

		public void Play()
		{
			StartState();
				// Below LeanTween's tween limit the scale is animated. At the limit it jumps to
				// endSize and deactivates at once if asked, so callers still see the final state.
				if (LeanTween.tweensRunning < LeanTween.maxSimulataneousTweens)
				{
					scaleTweenId = LeanTween.scale(gameObject, endSize, timeTaken).setOnComplete(() =>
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
				scaleTweenId = LeanTween.scale(gameObject, startSize, timeTaken);
			}
			else
			{
				StartState();
			}
		}
	}
}
