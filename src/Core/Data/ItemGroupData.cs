/*
 * Describes a group of ship entries a campaign can use, each a ship preset with a count and a
 * faction id. ItemData renders itself as a localized label. getFullList expands the counts into
 * one preset entry per ship.
 */
using System.Collections.Generic;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;

namespace JALNERO.Core.Data
{
    [JSONOutputSkip(new string[]{"prefabName", "tradeCost"})]
    [ExposeInEditor(new string[]{"displayName"})]
    [LocalizeCancel(new string[]{"displayName"})]
    public class ItemGroupData : GameData
    {
        [JSONOutputSkip(new string[]{"prefabName", "displayName", "tradeCost"})]
        public class ItemData : GameData
        {
            public ShipPresetData shipPresetData = new ShipPresetData();
            public int count = 1;
            public int factionId = 0;
            // Returns empty text when no prefab name is set and "Unknown" when no ShipData
            // matches. Otherwise it returns the localized display name, with " x" and the count
            // appended when count exceeds 1, e.g. count 3 gives "<name> x3".
            public override string ToString()
            {
                if (shipPresetData.shipPrefabName == "") {
                    return shipPresetData.shipPrefabName;
                } else {
                    ShipData sd = GameDataGlobal.find<ShipData>(shipPresetData.shipPrefabName);
                    if (sd != null) {
                        if (count > 1) {
                            return Localize.GetText(sd.getTranslationKey("displayName"), sd.displayName) + " x" + count;
                        }
                        return Localize.GetText(sd.getTranslationKey("displayName"), sd.displayName);
                    } else {
                        return "Unknown";
                    }
                }
            }
        }

        public PersistAfterMission persistAfterMission;
        public List<ItemData> items = new List<ItemData>();
        // Defaults to a fresh GUID, so each new group starts with a distinct refName.
        public string refName = System.Guid.NewGuid().ToString();

        // Repeats each item's preset count times, e.g. items A with count 2 and B with count 1
        // give [A, A, B]; an item whose count is 0 or less adds nothing.
        public List<ShipPresetData> getFullList()
        {
            List<ShipPresetData> returnList = new List<ShipPresetData>();
            for (int i = 0; i < items.Count; i++) {
                for (int j = 0; j < items[i].count; j++) {
                    returnList.Add(items[i].shipPresetData);
                }
            }
            return returnList;
        }
    }
}
