using System;

namespace JALNERO.Export
{
	/// <summary>
	/// Generic component used for flickering a target over time
	/// </summary>
	[Serializable]		
	public class FlickerInfo
	{
		/// <summary>
		/// Flicker is meant to swing between flickerMin and flickerMax, so keep min no higher than
		/// max.
		/// </summary>
		public float flickerMax = 1f;
		public float flickerMin = 0.75f;
		public float flickerRate = 0.1f;
		public float flickerStart = 1f;
		public float sharedAlphaRate = 0.1f;
	}
}
