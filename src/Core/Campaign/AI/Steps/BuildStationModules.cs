/*
 * Lets the faction's strategic AI add at most one module per pass to each of its stations,
 * spending this step's share of the turn budget. For every star system holding a station of this
 * faction, Solve builds a priority list: power modules first when neighbouring systems need power,
 * then resourcing or combat modules depending on the assessment priority. It walks that list and
 * asks TryToBuildModuleOnStation to buy the first affordable module that fits a free port. The
 * remaining budget is written back, clamped at zero, and one port-fitting event is fired for the
 * last station that received a module. Work is spread over frames by yielding whenever
 * maxFrameWait is exceeded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Console;
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.Campaign.AI.Steps
{
    /// <summary>
    /// Adds modules to stations.
    /// </summary>
    public class BuildStationModules : BaseStep
    {
        public BuildStationModules(StrategicAI strategicAi) : base(strategicAi)
        {
        }

        /// <summary>
        /// Add modules to stations.
        /// </summary>
        /// <returns>Enumerator supporting coroutine support.</returns>
        protected override IEnumerator Solve()
        {
            // Real-time stamp of the last yield; it is compared against maxFrameWait so one call
            // never blocks a frame for too long.
            var lastTimeWeYielded = Time.realtimeSinceStartup;

            var starmap = strategicAi.state.starMap;
            // Local copy of this step's budget; it is reduced as modules are bought and stored
            // back only after the loop ends.
            var budget = strategicAi.assessmentInfo.stepBudget[StrategicAI.BuildSteps.BuildModules];

            // Only the last station that got a module is remembered, because the fitting event is
            // raised once, after all systems are processed.
            ShipStock lastStationWeBuiltAModuleAt = null;
            
            //Assess stations, get opinion on modules to build.
            for (var i = 0; i < starmap.starSystems.Count; i++)
            {
                // Systems without a station of this faction are skipped, but they still reach the
                // frame-time check at the bottom of the loop.
                var station = starmap.starSystems[i].GetStation(faction);
                if (station != null)
                {
                    if (DevTools.aiLog)
                    {
                        Service<ConsoleController>.GetInstance()
                            .appendLogLine("Assessing station at " + starmap.starSystems[i].name);
                    }

                    //Which modules to build first? First we default to resourcing, then combat. 
                    //For resourcing stations in a limits region, we build just the power modules.
                    var modulesToBuildPriorityFirst = new List<ModuleData>();

                    var powerThreshold = 3;
                    // Two separate power tests: lowPower asks whether neighbouring systems need
                    // power and decides if power modules are queued, while powerLow checks this
                    // system's own network.
                    var lowPower = strategicAi.PowerRequiredAtNeighbouringSystems(station.getLocation(),powerThreshold);
                    // Spare power here is supply minus usage; for example, a supply of 10 and a
                    // usage of 8 leaves 2, which is below the threshold of 3, so powerLow is true.
                    var powerLow = starmap.networkManager.GetLocationNetwork(faction, starmap.starSystems[i])
                        .GetTotalSupply() - starmap.networkManager.GetLocationNetwork(faction, starmap.starSystems[i])
                        .GetTotalUsage() < powerThreshold;

                    if (lowPower)
                    {
                        if (DevTools.aiLog)
                        {
                            Service<ConsoleController>.GetInstance()
                                .appendLogLine("Power needed, prioritising power modules.");
                        }
                        
                        // Power modules that also raise resource production are queued ahead of
                        // the rest.
                        for (var m = 0; m < strategicAi.powerModules.Count; m++)
                        {
                            if (strategicAi.powerModules[m].ability.strategicEffect.resourceProductionBuff > 0f)
                            {
                                modulesToBuildPriorityFirst.Add(strategicAi.powerModules[m]);
                            }
                        }

                        // All power modules are then appended, highest powerNetwork first, so a
                        // module from the loop above can appear twice; only the first affordable
                        // entry that builds matters.
                        modulesToBuildPriorityFirst.AddRange(
                            strategicAi.powerModules.OrderByDescending(x => x.ability.strategicEffect.powerNetwork));
                    }

                    switch (assessmentInfo.priority)
                    {
                        case StrategicAIManager.Priority.Resources:
                        {
                            // Modules with a resource bonus are only considered when the
                            // location's unmined value is under 1000.
                            if (station.getLocation().GetUnminedValue() < 1000)
                            {
                                for (var m = 0; m < strategicAi.resourcingModules.Count; m++)
                                {
                                    if (strategicAi.resourcingModules[m].ability.strategicEffect.resourceBonus > 0)
                                    {
                                        // A module that draws power (negative powerNetwork) is
                                        // only queued when this system's own network is not
                                        // already short.
                                        if (strategicAi.resourcingModules[m].ability.strategicEffect.powerNetwork >= 0
                                            || !powerLow)
                                        {
                                            modulesToBuildPriorityFirst.Add(strategicAi.resourcingModules[m]);
                                        }
                                    }
                                }
                            }

                            // Resourcing modules with no resource bonus are appended in every
                            // Resources case, after any bonus modules.
                            for (var m = 0; m < strategicAi.resourcingModules.Count; m++)
                            {
                                if (strategicAi.resourcingModules[m].ability.strategicEffect.resourceBonus == 0)
                                {
                                    modulesToBuildPriorityFirst.Add(strategicAi.resourcingModules[m]);
                                }
                            }

                            break;
                        }
                        case StrategicAIManager.Priority.MilitaryBuild:
                        {
                            // Combat modules already fitted to a station of this faction in a
                            // directly linked system are left out, and the rest are ordered by
                            // powerNetwork, lowest first.
                            var combatList = new List<ModuleData>(strategicAi.combatModules)
                                .Where(x => !NeighbourHasModule(starmap.starSystems[i], x)).OrderBy(x => x.ability.strategicEffect.powerNetwork).ToList();
                            var finalCombatList = new List<ModuleData>();

                            for (var c = 0; c < combatList.Count; c++)
                            {
                                // Modules that draw no power are always kept.
                                if (combatList[c].ability.strategicEffect.powerNetwork >= 0)
                                {
                                    finalCombatList.Add(combatList[c]); 
                                    continue;
                                }
                                
                                // A power-drawing module is kept with probability
                                // 1/|powerNetwork|; a module at -4 passes a 25% roll, and one at
                                // -1 is always kept.
                                if (Random.Range(0f, 1f) < (Mathf.Abs( 1f/combatList[c].ability.strategicEffect.powerNetwork) ) )
                                {
                                    finalCombatList.Add(combatList[c]);
                                }
                            }
                            
                            finalCombatList.DoShuffle();

                            modulesToBuildPriorityFirst.AddRange(finalCombatList);
                            break;
                        }
                    }

                    // Becomes true after the first successful build, so each station receives at
                    // most one module per pass, and later list entries are skipped.
                    var doneItGold = false;
                    for (var m = 0; m < modulesToBuildPriorityFirst.Count; m++)
                    {
                        // The cost is tradeCost times the faction's aiCostMultiplier, rounded; a
                        // tradeCost of 250 at a multiplier of 1.2 needs a budget of at least 300.
                        if (!doneItGold && station != null &&
                            budget >= Mathf.RoundToInt(modulesToBuildPriorityFirst[m].tradeCost *
                                                       faction.aiCostMultiplier))
                        {
                            if (DevTools.aiLog)
                            {
                                Service<ConsoleController>.GetInstance()
                                    .appendLogLine("Trying to build: " + modulesToBuildPriorityFirst[m].getDisplayName());
                            }
                            doneItGold = TryToBuildModuleOnStation(station, modulesToBuildPriorityFirst[m]);
                            if (doneItGold)
                            {
                                // The same rounded cost is taken off the local budget, so later
                                // stations see what is left.
                                budget -= Mathf.RoundToInt(modulesToBuildPriorityFirst[m].tradeCost *
                                                           faction.aiCostMultiplier);
                                strategicAi.turnSummary.modulesBuilt++;
                                if (DevTools.aiLog)
                                {
                                    Service<ConsoleController>.GetInstance()
                                        .appendLogLine("Successfully built " +
                                                       modulesToBuildPriorityFirst[m].getDisplayName());
                                }

                                lastStationWeBuiltAModuleAt = station;
                            }
                        }
                    }
                }

                // Yields once the time since the last yield passes maxFrameWait, then restarts the
                // timer.
                if (Time.realtimeSinceStartup > lastTimeWeYielded + strategicAi.maxFrameWait)
                {
                    yield return null;
                    lastTimeWeYielded = Time.realtimeSinceStartup;
                }
            }

            // A budget can't go negative through this loop, but it is clamped before being stored.
            strategicAi.assessmentInfo.stepBudget[StrategicAI.BuildSteps.BuildModules] = Mathf.Max(0, budget);

            if (lastStationWeBuiltAModuleAt != null)
            {
                // Raised only when at least one module was built, and only for the last such
                // station.
                Service<SupervisorService>.GetInstance().events.FireStationPortFitting(lastStationWeBuiltAModuleAt);
            }

            yield return null;
        }

        /// <summary>
        /// Returns true if any system directly linked to starSystem holds a station of this faction
        /// with module md; a system with no links returns false.
        /// </summary>
        public bool NeighbourHasModule(StarSystem starSystem, ModuleData md)
        {
            for (var j = 0; j < starSystem.links.Count; j++)
            {
                var examineStarSystem = starSystem.links[j];
                var stockToQuery = examineStarSystem.GetStation(faction);
                if (stockToQuery != null && stockToQuery.HasModule(md))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Try to build a module on a station.
        /// </summary>
        /// <param name="station">Station to build at.</param>
        /// <param name="md">Module to build.</param>
        /// <returns>true if purchase processed.</returns>
        private bool TryToBuildModuleOnStation(ShipStock station, ModuleData md)
        {
            // proceed ends up false when the station already has the module or has no suitable
            // port; otherwise the purchase is issued and true is returned.
            var proceed = true;
            int portId = -1;

            if (station.HasModule(md))
            {
                proceed = false;
                if (DevTools.aiLog)
                {
                    Service<ConsoleController>.GetInstance()
                        .appendLogLine("Cannot build module as I already have it");
                }
            }

            // Ports are looked up even when the module is already present, so both refusal
            // messages can be logged for one attempt; the first suitable port is used.
            List<int> ports = station.getSuitablePorts(md, true);
            if (ports.Count > 0)
            {
                portId = ports[0];
            }
            else
            {
                proceed = false;
                Debug.Log("Cannot build module as I have no available ports");
                if (DevTools.aiLog)
                {
                    Service<ConsoleController>.GetInstance()
                        .appendLogLine("Cannot build module as I have no available port.");
                }
            }

            if (proceed)
            {
                // The purchase goes through the AI's transactions with the faction's cost
                // multiplier, matching the cost that Solve checked and deducts.
                strategicAi.transactions.doAttachablePurchase(md, station, portId, true, faction.aiCostMultiplier);
                
                Debug.Log("AI: Module built: " + md.prefabName);
            }

            return proceed;
        }
    }
}
