/*
 * Location effect definitions, loaded from json files into a static registry keyed by prefab name.
 */
namespace JALNERO.Core.Data
{
	using JALNERO.Core.Attributes;
	using System.Collections.Generic;
	using UnityEngine;
	public class LocationEffect : GameDataGlobal
	{
		public static string extension = "json";

		/// <summary>
		/// Dictionary.Add throws on a repeated prefabName, so calling init twice, or loading two
		/// files with the same name, fails.
		/// </summary>
		public static void init()
		{
			foreach(LocationEffect item in loadAll<LocationEffect>(null, extension))
			{
				list.Add(item.prefabName, item);
			}
		}

		public StrategicEffect strategicEffect = new StrategicEffect();

		[LocalizedTextField]
		public string description = "";

		public float frequency = 0.1f;
		
		public List<string> requiredStations = new List<string>();
		
		public Color bgColor;

		public static Dictionary<string, LocationEffect> list = new Dictionary<string, LocationEffect>();

	}
}
