/*
 * Exposes a ship stock as a shipyard by reading build options from the modules attached to it.
 * Attached modules with build entries count as shipyard modules. Their entries, optionally limited
 * to powered modules, plus the ship's own entries marked offMap, make up the build list. Location,
 * faction, image and destroyed state come from the wrapped ship. The power check compares the
 * current build order's weight class with the powered build list.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Starmap;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.GameState.Stock.Shipyards
{
    public class StationShipyard : GenericShipyard
    {
        private ShipStock shipStock;

        public StationShipyard(ShipStock shipStock, State state)
        {
            this.shipStock = shipStock;
            // state is a field inherited from GenericShipyard.
            this.state = state;
        }

        public override List<ModuleStock> getShipyardModules()
        {
            List<ModuleStock> allAttached = this.shipStock.getAllAttached<ModuleStock>().Values.ToList();
            List<ModuleStock> moduleStockList = new List<ModuleStock>();
            for (int index = 0; index < allAttached.Count; ++index)
            {
                if (allAttached[index].getGameData<ModuleData>().BuildData.Count > 0)
                    moduleStockList.Add(allAttached[index]);
            }
            return moduleStockList;
        }

        public override List<BuildData> getBuildData(bool includeUnpowered = true)
        {
            List<BuildData> buildDataList = new List<BuildData>();
            List<ModuleStock> allAttached = this.shipStock.getAllAttached<ModuleStock>().Values.ToList();
            for (int index = 0; index < allAttached.Count; ++index)
            {
                ModuleData moduleData = allAttached[index].getGameData<ModuleData>();
                // With includeUnpowered false, entries from unpowered modules are skipped; entries
                // repeated across modules are all kept.
                if (moduleData.BuildData.Count > 0 && (includeUnpowered || allAttached[index].isPowered))
                {
                    for (int i = 0; i < moduleData.BuildData.Count; i++)
                    {
                        buildDataList.Add(moduleData.BuildData[i]);
                    }
                }
            }
            ShipData gameData = this.shipStock.getGameData<ShipData>();
            if (gameData.BuildData.Count > 0)
            {
                for (int i = 0; i < gameData.BuildData.Count; i++)
                {
                    // Of the ship's own entries, only those marked offMap are offered, and they
                    // are added whatever the power filter.
                    if (gameData.BuildData[i].offMap)
                        buildDataList.Add(gameData.BuildData[i]);
                }
            }
            return buildDataList;
        }

        public override StarSystem getLocation()
        {
            return this.shipStock.getLocation();
        }

        public override Faction getFaction()
        {
            return this.shipStock.getFaction();
        }

        /// <summary>
        /// Faction is read from the wrapped ship, so this override takes no action.
        /// </summary>
        public override void setFaction(Faction newFaction)
        {
        }

        public override Sprite getImage()
        {
            return this.shipStock.getGameData<ShipData>().renderedSprite;
        }

        public override bool includeConfirmStep()
        {
            return true;
        }

        public override bool includeLoadoutCosts()
        {
            return true;
        }

        public override StrategicEffect getStrategicEffectFromModules()
        {
            List<ModuleStock> shipyardModules = this.getShipyardModules();
            StrategicEffect strategicEffect = new StrategicEffect();
            for (int index = 0; index < shipyardModules.Count; ++index)
                strategicEffect.Add(shipyardModules[index].getGameData<ModuleData>().ability.strategicEffect);
            return strategicEffect;
        }

        public override bool isDestroyed()
        {
            return this.shipStock.isDestroyed();
        }

        public override bool hasEnoughPowerForBuild()
        {
            List<BuildData> buildData = getBuildData(false);
            if (buildData != null)
            {
                StockBuildOrder bo = getBuildOrder();
                // True when there is no build order, or when at least one powered module entry or
                // offMap ship entry shares the order's weight class. Example: an order for a
                // non-fighter class while only fighter entries are available returns false.
                return bo == null || buildData.Count((BuildData x) => x.weightClass == bo.getBuildShipData().weightClass) > 0;
            }
            return true;
        }
    }
}
