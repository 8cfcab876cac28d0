/*
 * Applies purchases against a shared State: buying a finished ship into a fleet, paying for and
 * queuing a shipyard build, and creating a turret or module stock item and fitting it to a ship's
 * port. Charges are made by passing a negative amount to the faction's funds.
 */
using JALNERO.Core.Supervisor;
using JALNERO.Core.GameState;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Starmap;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock.Interfaces;
using UnityEngine;
namespace JALNERO.Core.Database.Stock.Manager
{
	public class Transactions
	{
		State state;
		public Transactions(State state){
			this.state = state;
		}

		//For a carrier buying a ship to build from its bay
		public void doShipPurchase(ShipData item, Faction f, StarSystem location, StarFleet targetFleet = null){	
			// The ship is created and set active before payment, and the full tradeCost is charged
			// with no multiplier.
			ShipStock newShip = new ShipStock(item.prefabName, f, location, state);
			newShip.setStatus(StockItemStatus.Active);
			state.factionStates.addToFunds(f.factionId, 0 - item.tradeCost);
			// Without a target fleet, the ship joins the faction's active fleet at this location.
			if(targetFleet == null){
				location.GetFleet(f, StockItemStatus.Active).Add(newShip);
			}else{
				targetFleet.Add(newShip);
			}
			
		}

		public void doShipBuild(ShipData itemToBuild, LoadoutData loadout, IShipyard shipyard, int count, bool includeLoadoutCost){	//Clicked on a new ship
			// Cost is either the loadout preset cost or the hull tradeCost, times count; e.g.
			// tradeCost 200 and count 3 deduct 600 from the shipyard faction's funds.
			int totalCost;
			if(includeLoadoutCost){
				totalCost = state.loadoutManager.GetPresetCost(loadout.shipPresetData) * count;
			}else{
				totalCost = itemToBuild.tradeCost * count;
			}
			state.factionStates.addToFunds(shipyard.getFaction().factionId, 0 - totalCost);
			
			// The order is placed after funds are taken, and then the build-start event fires for
			// this shipyard.
			shipyard.setBuildOrder(itemToBuild.prefabName, loadout, count);
			Debug.Log("Firing shipyard build start");
			SupervisorService.GetInstance().events.FireShipyardBuildStart(shipyard);
		}

		public StockItemAttachable doAttachablePurchase(IGameDataAttachable itemData, ShipStock target, int portNumber, bool charge = true, float costMultiplier = 1){	//Store a module or turret into a carried ship
			//This function is used in ship loadouts for tactical and starmap, so it needs to not charge anything
			StockItemAttachable item;
			// Branching uses the exact runtime type: only TurretData itself takes the turret path,
			// and any other type is cast to ModuleData. A null item charges 0 and leaves the
			// returned item null.
			if(itemData == null){ 
				if(charge){
					int cost = 0;
					state.factionStates.addToFunds(target.getFaction().factionId, 0 - cost);
				}
				item = null;
			}else if(itemData.GetType() == typeof(TurretData)){
				if(charge){
					// Cost is tradeCost times costMultiplier, rounded to the nearest int; e.g. 150
					// at 0.5 costs 75.
					int cost = Mathf.RoundToInt(((TurretData)itemData).tradeCost * costMultiplier);
					state.factionStates.addToFunds(target.getFaction().factionId, 0 - cost);
				}
				item = new TurretStock(((TurretData)itemData).prefabName, target.getFaction(), state);
				item.setStatus(StockItemStatus.Storage);
			}else{
				if(charge){
					int cost = Mathf.RoundToInt(((ModuleData)itemData).tradeCost * costMultiplier);
					state.factionStates.addToFunds(target.getFaction().factionId, 0 - cost);
				}
				item = new ModuleStock(((ModuleData)itemData).prefabName, target.getFaction(), state);
				item.setStatus(StockItemStatus.Storage);
			}
			// When charging, attachItemWithRefund receives the same multiplier; otherwise the port
			// is cleared before the new item is attached.
			if(charge){
				target.attachItemWithRefund(item, portNumber, costMultiplier);
			}else{
				target.ClearPort(portNumber);
				target.attachItem(item, portNumber);
			}

			return item;
		}
		
	}
}
