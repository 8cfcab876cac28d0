/*
 * Refers to another game data entry by its prefab name, with nothing else.
 */
namespace JALNERO.Core.Data
{
	using JALNERO.Core.Attributes;

	[JSONOutputSkip("prefabName", "displayName", "tradeCost")]
	public class GameDataTechUnlockReference : GameData
	{
		public string gameDataPrefabName;
	}
}
