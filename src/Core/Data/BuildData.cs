/*
 * Holds a build's rate multiplier, weight class and off-map flag.
 */
using UnityEngine;

namespace JALNERO.Core.Data
{
	public class BuildData: GameData
	{
		public float buildRateMultiplier;
		public WeightClass weightClass;
		public bool offMap;
	}
}
