/*
 * Makes sure each low-power network of the faction has a fleet task to build a power station next
 * to it. GetNetworksWithLowPower is asked for networks under a threshold of 3, and for each one
 * the neighbouring systems suitable for station building are collected. If no existing fleet task
 * already matches a Build of any power station at any of those systems, one new Build task is
 * added that lists every power station and every candidate system. These tasks are what the
 * station building step later looks for when choosing what to build.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Console;
using UnityEngine;
using JALNERO.Core.Common;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;

using Random = UnityEngine.Random;

namespace JALNERO.Core.Campaign.AI.Steps
{
    /// <summary>
    /// Create tasks for fleets.
    /// </summary>
    public class CreateFleetTasks: BaseStep
    {
        public CreateFleetTasks(StrategicAI strategicAi) : base(strategicAi)
        {
        }

        /// <summary>
        /// Solve the step.
        /// </summary>
        /// <returns>Enumerators solving the step asynchronously.</returns>
        protected override IEnumerator Solve()
        {
            var lastTimeWeYielded = Time.realtimeSinceStartup;

            var lpn = strategicAi.GetNetworksWithLowPower(3);

            bool taskAlreadyExists = false;
            for (var i = 0; i < lpn.Count; i++)
            {
                var networkEdgeSystems = strategicAi.GetNetworkNeighbours(lpn[i])
                    .Where(x => x.SuitableForStationBuilding(faction)).ToList();

                if (networkEdgeSystems.Count > 0)
                {
                    // Reset for each network, so a match found for one network does not block a
                    // task for the next.
                    taskAlreadyExists = false;
                    for (var ftc = 0; ftc < strategicAi.fleetTasks.Count; ftc++)
                    {
                        for (var s = 0; s < networkEdgeSystems.Count; s++)
                        {
                            for (var b = 0; b < strategicAi.powerStations.Count; b++)
                            {
                                // Any combination of existing task, candidate system and power
                                // station type counts as a match.
                                if (strategicAi.fleetTasks[ftc].Matches(FleetTask.TaskType.Build,
                                        strategicAi.powerStations[b], networkEdgeSystems[s]))
                                {
                                    taskAlreadyExists = true;
                                    Debug.Log("Task already exists: " + networkEdgeSystems[0]);
                                }
                            }

                            // Yields inside the innermost system loop once maxFrameWait has
                            // passed, then restarts the timer.
                            if (Time.realtimeSinceStartup > lastTimeWeYielded + strategicAi.maxFrameWait)
                            {
                                yield return null;
                                lastTimeWeYielded = Time.realtimeSinceStartup;
                            }
                        }
                    }

                    if (!taskAlreadyExists)
                    {
                        // One task covers all edge systems of the network and all power station
                        // types, rather than one task per system.
                        strategicAi.fleetTasks.Add(new FleetTask(FleetTask.TaskType.Build, strategicAi.powerStations,
                            networkEdgeSystems));
                    }
                }
            }

        }
    }
}
