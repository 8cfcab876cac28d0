/*
 * A faction id paired with an ordered list of path node identifiers.
 */
namespace JALNERO.Core.Data
{
	using JALNERO.Core.Attributes;
	using System.Collections.Generic;

	[JSONOutputSkip("prefabName", "displayName", "tradeCost")]
	public class PathData : GameData
	{
		public int factionId;
		public List<string> pathNodeIdentifiers = new List<string>();
	}
}
