/*
 * Each frame, sets a lens flare's brightness inversely to the camera's distance and disables the
 * flare below 0.01. For example, a base brightness of 1 at 2800 units gives 0.5.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Color = UnityEngine.Color;

namespace JALNERO.FX
{
	class HyperspaceFlash : MonoBehaviour
	{
		public LensFlare lensFlare;
		private float nominalDistance = 1400;
		public float baseBrightness;

		private void Update()
		{
			float b = 0;

			b = baseBrightness * (nominalDistance / Vector3.Distance(Camera.main.transform.position,this.gameObject.transform.position));
			if (b < 0.01)
				lensFlare.enabled = false;
			else
			{
				lensFlare.enabled = true;
			}
			lensFlare.brightness = b;
		}
	}
}
