/*
 * Holds the shipyard's current selection, a hull's ship data and its loadout, and announces each
 * change. Every selectShip overload sets both fields and then fires ShipyardShipSelectionChange,
 * so listeners such as ShipyardController.updateShipView read a matching pair through the getters.
 */
using JALNERO.UI.Interfaces;
using JALNERO.Core;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Data;
using UnityEngine;
using JALNERO.Core.Supervisor;

namespace JALNERO.UI.CampaignManager.Shipyard
{
    public class ShipyardUIService : Service<ShipyardUIService>, IShipSelectController
    {
        private LoadoutData selectedLoadoutData;
        private ShipData selectedShipData;

        public void selectShip(ShipData shipData)
        {
            // Selecting by hull picks the local player's default loadout for that prefab.
            this.selectedLoadoutData = Service<SupervisorService>.GetInstance().match.state.loadoutManager.GetDefaultLoadout(shipData.getPrefabName(), Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction);
            this.selectedShipData = shipData;
            Service<SupervisorService>.GetInstance().events.FireShipyardShipSelectionChange();
        }

        public void selectShip(ShipStock shipStock)
        {
            this.selectedLoadoutData = Service<SupervisorService>.GetInstance().match.state.loadoutManager.GetDefaultLoadout(shipStock.getGameData<ShipData>().getPrefabName(), Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction);
            this.selectedShipData = shipStock.getGameData<ShipData>();
            Service<SupervisorService>.GetInstance().events.FireShipyardShipSelectionChange();
        }

        public void selectShip(LoadoutData loadoutData)
        {
            Debug.Log((object)"Selecting ship...");
            this.selectedLoadoutData = loadoutData;
            // Selecting by loadout looks the hull up in the global game data by the preset's
            // prefab name.
            this.selectedShipData = GameDataGlobal.find<ShipData>(loadoutData.shipPresetData.shipPrefabName);
            Service<SupervisorService>.GetInstance().events.FireShipyardShipSelectionChange();
        }

        public ShipData getSelectedShipData() => this.selectedShipData;

        /// <summary>
        /// Always returns null; this selector holds ship data and designs, not built ships.
        /// </summary>
        public ShipStock getSelectedShip() => (ShipStock) null;

        public LoadoutData getSelectedDesign() => this.selectedLoadoutData;
    }
}
