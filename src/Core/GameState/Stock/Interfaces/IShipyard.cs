/*
 * Contract for a shipyard that builds ships over turns. A build order is set from a prefab name, a
 * LoadoutData and a count, and setBuildOrder reports whether it succeeded; the remaining and
 * initial counts can be read, and nextBuildOrder, cancelBuildOrder and setBuildOrderNull move past
 * or drop the order. Progress is read as a per-turn amount, overall progress and turns remaining,
 * and updateBuildOrder returns a ShipStock. The shipyard also reports its modules, build data
 * (unpowered modules included unless asked otherwise), location, faction, image, camera view
 * values, power for building and a rally point. It can be configured from ShipyardStateData and
 * exported to it.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Data.GameState;
using JALNERO.Core.Starmap;
using UnityEngine;

namespace JALNERO.Core.GameState.Stock.Interfaces
{
    public interface IShipyard
    {
        bool setBuildOrder(string buildItemPrefabName, LoadoutData loadout, int count);

        StockBuildOrder getBuildOrder();

        int getBuildOrderRemainingCount();

        int getBuildOrderInitialCount();

        void nextBuildOrder();

        void cancelBuildOrder();

        int getOrderBuildTimeHere();

        StrategicEffect getStrategicEffectFromModules();

        float getBuildMultipleTimeHere();

        void completeBuildProgress();

        float getTurnProgressAmount();

        float getBuildProgress();

        int getBuildTurnsRemaining();

        int getBuildProtomatterCost();

        int getBuildTurnsRemainingOverall();

        ShipStock updateBuildOrder();

        bool isBuildCompleted();

        List<ModuleStock> getShipyardModules();

        List<BuildData> getBuildData(bool includeUnpowered = true);

        StarSystem getLocation();

        Faction getFaction();

        void setFaction(Faction newFaction);

        Sprite getImage();

        void configureFromState(ShipyardStateData shipStateData);

        ShipyardStateData getData();

        void setBuildOrderNull();

        bool includeConfirmStep();

        bool includeLoadoutCosts();

        float getRadiusViewModifier();

        float getHeightViewModifier();

        float getViewAngle();

        bool isDestroyed();

        bool hasEnoughPowerForBuild();

        void SetRallyPoint(StarSystem starSystem);

        StarSystem GetRallyPoint();
    }
}
