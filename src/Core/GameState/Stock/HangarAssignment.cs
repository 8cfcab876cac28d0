/*
 * Keeps, for one ship, which fighter design sits in each hangar slot, with the slot count taken
 * from the hull's hangerCapacity. One constructor copies slots from a preset's fighter list; the
 * other fills every slot with the cheapest fighter the ship's faction has unlocked. setSlot
 * charges the faction's funds through getCost, which credits back half the old squadron's value,
 * while setSlotFree swaps without charging. Saving writes only the prefab names of filled slots,
 * and loading throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data.GameState;
using JALNERO.Core.Tactical;
using UnityEngine;

using JALNERO.Core.Data;

namespace JALNERO.Core.GameState.Stock
{
	public class HangarAssignment : IGameState<JALNERO.Core.Data.GameState.ShipStateData.HangarAssignmentStateData>
	{
		/// <summary>
		/// Null entries are empty slots. The array stays null when hangerCapacity is 0, and
		/// getSlots turns that into an empty array.
		/// </summary>
		private JALNERO.Core.Data.Ship.ShipData[] slots;
		ShipStock ship;
		/// <summary>
		/// Share of the old fighters' total cost credited back in getCost when a filled slot is
		/// changed.
		/// </summary>
		float refundAmount = 0.5f;
		State state;

		public HangarAssignment(ShipStock ship, List<Data.ShipPresetData.ShipPresetFighter> shipPresetFighters)
		{
			this.ship = ship;

			// state is left null when no match exists; setSlot reads funds through it, so charged
			// changes need a match at construction time.
			if(Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match != null)
			{
				this.state = Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state;
			}

			if(ship.getGameData<Data.Ship.ShipData>().hangerCapacity > 0)
			{
				slots = new Data.Ship.ShipData[ship.getGameData<Data.Ship.ShipData>().hangerCapacity];
				// Each preset entry targets its own hangarSlot. Entries whose slot index is at or
				// past the capacity are ignored, and if two entries name the same slot the later
				// one wins.
				for(int i = 0; i < shipPresetFighters.Count; i++)
				{
					//If we have a spot for this preset slot.
					if(slots.Length > shipPresetFighters[i].hangarSlot)
					{
						if(shipPresetFighters[i].fighterPrefabName != "")
						{
							//Ensure we have some dude.
							slots[shipPresetFighters[i].hangarSlot] = Data.GameDataGlobal.find<Data.Ship.ShipData>(shipPresetFighters[i].fighterPrefabName);
						}
						else
						{
							//We can have a blank
							slots[shipPresetFighters[i].hangarSlot] = null;
						}
					}
				}

			}
		}

		public HangarAssignment(ShipStock ship, Tech tech)
		{
			this.ship = ship;

			if(Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match != null)
			{
				this.state = Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().match.state;
			}

			if(ship.getGameData<Data.Ship.ShipData>().hangerCapacity > 0)
			{
				slots = new Data.Ship.ShipData[ship.getGameData<Data.Ship.ShipData>().hangerCapacity];

				Faction faction = ship.getFaction();
				List<Data.Ship.ShipData> unlockedList = tech.getAllUnlockedShips(faction);
				Data.Ship.ShipData fighterData = null;
				// Picks the lowest tradeCost among unlocked fighter-class ships. The strict
				// comparison keeps the first one found on ties, so costs 80, 50, 50 give the first
				// 50.
				for(int i = 0; i < unlockedList.Count; i++)
				{
					if(unlockedList[i].weightClass == WeightClass.Fighter)
					{
						if(fighterData == null)
						{
							fighterData = unlockedList[i];
						}
						else if(fighterData.tradeCost > unlockedList[i].tradeCost)
						{
							//Select the cheapest fighter.
							fighterData = unlockedList[i];
						}
					}
				}

				if(fighterData != null)
				{
					//There is some shitty-ass fighter we can use.
					for(int i = 0; i < ship.getGameData<Data.Ship.ShipData>().hangerCapacity; i++)
					{
						slots[i] = fighterData;
					}
				}
				else
				{
					//Just take all the fighters off.
					for(int i = 0; i < ship.getGameData<Data.Ship.ShipData>().hangerCapacity; i++)
					{
						slots[i] = null;
					}
				}
			}
		}

		public float getRefundAmount()
		{
			return refundAmount;
		}

		/// <summary>
		/// Changes the slot with no funds check or charge, unlike setSlot.
		/// </summary>
		public void setSlotFree(int slotId, Data.Ship.ShipData shipData)
		{
			slots[slotId] = shipData;
		}

		public void setSlot(int slotId, Data.Ship.ShipData shipData)
		{
			int moneyNeeded = getCost(slotId, shipData);

			// Nothing happens when the slot already holds this design or funds are short, for
			// example funds 200 against a cost of 210. A negative cost, which occurs when the
			// refund outweighs the new squadron's price, adds funds instead.
			if(slots[slotId] != shipData && moneyNeeded <= state.factionStates.getFunds(ship.getFaction().factionId))
			{
				state.factionStates.addToFunds(ship.getFaction().factionId, -moneyNeeded, false);
				slots[slotId] = shipData;
			}
		}

		/// <summary>
		/// Worked example: new fighter tradeCost 100, squadronSize 3, old tradeCost 60, old squadronSize 3, refund 0.5.
		/// That gives 300 - RoundToInt(60*3*0.5) = 300 - 90 = 210. The refund is taken off only
		/// when the slot is occupied and either the fighter differs or ignoreContents is set.
		/// </summary>
		public int getCost(int slotId, Data.Ship.ShipData newShipData, bool withRefund = true, bool ignoreContents = false)
		{
			if(slots[slotId] != null && (newShipData != slots[slotId] | ignoreContents))
			{
				if(withRefund)
				{
					return (newShipData.tradeCost * newShipData.squadronSize) - Mathf.RoundToInt((slots[slotId].tradeCost * slots[slotId].squadronSize) * refundAmount);
				}

				return (newShipData.tradeCost * newShipData.squadronSize);
			}
			else
			{
				return (newShipData.tradeCost * newShipData.squadronSize);
			}
		}

		public Data.Ship.ShipData getSlot(int slotId)
		{
			return slots[slotId];
		}

		public Data.Ship.ShipData[] getSlots()
		{
			if(slots == null) //Dumbass FIX - badly initialized in some cases, crashes BUT WHYYYYY IS IT NULL SILLY
			{
				slots = new Data.Ship.ShipData[0];
			}
			// Returns a copy, so callers editing the array do not change the assignment.
			return slots.ToArray();
		}

		public ShipStateData.HangarAssignmentStateData exportStateData()
		{
			var data = new ShipStateData.HangarAssignmentStateData();

			if(slots != null)
			{
				for(int i = 0; i < slots.Length; i++)
				{
					// Empty slots are skipped, so the saved list keeps the order of filled slots
					// but not their indices.
					if(slots[i] != null)
					{
						data.shipData.Add(slots[i].getPrefabName());

					}
				}
			}

			return data;
		}

		public void importStateData(ShipStateData.HangarAssignmentStateData data)
		{
			throw new NotSupportedException("Importing hangar assignments is not supported.");
		}
	}
}
