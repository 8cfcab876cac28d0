/*
 * Per weight class damage multipliers that default to 1, plus per-ship overrides matched by prefab
 * name. The weight class methods reach a field by lowercasing the enum name. So each WeightClass
 * value needs a float field with exactly that lowercase name, or GetField returns null and the
 * access throws.
 */
namespace JALNERO.Core.Data
{
	using JALNERO.Core.Data.Ship;
	using System.Collections.Generic;

	public class Modifier : GameData
	{
		public static Modifier DefaultModifier = new Modifier();

		public float station = 1f;
		public float carrier = 1f;
		public float cruiser = 1f;
		public float frigate = 1f;
		public float corvette = 1f;
		public float fighter = 1f;
		public float missile = 1f;
		public float projectile = 1f;
		public float turret = 1f;

		public List<VsShipData> vsShipDatas = new List<VsShipData>();

		public float getModifier(WeightClass weightClass)
		{
			return (float)GetType().GetField(weightClass.ToString().ToLower()).GetValue(this);
		}

		/// <summary>
		/// The first vsShipDatas entry whose name matches wins; a null ship or no match gives 1.
		/// </summary>
		public float getModifier(ShipData shipData)
		{
			if(shipData != null)
			{ 
				for (int i = 0; i < vsShipDatas.Count; i++)
				{
					if(vsShipDatas[i].shipPrefabName == shipData.getPrefabName())
					{
						return vsShipDatas[i].value;
					}
				}
			}
			return 1f;
		}

		public void setModifier(WeightClass weightClass, float value)
		{
			GetType().GetField(weightClass.ToString().ToLower()).SetValue(this, value);
		}

		/// <summary>
		/// Keeps the classes whose multiplier is at least threshold. With the default of 0, a
		/// fighter value of -1 would be dropped while 0 and above are kept.
		/// </summary>
		public Dictionary<WeightClass, float> getModifierList(float threshold = 0f)
		{
			Dictionary<WeightClass, float> toReturn = new Dictionary<WeightClass, float>();
			foreach (WeightClass value in System.Enum.GetValues(typeof(WeightClass)))
			{
				float v = (float)GetType().GetField(value.ToString().ToLower()).GetValue(this);
				if (v >= threshold)
				{
					toReturn.Add(value, v);
				}
			}
			return toReturn;
		}

		public class VsShipData : GameData
		{
			public string shipPrefabName = "";
			public float value = 1f;
		}
	}
}
