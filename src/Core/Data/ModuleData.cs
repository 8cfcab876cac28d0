/*
 * Definition of a fittable module, loaded into a static registry keyed by prefab name. It carries
 * a port size and type, power use, a trigger, build data and an ability. The same instances act as
 * attachable items and as tech unlocks. Display name and description are looked up through
 * localization keys built from their field names.
 */
namespace JALNERO.Core.Data
{
    using JALNERO.Core.Attributes;
    using JALNERO.Core.Database.Localization;
    using System.Collections.Generic;
	using UnityEngine;

	public class ModuleData : GameDataLootable, IGameDataAttachable, IGameDataTechUnlock
	{
		public static Dictionary<string, ModuleData> list = new Dictionary<string, ModuleData>();
		public PortModuleTypes moduleType = PortModuleTypes.None;

		public bool tradeable = true;
		public bool canBeRemoved = true;
		public bool canBeFitted = true;

		[LocalizedTextField]
		public string description = "";

		public enum Trigger
		{
			Unset,
			Timer,
			Manual
		}

		public Trigger trigger;

		public PortSizes portSize;

		public float powerRequired;

		public bool station;

		public Sprite icon;

		public List<BuildData> BuildData = new List<BuildData>();

		[StatUnpack]
		public AbilityData ability = new AbilityData();

		/// <summary>
		/// Dictionary.Add throws on a repeated prefabName, so init must run once per load.
		/// </summary>
		public static void init()
		{
			foreach (ModuleData moduleData in loadAll<ModuleData>())
			{
				list.Add(moduleData.prefabName, moduleData);
			}
		}
		
		public PortSizes getPortSize()
		{
			return portSize;
		}

		/// <summary>
		/// Copies the registry values first, then keeps only the tradeable modules, in the
		/// dictionary's enumeration order.
		/// </summary>
		public static List<ModuleData> getTradeableModules()
		{
			List<ModuleData> toReturn = new List<ModuleData>();
			List<ModuleData> tempList = new List<ModuleData>(list.Values);
			for (int i = 0; i < tempList.Count; i++)
			{
				if (tempList[i].tradeable)
				{
					toReturn.Add(tempList[i]);
				}
			}
			return toReturn;
		}

		// IGameDataAttachable
		public string getPrefabName()
		{
			return prefabName;
		}

		public PortModuleTypes getModuleType()
		{
			return moduleType;
		}

		public bool forStation()
		{
			return station;
		}

		public Sprite getIcon()
		{
			return icon;
		}

		/// <summary>
		/// Passes the translation key for displayName along with the raw displayName as the second
		/// argument; getDescription does the same for description.
		/// </summary>
		public string getDisplayName()
		{
			return Localize.GetText(getTranslationKey("displayName"), displayName);
		}

		public bool getVisibleOnTechTree()
		{
			return true;
		}

		public string getDescription()
		{
			return Localize.GetText(getTranslationKey("description"), description);
		}

		// IGameDataTechUnlock
		public int GetReverseEngineeringRequired()
		{
			return 0;
		}
	}
}
