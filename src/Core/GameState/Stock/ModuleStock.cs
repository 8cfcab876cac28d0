using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using JALNERO.Core.Tactical;
using JALNERO.Core.Data;
using JALNERO.Core.Data.GameState;

namespace JALNERO.Core.GameState.Stock
{
	/// <summary>
	/// Contains an inventory of all modules available to the player at any given time. In turn configurable on a per-hull basis and a per-module basis.
	/// </summary>
	public class ModuleStock : StockItemAttachable, IStock<ModuleStock>
	{
		/// <summary>
		/// Every instance registers itself here when constructed. erase removes it.
		/// </summary>
		public static Cache<ModuleStock> cache = new Cache<ModuleStock>();
		State state;

		public bool activating;
		public float activateTime;
		public float chargeStartTime;

		/// <summary>
		/// So the module can track on-off
		/// </summary>
		public bool isPowered = true;

		public ModuleStock(string newPrefabName, Faction faction, State state)
		{
			this.state = state;
			_prefabName = newPrefabName;
			setFaction(faction);
			// Throws if no ModuleData matches the prefab name, because tradeCost is read right
			// after.
			gameData = GameDataGlobal.find<ModuleData>(newPrefabName);
			setCost(gameData.tradeCost);
			cache.list.Add(this);
			cache.purge();
		}

		/// <summary>
		/// On retreat, reset the ability timer.
		/// </summary>
		public void resetAbilityTimer()
		{
			activating = false;
			activateTime = 0.0f;
			chargeStartTime = 0.0f;
		}

		public void setToCharged()
		{
			// Puts the charge start far in the past so that it reads as fully charged.
			chargeStartTime = -10000;
		}

		public override GameObject addToScene(SceneAddMethod method = SceneAddMethod.AtPosition)
		{
			// Modules are not placed in the scene themselves, so this always returns null.
			return null;
		}

		/// <summary>
		/// Returns null when no module of this ship is attached at that port.
		/// </summary>
		public static ModuleStock getAttachment(ShipStock ship, int moduleNumber)
		{
			foreach(ModuleStock stockItem in ship.getAllAttached<ModuleStock>().Values.ToList())
			{
				if(stockItem.getAttachedShip() == ship && stockItem.getAttachedShipPort() == moduleNumber)
				{
					return stockItem;
				}
			}

			return null;
		}

		public override void erase()
		{
			cache.list.Remove(this);
			cache.purge();
		}
	}
}
