/*
 * Runs one AI step as a coroutine that decides fleet movement on the star map. Solve works in
 * passes. First it gathers idle mining ships into new mining fleets and moves those on exhausted
 * systems to a richer visible neighbour. Next it assigns idle fleets to unassigned fleet tasks. It
 * then sends fleets from systems that pass a random move roll toward station, resource or beatable
 * enemy systems. Last, it pushes aggressive fleets toward the nearest enemy-owned system. Most
 * targets are vetted by IsJourneySafe, which compares summed enemy DPS along the path against the
 * moving force's DPS. Long loops yield to the next frame once strategicAi.maxFrameWait seconds of
 * real time have passed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Console;
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using UnityEngine;

namespace JALNERO.Core.Campaign.AI.Steps
{
    public class MoveShips : BaseStep
    {
        public MoveShips(StrategicAI strategicAi) : base(strategicAi)
        {
        }

        protected override IEnumerator Solve()
        {

            // Start of the current time slice; each budget check compares against it and resets it
            // after yielding.
            float frameTimestamp = Time.realtimeSinceStartup;
            // Accumulates the real time spent in getPathTo calls, logged at the end of Solve.
            float pathingTime = 0.0f;

            // Passed to truncate on every chosen path; since it is 1, the maxMoves > 0 guards
            // below always pass.
            int maxMoves = 1;

			StarMap starmap = strategicAi.state.starMap;


			List<StarFleet> miningFleets = new List<StarFleet>();


		    // Pass 1: in every system, idle ships whose ShipData can mine are pulled into a fresh
		    // StarFleet. Those fleets are kept in miningFleets so the capture pass below does not
		    // give them journeys.
		    for (int i = 0; i < starmap.starSystems.Count; i++)
		    {

				var nonTravellingShips = starmap.starSystems[i].GetNonTravellingShips(f);


				var shipsOrganised = ShipStock.organiseByFaction(nonTravellingShips, true);
				if (shipsOrganised.ContainsKey(f))
				{
					var miningStocks = shipsOrganised[f].Where(item => item.getGameData<ShipData>().canMine).ToList();
					if (miningStocks.Count > 0)
					{
						StarFleet miningFleet = new StarFleet(starmap.starSystems[i], f);
						miningFleet.SetName(strategicAi.getTranslatedText("fleetMiningFleet", "Mining fleet"));
						miningFleet.Add(miningStocks);
						miningFleets.Add(miningFleet);
					}
				}


				// Unity resumes a coroutine that yields null on the next frame, so this spreads
				// the work across frames once maxFrameWait has elapsed.
				if (Time.realtimeSinceStartup > frameTimestamp + strategicAi.maxFrameWait)
				{
					yield return null;
					frameTimestamp = Time.realtimeSinceStartup;
				}
			}

			for (int i = 0; i < miningFleets.Count; i++)
			{
				// Pass 2: a mining fleet whose system has no unmined value left, and that has
				// links, is sent to a linked system.
				if (miningFleets[i].location.GetUnminedValue() <= 0 && miningFleets[i].location.links.Count > 0)
				{
					// Links are sorted richest first, and exhausted or hidden links are dropped,
					// so the first safe link wins. For example, links worth 5, 0 and 9 become the
					// order 9, 5.
					var links = miningFleets[i].location.links.OrderByDescending(x => x.GetUnminedValue()).Where(x => x.GetUnminedValue() > 0 && x.isVisibleOnStarmap).ToList();
					if (links.Count > 0)
					{
						SendAssignedFleetToFirstSafeTarget(miningFleets[i], links);
					}
				}
			}

			// Pass 3: each task gets its own roll against the moveLikelihood value for the current
			// turn times the AI movement chance from factionStates.
			for (int i = 0; i < strategicAi.fleetTasks.Count; i++)
			{
				if (UnityEngine.Random.Range(0f, 1f) < strategicAi.moveLikelihood.Evaluate(strategicAi.state.turn) * strategicAi.state.factionStates.getAiMovementChance(f.factionId))
				{

					if (!strategicAi.fleetTasks[i].assigned)
					{
						//Find fleet
						bool foundFleet = false;

						// Only idle fleets (no path) are tried, and only for tasks that have build
						// items and at least one candidate location.
						for (int j = 0; j < starmap.starSystems.Count; j++)
						{
							List<StarFleet> fleets = starmap.starSystems[j].GetFleets(f).Where(x => x.GetPath() == null).ToList();
							if (fleets.Count > 0)
							{
								if (strategicAi.fleetTasks[i].taskBuildItem.Count > 0)
								{
									if (strategicAi.fleetTasks[i].candidateLocations.Count > 0)
									{
										for (int k = 0; k < fleets.Count; k++)
										{
											if (!foundFleet)
											{
												// This sets a journey only when a candidate is
												// reachable, safe and the fleet can hyperspace.
												// Because only idle fleets reach this point, a
												// non-null path afterwards means the fleet was just
												// sent.
												SendAssignedFleetToFirstSafeTarget(fleets[k], strategicAi.fleetTasks[i].candidateLocations);
												if (fleets[k].GetPath() != null)
												{
													// The task's destination is the path's last node.
													// foundFleet lives outside the system loop, so once
													// it is set, no fleet in any later system is given
													// this task.
													strategicAi.fleetTasks[i].AssignToFleet(fleets[k], (StarSystem)fleets[k].GetPath().nodes.Last());

													Debug.Log("Task assigned to fleet at: " + fleets[k].location + " heading to " + strategicAi.fleetTasks[i].taskDestination);
													foundFleet = true;
												}
											}


										}
									}



								}
							}
						}
					}


				}
			}


			//Send fleets to capture starsystems
			float moveEvaluate = strategicAi.moveLikelihood.Evaluate(strategicAi.state.turn) * strategicAi.state.factionStates.getAiMovementChance(f.factionId);

            // Pass 4: moveEvaluate is computed once, and each system rolls against it
            // independently.
            for (int i = 0; i < starmap.starSystems.Count; i++)
            {

                if (UnityEngine.Random.Range(0f, 1f) < moveEvaluate)
                {
                    if (DevTools.aiLog)
                    {
                        Service<JALNERO.Console.ConsoleController>.GetInstance().appendLogLine("Move roll passed:" + starmap.starSystems[i], true);
                    }

                    // Idle fleets are split into ordinary fleets and station guards; any fleet
                    // listed in stationBuildRequests is then removed from both lists.
                    List<StarFleet> fleets = starmap.starSystems[i].GetFleets(f).Where(x => x.GetPath() == null && !x.IsStationGuard()).ToList();
					List<StarFleet> stationGuards = starmap.starSystems[i].GetFleets(f).Where(x => x.GetPath() == null && x.IsStationGuard()).ToList();

					for (int j = 0; j < strategicAi.stationBuildRequests.Count; j++)
                    {
                        if (fleets.Contains(strategicAi.stationBuildRequests[j]))
                        {
                            fleets.Remove(strategicAi.stationBuildRequests[j]);
                        }

                        if (stationGuards.Contains(strategicAi.stationBuildRequests[j]))
                        {
							stationGuards.Remove(strategicAi.stationBuildRequests[j]);
						}
					}

                    // With idle station guards present, the first reachable, safe system where
                    // GetStation(f) is not null becomes the target. Safety is judged by the DPS of
                    // the ordinary fleets, and the journey goes to those ordinary fleets that can
                    // hyperspace and are not mining fleets.
                    if (stationGuards.Count > 0)
                    {

						float ourDpsTotal = strategicAi.GetFleetsDps(fleets);
						List<StarSystem> targets = starmap.starSystems.Where(x => x.GetStation(f) != null).ToList();

						StarSystem selectedTarget = null;
						Path selectedTargetPath = null;

						for (int j = 0; j < targets.Count; j++)
						{
							if (selectedTarget == null)
							{
								float pathTimestamp = Time.realtimeSinceStartup;
								Path path = starmap.getPathTo(starmap.starSystems[i], targets[j], f);
								pathingTime += Time.realtimeSinceStartup - pathTimestamp;
								if (path != null)
								{
									if (IsJourneySafe(f, ourDpsTotal, path))
									{
										selectedTarget = targets[j];
										selectedTargetPath = path;
									}
								}
							}
							if (Time.realtimeSinceStartup > frameTimestamp + strategicAi.maxFrameWait)
							{
								yield return null;
								frameTimestamp = Time.realtimeSinceStartup;
							}
						}

						// A target equal to the current system is rejected by nulling the path, so
						// no journey is set.
						if (selectedTarget == starmap.starSystems[i])
						{
							Debug.LogWarning("AI movement target is the same as current location. Cancelling journey.");
							selectedTargetPath = null;
						}

						if (selectedTargetPath != null && maxMoves > 0)
						{
							selectedTargetPath.truncate(maxMoves);

							for (int w = 0; w < fleets.Count; w++)
							{
								if (fleets[w].CanHyperspace() && !miningFleets.Contains(fleets[w]))
								{
									// Every qualifying fleet is handed the same Path object.
									Path journey = selectedTargetPath;
									fleets[w].SetJourney(journey);
								}
							}
						}

						selectedTarget = null;
						selectedTargetPath = null;
					}

					if (fleets.Count > 0)
                    {
                        if (DevTools.aiLog)
                        {
                            Service<JALNERO.Console.ConsoleController>.GetInstance().appendLogLine("Fleets found " + fleets.Count, true);
                        }

                        float ourDpsTotal = strategicAi.GetFleetsDps(fleets);

                        // Resources priority prefers empty neighbours suitable for station
                        // building. When that yields nothing, or for any other priority, enemy
                        // systems whose DPS this force can match are used instead.
                        List<StarSystem> targets = new List<StarSystem>();

                        //Choose target system
                        if (strategicAi.assessmentInfo.priority == StrategicAIManager.Priority.Resources)
                        {
                            targets = strategicAi.GetAllEmptyNeighbours().Where(x => x.SuitableForStationBuilding(f)).ToList();
                            if (DevTools.aiLog)
                            {
                                Service<JALNERO.Console.ConsoleController>.GetInstance().appendLogLine("Resource targets found: " + targets.Count, true);
                            }
                        }

                        if (targets.Count == 0)
                        {
                            //Enemy targeted strat
                            targets = FindLowerDpsEnemy(f, ourDpsTotal);
                        }

                        StarSystem selectedTarget = null;
                        Path selectedTargetPath = null;

                        // Targets are tried in list order, and the first reachable one that passes
                        // IsJourneySafe is kept; later entries are skipped.
                        for (int j = 0; j < targets.Count; j++)
                        {
                            if (selectedTarget == null)
                            {
                                float pathTimestamp = Time.realtimeSinceStartup;
                                Path path = starmap.getPathTo(starmap.starSystems[i], targets[j], f);
                                pathingTime += Time.realtimeSinceStartup - pathTimestamp;
                                if (path != null)
                                {
                                    if (IsJourneySafe(f, ourDpsTotal, path))
                                    {
                                        selectedTarget = targets[j];
                                        selectedTargetPath = path;
                                    }
                                }
								if (Time.realtimeSinceStartup > frameTimestamp + strategicAi.maxFrameWait)
								{
									yield return null;
									frameTimestamp = Time.realtimeSinceStartup;
								}
							}
                        }

                        if (selectedTarget == starmap.starSystems[i])
                        {
                            Debug.LogWarning("AI movement target is the same as current location. Cancelling journey.");
                            selectedTargetPath = null;
                        }

                        if (selectedTargetPath != null && maxMoves > 0)
                        {
                            selectedTargetPath.truncate(maxMoves);


							for (int w = 0; w < fleets.Count; w++)
							{
								if (fleets[w].CanHyperspace() && !miningFleets.Contains(fleets[w]))
								{
									Path journey = selectedTargetPath;
									fleets[w].SetJourney(journey);
								}
							}

							Debug.Log("Selected target: " + selectedTarget);
						}

                        selectedTarget = null;
                        selectedTargetPath = null;
                    }
                    
                }
				if (Time.realtimeSinceStartup > frameTimestamp + strategicAi.maxFrameWait)
				{
					yield return null;
					frameTimestamp = Time.realtimeSinceStartup;
				}
			}


			//Move aggressive fleets towards enemy starsystems
			for (int i = 0; i < starmap.starSystems.Count; i++)
			{
                // Pass 5: idle aggressive fleets, minus those assigned to Attack tasks, each head
                // for their nearest enemy-owned system. This pass applies no IsJourneySafe check.
                if (UnityEngine.Random.Range(0f, 1f) < strategicAi.moveLikelihood.Evaluate(strategicAi.state.turn) * strategicAi.state.factionStates.getAiMovementChance(f.factionId))
				{
					List<StarFleet> fleets = starmap.starSystems[i].getAggressiveFleets(f).Where(x => x.GetPath() == null).ToList();
					//Don't move aggressive fleets assigned to tasks
					for (int j = 0; j < strategicAi.fleetTasks.Count; j++)
					{
						if(strategicAi.fleetTasks[j].taskType == FleetTask.TaskType.Attack && fleets.Contains(strategicAi.fleetTasks[j].assignedTo))
						{
							fleets.Remove(strategicAi.fleetTasks[j].assignedTo);
						}
					}

					if (fleets.Count > 0)
					{
						float ourDpsTotal = strategicAi.GetFleetsDps(fleets);
						List<StarSystem> targets = FindLowerDpsEnemy(f, ourDpsTotal * 100f);

						Debug.Log("Targets found: " + targets.Count);

						StarSystem selectedTarget = null;

						for (int j = 0; j < fleets.Count; j++)
						{
							//Pick a star to go to at a distance
							selectedTarget = FindAggressiveFleetMoveTarget(fleets[j]);			

							if (selectedTarget == starmap.starSystems[i])
							{
								Debug.LogWarning("AI movement target is the same as current location. Cancelling journey.");
								selectedTarget = null;
							}

							if (selectedTarget != null && maxMoves > 0)
							{

								float pathTimestamp = Time.realtimeSinceStartup;
								// The path starts from the current system and is cut to maxMoves
								// before being given to the fleet.
								Path path = starmap.getPathTo(starmap.starSystems[i], selectedTarget, f);
								pathingTime += Time.realtimeSinceStartup - pathTimestamp;
								path.truncate(maxMoves);

								if (fleets[j].CanHyperspace())
								{
									fleets[j].SetJourney(path);
									// Hops are counted as path nodes minus one; for example, a
									// 2-node path adds 1 to movesMade.
									factionTurnState.movesMade += (path.nodes.Count - 1);
								}
							}

							if (Time.realtimeSinceStartup > frameTimestamp + strategicAi.maxFrameWait)
							{
								yield return null;
								frameTimestamp = Time.realtimeSinceStartup;
							}
						}
					}
				}


				if (Time.realtimeSinceStartup > frameTimestamp + strategicAi.maxFrameWait)
				{
					yield return null;
					frameTimestamp = Time.realtimeSinceStartup;
				}
			}

            Debug.Log("Time spend pathing: "+ pathingTime);
        }


		/// <summary>
		/// Gives the fleet a journey to the first entry of targets that is reachable from its
		/// location and accepted by IsJourneySafe for the fleet's own DPS, so the order of targets
		/// sets the preference. Nothing happens when targets is empty, when none qualify, when the
		/// pick is the fleet's own system, or when the fleet cannot hyperspace.
		/// </summary>
		private void SendAssignedFleetToFirstSafeTarget(StarFleet fleet, List<StarSystem> targets)
		{
			StarSystem selectedTarget = null;
			Path selectedTargetPath = null;

			
			float ourDpsTotal = strategicAi.GetFleetsDps(new List<StarFleet>() { fleet });
			for (int j = 0; j < targets.Count; j++)
			{
				if (selectedTarget == null)
				{
					Path path = strategicAi.state.starMap.getPathTo(fleet.location, targets[j], f);
					if (path == null)
					{
						Debug.Log("Journey was not possible");
					}
					else
					{
						if (IsJourneySafe(f, ourDpsTotal, path))
						{
							selectedTarget = targets[j];
							selectedTargetPath = path;
						}
						else
						{
							Debug.Log("Journey is not safe");
						}
					}


				}

			}


			if (selectedTarget == fleet.location)
			{
				Debug.LogWarning("AI movement target is the same as current location. Cancelling journey.");
				selectedTargetPath = null;
			}

			if(selectedTargetPath != null && fleet.CanHyperspace())
			{
				Path journey = selectedTargetPath;
				fleet.SetJourney(journey);
			}
		}

		/// <summary>
		/// Walks every node of the path and sums, over all enemies from getEnemies(f), the DPS of
		/// their fleets there, plus the station's fleet when the station belongs to that enemy. The
		/// path fails at the first node whose sum exceeds ourDpsValue * (1 + disparityThreshold),
		/// or where any enemy fleet is present while ourDpsValue is 0. For example, ours 100 with
		/// threshold 0.2 gives a limit of 120, so an enemy total of 130 fails. A path with no nodes
		/// is safe.
		/// </summary>
		public bool IsJourneySafe(Faction f, float ourDpsValue, Path pathToTarget)
        {
            float checkDps;

            List<Faction> enemiesOfF = strategicAi.state.factionStates.factionDataCollection.getEnemies(f);

            ShipStock station = null;


            for (int i = 0; i < pathToTarget.nodes.Count; i++)
            {
                //Check enemy forces here
                StarSystem pathSystem = (StarSystem)pathToTarget.nodes[i];
                checkDps = 0;
                station = pathSystem.GetStation();
                int notEmptyCount = 0;

                for (int j = 0; j < enemiesOfF.Count; j++)
                {
                    List<StarFleet> fleetsHere = pathSystem.GetFleets(enemiesOfF[j], true);

                    if (station != null)
                    {
                        if (station.getFaction() == enemiesOfF[j])
                        {
                            fleetsHere.Add(station.fleet);
                        }
                    }

                    checkDps += strategicAi.GetFleetsDps(fleetsHere);

                    // The station's fleet is counted too, so a lone enemy station still blocks a
                    // force with zero DPS.
                    notEmptyCount += fleetsHere.Count;
                }

                if (checkDps > ourDpsValue + ourDpsValue * strategicAi.disparityThreshold || (notEmptyCount > 0 && ourDpsValue == 0))
                {
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Linear search that returns the first task whose assignedTo is this fleet, or null when
        /// there is none.
        /// </summary>
        private FleetTask GetTaskForFleet(StarFleet fleet)
        {
            for (int i = 0; i < strategicAi.fleetTasks.Count; i++)
            {
                if (strategicAi.fleetTasks[i].assignedTo == fleet)
                {
                    return strategicAi.fleetTasks[i];
                }
            }

            return null;
        }
        
        /// <summary>
        /// Lists systems, in star map order, whose summed enemy DPS (fleets plus an enemy-owned
        /// station's fleet) is above zero and at most ourValue * (1 + disparityThreshold). For
        /// example, ours 50 with threshold 0.5 keeps systems above 0 up to 75, and never empty
        /// ones. Returns an empty list when ourValue is zero or negative.
        /// </summary>
        private List<StarSystem> FindLowerDpsEnemy(Faction f, float ourValue)
        {
            List<StarSystem> results = new List<StarSystem>();

            List<Faction> enemiesOfF = strategicAi.state.factionStates.factionDataCollection.getEnemies(f);

            if (ourValue > 0)
            {
                StarMap starmap = strategicAi.state.starMap;
                float checkDps = 0f;
                ShipStock station = null;

                for (int i = 0; i < starmap.starSystems.Count; i++)
                {

                    checkDps = 0;
                    station = starmap.starSystems[i].GetStation();


                    for (int j = 0; j < enemiesOfF.Count; j++)
                    {
                        List<StarFleet> fleetsHere = starmap.starSystems[i].GetFleets(enemiesOfF[j], true);

                        if (station != null)
                        {
                            if (station.getFaction() == enemiesOfF[j])
                            {
                                fleetsHere.Add(station.fleet);
                            }
                        }

                        checkDps += strategicAi.GetFleetsDps(fleetsHere);
                    }

                    if (checkDps <= (ourValue + ourValue * strategicAi.disparityThreshold) && checkDps > 0f)
                    {
                        results.Add(starmap.starSystems[i]);
                    }
                }

            }

            return results;
        }

		/// <summary>
		/// Returns the enemy-owned system with the smallest path node count to the fleet, or null
		/// if none is reachable. Paths are built from each enemy system to the fleet's location and
		/// bucketed by node count, and startingIndex ends as the largest count. The buckets are
		/// joined from 0 upward, so the nearest system comes first. For example, counts 4, 2, 4 for
		/// A, B, C return B; ties keep the order from GetStarSystemsOwnedBy.
		/// </summary>
		private StarSystem FindAggressiveFleetMoveTarget(StarFleet fleet)
		{

			List<Faction> enemiesOfF = strategicAi.state.factionStates.factionDataCollection.getEnemies(fleet.faction);
			List<StarSystem> enemyStarSystems = strategicAi.GetStarSystemsOwnedBy(enemiesOfF);
			Dictionary<int, List<StarSystem>> potentialTargets = new Dictionary<int, List<StarSystem>>();

			List<StarSystem> finalTargets = new List<StarSystem>();

			int startingIndex = 0;

			for (int i = 0; i < enemyStarSystems.Count; i++)
			{
				Path path = Path.createPath(enemyStarSystems[i], fleet.location, fleet.faction);
				if (path != null)
				{
					if (!potentialTargets.ContainsKey(path.nodes.Count))
					{
						potentialTargets.Add(path.nodes.Count, new List<StarSystem>());
					}

					if (!potentialTargets[path.nodes.Count].Contains(enemyStarSystems[i]))
					{
						potentialTargets[path.nodes.Count].Add(enemyStarSystems[i]);
						Debug.Log("Adding target system with distance: " + path.nodes.Count);


						if (startingIndex < path.nodes.Count)
						{
							startingIndex = path.nodes.Count;
						}
					}
				}

			}


			for (int i = 0; i <= startingIndex; i++)
			{
				if (potentialTargets.ContainsKey(i))
				{
					finalTargets.AddRange(potentialTargets[i]);
				}
			}

			if (finalTargets.Count > 0)
			{
				return finalTargets.First();
			}

			return null;
		}
	}
}
