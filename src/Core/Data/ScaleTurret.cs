/*
 * Five turret scale factors: hull, damage, reload time, rate of fire and turn rate.
 */
namespace JALNERO.Core.Data
{
	using UnityEngine;
	public class ScaleTurret : GameData
	{
		public float hullScale;
		public float damageScale;
		public float reloadTimeScale;
		public float rateOfFireScale;
		public float turnRateScale;
	}
}
