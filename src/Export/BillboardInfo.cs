using System;
using UnityEngine;

namespace JALNERO.Export
{
    // COMPONENTS

	/// <summary>
	/// Generic component used for simple billboards oriented to camera
	/// </summary>
	[Serializable]
	public class BillboardInfo
	{
		/// <summary>
		/// Plain serializable data; the defaults are what an unset prefab gets.
		/// </summary>
		public float scale = 50f;
		public bool useBillboard = true;
		public float zOffsetRange = 400f;
		public float alphaRate = 0.1f;
		public float zOffset = 0;
		
		public float flareNominalDistance = 50f;
		public LensFlare lensFlare;
		/// <summary>
		/// When true, the flare follows the billboard alpha and does not use its own value.
		/// </summary>
		public bool setFlareFromAlpha = false;
		public Color color;
	}
}
