/*
 * Saved state of one fleet: name, current and previous location, faction, AI and retreat flags,
 * rally point and station markers, list display flags and a PathData.
 */
namespace JALNERO.Core.Data
{
	using JALNERO.Core.Attributes;

	[JSONOutputSkip("prefabName", "displayName", "tradeCost")]
	public class StarFleetData : GameData
	{
		public string name = "New fleet";

		public bool showInList = true;

		public string refName = "";

		public string location = "";
		public string previousLocation = "";
		public int factionId;
		public bool isStationFleet;

		public bool ai_aggressive = false;
		public bool ai_stationGuard = false;
		public bool retreating = false;
		public bool isRallyPointFleet = false;




		public bool expanded = true;
		public PathData pathData = new PathData();
	}
}
