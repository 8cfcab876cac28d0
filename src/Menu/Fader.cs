/*
 * Fades a black full-screen image in and out with a Glide tweener. Awake and OnEnable set the
 * image opaque, or transparent when no initial fade is wanted. Update then starts a fade-in once
 * startDelay has passed since Awake and advances the tweener with unscaled delta time, so fades
 * run while the game is paused. fadeOut blocks clicks, tweens to opaque, waits a further 0.05 s
 * and then calls its callback.
 */
using UnityEngine;
using UnityEngine.UI;
using GlideUtils;
using Glide;
using System;

namespace JALNERO.Menu
{
	public class Fader : MonoBehaviour
	{
		public Image fadeImage;

		public float startDelay = 1.0f;
		public bool doInitialFadeIn = true;

		public float fadeTime = 1.0f;

		private float created;
		private bool firstFadeInStarted;

		public Tweener tweener;

		void Awake()
		{
			// created is set only in Awake, so re-enabling later measures the delay from the
			// original Awake.
			created = Time.time;
			initialFadeIn();
		}

		private void OnEnable()
		{
			initialFadeIn();
		}

		private void initialFadeIn()
		{
			if (!doInitialFadeIn) {
				firstFadeInStarted = true;
				fadeImage.color = new Color(0, 0, 0, 0);
				return;
			}
            
			firstFadeInStarted = false;
			fadeImage.color = new Color(0, 0, 0, 1);
		}

		private Tweener getTweener()
		{
			if (tweener == null)
				tweener = new Tweener();
			return tweener;
		}

		void Update()
		{
			if (!firstFadeInStarted && created + startDelay < Time.time)
			{
				fadeIn();
				firstFadeInStarted = true;
			}
            
			// Uses unscaled delta time so fades still progress when the time scale is zero.
			getTweener().Update(Time.unscaledDeltaTime);
			getTweener().Resume();
		}

		public void fadeIn()
		{
			var targetColor = new Color(0, 0, 0, 1);
			fadeImage.color = targetColor;
			targetColor.a = 0;
			// Cancelling first stops a running fade from fighting the new one over the image
			// colour.
			getTweener().Cancel();
			GlideColor.TweenColor(getTweener(), fadeImage, "color", targetColor, fadeTime, 0);
			// Once fading in, the image stops catching raycasts so the UI beneath it can be
			// clicked.
			fadeImage.raycastTarget = false;
		}
		
		public void fadeOut(System.Action callback = null)
		{
			var targetColor = new Color(0, 0, 0, 0);
			fadeImage.color = targetColor;
			targetColor.a = 1;
			getTweener().Cancel();
			GlideColor.TweenColor(getTweener(), fadeImage, "color", targetColor, fadeTime, 0).OnComplete(() =>
			{
				// Waits briefly at full black before the callback so the last opaque frame is
				// drawn.
				getTweener().Timer(0.05f, 0).OnComplete(() =>
				{
					if (callback != null)
						callback();
				});
			});
			// While fading out, the image catches raycasts, which blocks clicks on the UI beneath
			// it.
			fadeImage.raycastTarget = true;
		}
	}
}
