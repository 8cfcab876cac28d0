/*
 * Holds one shipyard build order: ship prefab name, loadout name, preset data and the turn the
 * current unit started. The State reference is private, so an order restored from saved data needs
 * hydrate before resetTurnStart can read the turn.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.GameState.Stock
{
    [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
    public class StockBuildOrder : GameData
    {
        public string buildItemPrefabName = "";
        public string loadoutRefName = "";
        public ShipPresetData shipPresetData;
        public int currentBuildStartedTurn;
        private State state;

        public StockBuildOrder(string itemPrefabName, string loadoutRefName, ShipPresetData presetDataCopy, State state)
        {
            this.buildItemPrefabName = itemPrefabName;
            this.loadoutRefName = loadoutRefName;
            this.state = state;
            this.shipPresetData = presetDataCopy;
            // An empty prefab name skips reading state.turn, so an order of that kind, which
            // configureFromState treats as no order, can be created without a state.
            if (itemPrefabName != "")
            {
                this.resetTurnStart();
            }
        }

        public void hydrate(State state)
        {
            this.state = state;
        }

        public void resetTurnStart()
        {
            this.currentBuildStartedTurn = this.state.turn;
        }

        public ShipData getBuildShipData()
        {
            return GameDataGlobal.find<ShipData>(this.buildItemPrefabName);
        }

        public ShipPresetData getShipPresetData()
        {
            return this.shipPresetData;
        }
    }
}
