/*
 * Refers to a faction by its integer id and holds no other data of its own.
 */
namespace JALNERO.Core.Data
{
	using JALNERO.Core.Attributes;

	[JSONOutputSkip("prefabName", "displayName", "tradeCost")]
	public class FactionReference : GameData
	{
		public int factionId;
	}
}
