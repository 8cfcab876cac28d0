/*
 * Chooses where and what stations the faction's strategic AI starts building this turn. It looks
 * at each star system where the faction has idle fleets with no path, the shipyard has no build
 * order and GetStation(null) returns null, and it acts there if a random roll against the
 * faction's station build chance passes or a fleet task targets the system. The station type comes
 * from a local build task, else a power station when neighbours need power, else a resourcing
 * station under the Resources priority, else a combat station. An affordable choice becomes a
 * shipyard build order paid from both the step budget and the faction's funds. An unaffordable one
 * stores a pending request in stationBuildRequests. Invalid requests are pruned and the remaining
 * budget is written back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Console;
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState;
using JALNERO.Core.Starmap;
using UnityEngine;

using Random = UnityEngine.Random;

namespace JALNERO.Core.Campaign.AI.Steps
{
    /// <summary>
    /// Build stations, either from dedicated requests or from current supply.
    /// </summary>
    public class BuildStations : BaseStep
    {
        public BuildStations(StrategicAI strategicAi) : base(strategicAi)
        {
        }

        /// <summary>
        /// Solve.
        /// </summary>
        /// <returns>Enumerator solving the step asynchronously.</returns>
        protected override IEnumerator Solve()
        {
            // Compared against maxFrameWait to decide when to yield back to the frame loop.
            var lastTimeWeYielded = Time.realtimeSinceStartup;
            var budget = strategicAi.assessmentInfo.stepBudget[StrategicAI.BuildSteps.BuildStations];

            var starmap = strategicAi.state.starMap;
            // Reset for each candidate system so an earlier choice never carries over.
            ShipData stationForBuild = null;

            // These counters only feed the summary line logged after the loop.
            var rollsPassedCount = 0;
            var rollsTotalCount = 0;
            var fleetTasksAvailableCount = 0;
            
            //Poor man's AI behaviour model.
            for (var i = 0; i < starmap.starSystems.Count; i++)
            {
                var freeFleetQuery = starmap.starSystems[i].GetFleets(faction, true, true);

                // Only fleets with no current path count as free to build here.
                var freeFleetsHereAll = freeFleetQuery.Where(x => x.GetPath() == null).ToList();

                // A system is considered only if it has at least one free fleet, no build already
                // queued at its shipyard, and GetStation(null) returns null.
                if (freeFleetsHereAll.Count > 0 && starmap.starSystems[i].shipyard.getBuildOrder() == null &&
                    starmap.starSystems[i].GetStation(null) == null)
                {
                    stationForBuild = null;

                    // Passes when a uniform value in [0, 1) falls below the faction's AI station
                    // build chance; a chance of 0.3 passes about 30% of the time.
                    var randomRoll = Random.Range(0f, 1f) < strategicAi.state.factionStates.getAiStationBuildChance(faction.factionId,true);
                    // True when any existing fleet task has this system as its destination.
                    var fleetTask = strategicAi.fleetTasks.Count(x => x.taskDestination == starmap.starSystems[i]) > 0;
                    
                    rollsTotalCount++;
                    if (randomRoll)
                    {
                        rollsPassedCount++;
                    }

                    if (fleetTask)
                    {
                        fleetTasksAvailableCount++;
                    }
                    
                    // Either the random roll or a fleet task aimed here lets a build attempt
                    // proceed.
                    if (randomRoll || fleetTask)
                    {
                        if (DevTools.aiLog)
                        {
                            Service<ConsoleController>.GetInstance()
                                .appendLogLine("Build at: " + starmap.starSystems[i]);
                        }
                        
                        //The only time that build should happen is when a local request, so we check for that first.
                        var localBuild = strategicAi.GetTaskForLocation(starmap.starSystems[i]);
                        if (localBuild != null && localBuild.taskType == FleetTask.TaskType.Build && localBuild.taskBuildItem.Count > 0)
                        {
                            // The integer overload of Random.Range excludes its upper bound, so a
                            // task with 3 build items picks index 0, 1 or 2.
                            stationForBuild = localBuild.taskBuildItem[Random.Range(0, localBuild.taskBuildItem.Count)];
                            
                            if (DevTools.aiLog)
                            {
                                Service<ConsoleController>.GetInstance()
                                    .appendLogLine("Build task is present - choices:[" +
                                                   localBuild.taskBuildItem.TextList() + "], selected: " + stationForBuild.getDisplayName());
                            }
                        }
                        else if (strategicAi.PowerRequiredAtNeighbouringSystems(starmap.starSystems[i], 3) && strategicAi.powerStations.Count > 0)
                        {
                            stationForBuild = strategicAi.powerStations[Random.Range(0, strategicAi.powerStations.Count)];
                            
                            if (DevTools.aiLog)
                            {
                                Service<ConsoleController>.GetInstance()
                                    .appendLogLine("No build task, but power needed. Selected: " + stationForBuild.getDisplayName());
                            }
                        }
                        else if (assessmentInfo.priority == StrategicAIManager.Priority.Resources && strategicAi.resourcingStations.Count > 0)
                        {
                            stationForBuild = strategicAi.resourcingStations[Random.Range(0, strategicAi.resourcingStations.Count)];
                            
                            if (DevTools.aiLog)
                            {
                                Service<ConsoleController>.GetInstance()
                                    .appendLogLine("No build task, but priority is Resources. Selected: " + stationForBuild.getDisplayName());
                            }
                        }
                        else 
                        {
                            // Last resort: when there is no task, no power need and no Resources
                            // priority, a combat station is picked if one exists; if none exists,
                            // nothing is chosen.
                            if (strategicAi.combatStations.Count > 0)
                            {
                                stationForBuild = strategicAi.combatStations[Random.Range(0, strategicAi.combatStations.Count)];
                                
                                if (DevTools.aiLog)
                                {
                                    Service<ConsoleController>.GetInstance()
                                        .appendLogLine("Fallthrough priority. Selected: " + stationForBuild.getDisplayName());
                                }
                            }
                        }
                    

                        if (stationForBuild != null)
                        {
                            // When the system is not suitable for this faction, the attempt ends
                            // with neither a build nor a pending request.
                            if (starmap.starSystems[i].SuitableForStationBuilding(faction))
                            {
                                // Affordability uses the rounded cost tradeCost ×
                                // aiCostMultiplier; for example, 800 × 1.25 gives 1000.
                                if (budget >= Mathf.RoundToInt(stationForBuild.tradeCost * faction.aiCostMultiplier))
                                {
                                    // Queues one station with the default loadout for this
                                    // faction, which also makes this system fail the shipyard
                                    // check on later passes while the order stands.
                                    starmap.starSystems[i].shipyard.setBuildOrder(stationForBuild.getPrefabName(), strategicAi.state.loadoutManager.GetDefaultLoadout(stationForBuild.getPrefabName(), faction), 1);
                                    var buildCost = Mathf.RoundToInt(stationForBuild.tradeCost * faction.aiCostMultiplier);
                                    budget -= buildCost;
                                    // The cost comes off both the step budget and the faction's
                                    // actual funds.
                                    strategicAi.state.factionStates.addToFunds(faction.factionId, -buildCost, false);
                                    strategicAi.turnSummary.stationsBuilt++;
                                    if (DevTools.aiLog)
                                    {
                                        Service<ConsoleController>.GetInstance()
                                            .appendLogLine("Build accepted, starting.");
                                    }
                                    
                                    //Clear any requests, they won't be actioned.
                                    for (var j = 0; j < freeFleetsHereAll.Count; j++)
                                    {
                                        if (strategicAi.stationBuildRequests.Contains(freeFleetsHereAll[j]))
                                        {
                                            strategicAi.stationBuildRequests.Remove(freeFleetsHereAll[j]);
                                        }
                                    }
                                }
                                else //We can't afford it? hang on to the build request for later.
                                {
                                    // The first free fleet stands for the pending request; the
                                    // list is non-empty because the outer check required at least
                                    // one.
                                    strategicAi.stationBuildRequests.Add(freeFleetsHereAll[0]);
                                    if (DevTools.aiLog)
                                    {
                                        Service<ConsoleController>.GetInstance()
                                            .appendLogLine("Can't afford it, request is pending. Are we using these requests?");
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (DevTools.aiLog)
                            {
                                Service<ConsoleController>.GetInstance()
                                    .appendLogLine("<color=red>We did not choose a station. This should never happen.</color>");
                            }
                        }
                        

                        // The frame-time check runs only after a build attempt, so systems that
                        // fail the outer checks never trigger a yield.
                        if (Time.realtimeSinceStartup > lastTimeWeYielded + strategicAi.maxFrameWait)
                        {
                            yield return null;
                            lastTimeWeYielded = Time.realtimeSinceStartup;
                        }
                    }
                }
            }

            if (DevTools.aiLog)
            {
                Service<ConsoleController>.GetInstance()
                    .appendLogLine("Attempt summary: Rolls passed: " + rollsPassedCount + "/" + rollsTotalCount + " Fleet tasks available: " + fleetTasksAvailableCount + "/" + rollsTotalCount);
            }

            //Clean up bad build requests.
            var json = strategicAi.stationBuildRequests.Where(x => x.ships.Count == 0 || x.location == null)
                .ToList();
            for (var j = 0; j < json.Count; j++)
            {
                strategicAi.stationBuildRequests.Remove(json[j]);
            }


            // Stored back clamped at zero for later use of this step's budget.
            strategicAi.assessmentInfo.stepBudget[StrategicAI.BuildSteps.BuildStations] = Mathf.Max(0, budget);
            yield return null;
        }
    }
}
