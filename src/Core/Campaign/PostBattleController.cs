/*
 * Applies a finished battle's outcome at its star system. cleanUp first goes through each fleet
 * the location lists and removes temporary ships and ordnance. Each losing fleet that can still
 * jump then retreats along a path to its previous system, or its ships are destroyed. cleanUp then
 * gives the station claim to the first winner. It raises a hub change if the station was
 * destroyed, or otherwise rechecks the station fleet's factions. Finally it updates the location
 * shipyard's faction and lowers the threat level if the battle's mission was completed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.Data;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState.Stock.Shipyards;
using JALNERO.Core.GameState.Stock.Interfaces;
using JALNERO.Core.Campaign;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data.Ship;
using JALNERO.UI.CampaignManager;

namespace JALNERO.Core.Campaign
{
    /// <summary>
    /// Called in manager after battle.
    /// </summary>
    public class PostBattleController
    {

        /// <summary>
        /// Checks if ship stock was taken from enemy player and returns bool
        /// </summary>
        /// <param name="shipStock">shipStock to check</param>
        /// <returns>bool</returns>
        public bool wasCapturedAndPlayerCanKeep(BattleReport battleReport, ShipStock shipStock)
        {

            // True only when the ship is in the local player's entry of startingShips for this
            // battle and is not a station, so station ships always give false.
            if ((battleReport.startingShips[(Service<SupervisorService>.GetInstance().match.state).factionStates.localPlayerFaction].Contains(shipStock))
                && !shipStock.getGameData<ShipData>().isStation)
            {
                return true;
            }
            return false;
        }

       /// <summary>
       /// Clean up the fleets for battle result
       /// </summary>
       /// <param name="battleReport">battle report</param>
        public void cleanUp(BattleReport battleReport)
        {
            
            StarSystem location = battleReport.location;

            // The same fleet list drives both the ordnance removal and the retreat handling below.
            List<StarFleet> nonHyperspaceFleets = battleReport.location.GetFleets(null,true,true);
            List<ShipStock> temporaryShips = new List<ShipStock>();
            
            for (int i = 0; i < nonHyperspaceFleets.Count; i++)
            {
                List<ShipStock> ships = nonHyperspaceFleets[i].GetList();
                // Reused for each fleet, so it is cleared before each scan.
                temporaryShips.Clear();
                for (int shipCount = 0; shipCount < ships.Count; shipCount++)
                {
                    // Ordnance (Missile weight class or lighter) is removed after every battle, as are
                    // ships marked temporary.
                    if (ships[shipCount].temporary || (ships[shipCount].getGameData<ShipData>().weightClass >= WeightClass.Missile))
                    {
                        // Ships are only collected here; destroy and erase run in a separate pass
                        // after the scan, so nothing is removed while the scan is still walking
                        // the list.
                        temporaryShips.Add(ships[shipCount]);
                    }else{
                        UnityEngine.Debug.Log("Not erase: "+ships[shipCount].getName());
                    }
                }

                for (int shipCount = 0; shipCount < temporaryShips.Count; shipCount++)
                {
                    UnityEngine.Debug.Log("Erase: "+temporaryShips[shipCount].getName());
                    temporaryShips[shipCount].destroy();
                    temporaryShips[shipCount].erase();
                }

                // The list is read again after the erase pass, so the ship-count check below uses
                // the fleet's current list.
                ships = nonHyperspaceFleets[i].GetList();
                // Applies only to a fleet whose faction lost, that can hyperspace and that still
                // has ships; losing fleets that cannot hyperspace keep their ships here.
                if (battleReport.losers.Contains(nonHyperspaceFleets[i].faction) &&
                    nonHyperspaceFleets[i].CanHyperspace() &&
                    ships.Count > 0 &&
                    (nonHyperspaceFleets[i].CanHyperspace()))
                {
                    StarSystem p = null;
                    // The previous system counts as a retreat target only when it is set and is
                    // not the battle system itself.
                    if (nonHyperspaceFleets[i].previousLocation != null && nonHyperspaceFleets[i].previousLocation != location)
                    {
                        p = nonHyperspaceFleets[i].previousLocation;
                    }

                    if (p!=null)
                    {
                        Path path = location.starMap.getPathTo(location, nonHyperspaceFleets[i].previousLocation, nonHyperspaceFleets[i].faction);
                        if (path != null)
                        {
                            UnityEngine.Debug.Log("Setting path:" + location.name + " " + nonHyperspaceFleets[i].previousLocation);
                            // A path found for the fleet's faction becomes its journey, and the
                            // fleet is flagged as retreating.
                            nonHyperspaceFleets[i].SetJourney(path);
                            nonHyperspaceFleets[i].SetRetreating(true);
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("Invalid path:" + location.name + " " + nonHyperspaceFleets[i].previousLocation);
                            // With no path, or no usable previous system in the branch below,
                            // every remaining ship of the losing fleet is destroyed, without the
                            // erase call used for temporary ships.
                            for (int p2 = 0; p2 < ships.Count; p2++)
                            {
                                ships[p2].destroy();
                            }
                        }
                    }else{
                        for (int p2 = 0; p2 < ships.Count; p2++)
                        {
                            ships[p2].destroy();
                        }
                    }
                }
            }

            // winners[0] takes the station claim, so the report must list at least one winner.
            location.UpdateStationClaim(battleReport.winners[0],true);

            // A destroyed station is announced as a hub change; otherwise a surviving station's
            // fleet rechecks its factions.
            if (battleReport.StationWasDestroyed() == true)
            {
                Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(location);
            }
            else
            {
                ShipStock station = location.GetStation();
                if (station != null)
                {
                    station.fleet.CheckFactions();
                }
            }

                ((LocationShipyard)location.shipyard).updateFaction();

            // Completing the mission lowers threat by the mission's threatReduction, so a value of
            // 3 gives changeThreatLevel(-3); StateController raises threat by 1 per turn when the
            // threat meter is on.
            if(battleReport.mission.missionState == DFScript.ConditionCompletionState.Complete)
            {
                battleReport.mission.state.campaign.changeThreatLevel(0-battleReport.mission.missionData.threatReduction);
            }

        }
    }
}
