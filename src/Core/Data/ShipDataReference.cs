/*
 * Refers to a ship definition by its prefab name and nothing else.
 */
namespace JALNERO.Core.Data
{
	using JALNERO.Core.Attributes;

	[JSONOutputSkip("prefabName", "displayName", "tradeCost")]
	public class ShipDataReference : GameData
	{
		public string shipDataPrefabName;
	}
}
