/*
 * Space scene definitions, loaded from files with the space extension into a static registry keyed
 * by prefab name; each names a skybox and lists lights.
 */
namespace JALNERO.Core.Data
{
	using System.Collections.Generic;
	using UnityEngine;
	public class SpaceData : GameDataGlobal
	{
		public string skybox;
		public static string extension = "space";

		/// <summary>
		/// Dictionary.Add throws on a repeated prefabName, so init must run once.
		/// </summary>
		public static void init()
		{
			foreach(SpaceData item in loadAll<SpaceData>(null, extension))
			{
				list.Add(item.prefabName, item);
			}
		}
		public class SpaceLight : GameData
		{
			public float x;
			public float y;
			public float z;
			public float r;
			public float g;
			public float b;
			public float intensity;
		}

		public List<SpaceLight> spaceLights = new List<SpaceLight>();

		public static Dictionary<string, SpaceData> list = new Dictionary<string, SpaceData>();

	}
}
