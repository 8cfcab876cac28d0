/*
 * Runs an AI step as a coroutine that, when the campaign uses a threat meter, may create one new
 * aggressive fleet. Solve rolls a spawn chance from the threat ratio and difficulty. It then asks
 * GetSpawnStarSystems for unowned, spawn-enabled systems ordered by distance from systems owned by
 * the enemies of f, and uses the first one. The fleet is filled with random, affordable,
 * non-mining preferred ships until a credit budget derived from enemy credit value runs out,
 * yielding to the next frame whenever maxFrameWait is exceeded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using UnityEngine;

namespace JALNERO.Core.Campaign.AI.Steps
{
    public class SpawnShips : BaseStep
    {
        public SpawnShips(StrategicAI strategicAi) : base(strategicAi)
        {
        }

        protected override IEnumerator Solve()
        {
            if (strategicAi.state.campaign.campaignData.threatMeter)
            {
                float frameTimestamp = Time.realtimeSinceStartup;

                float threatLevel = strategicAi.state.campaign.threatLevel;
                float threatMax = strategicAi.state.campaign.campaignData.maxThreat;

				// For example, threat 30 of max 100 at difficulty 2 gives 0.3 * (2 * 0.5) = 0.3, a
				// 30% spawn chance.
				float chanceOfSpawn = (threatLevel / threatMax) * (strategicAi.state.gameOptions.difficulty * 0.5f);

				//Spawn fleets in systems near to faction

				if (UnityEngine.Random.Range(0f, 1f) < chanceOfSpawn)
                {
                    List<StarSystem> spawnSystems =
                        GetSpawnStarSystems(strategicAi.state.factionStates.factionDataCollection.getEnemies(f), f);

                    float aggressiveFleetValue = strategicAi.GetAggressiveFleetValue(f);
                    // The budget is enemy credit value times difficulty. Spawning also needs the
                    // current aggressive fleet value below budget * difficulty * 2; for example,
                    // enemy value 1000 at difficulty 2 gives a budget of 2000 and a cap of 8000.
                    float totalCreditValue = strategicAi.GetEnemyCreditValue(f) * strategicAi.state.gameOptions.difficulty;

					if (spawnSystems.Count > 0 && (aggressiveFleetValue < totalCreditValue * (strategicAi.state.gameOptions.difficulty * 2)))
                    {
                        // The list is ordered nearest first, so this is the closest candidate.
                        StarSystem targetSystem = spawnSystems.First();

                        Debug.Log("Spawning fleet at: " + targetSystem);
                        StarFleet newFleet = new StarFleet(targetSystem, f);

						newFleet.SetAggressive(true);

                        float remainingCredits = totalCreditValue;

                        // This is a new list, so removals below leave the list returned by
                        // getPreferredShips untouched.
                        List<ShipData> localShipSelection =
                            new List<ShipData>(f.getPreferredShips());

						localShipSelection.RemoveAll(x => x.canMine); //Don't spawn mining ships

						// Each round drops ships costing more than what remains, then adds one
						// random affordable ship and pays its tradeCost. For example, 250 credits
						// with costs 100 and 300 drops the 300 ship, buys the 100 ship twice, then
						// drops it at 50 remaining and ends with an empty list.
						while (remainingCredits > 0 && localShipSelection.Count > 0)
                        {

                            List<ShipData> removeShips = new List<ShipData>();

                            for (int i = 0; i < localShipSelection.Count; i++)
                            {
                                if (localShipSelection[i].tradeCost > remainingCredits)
                                {
                                    removeShips.Add(localShipSelection[i]);
                                }
                            }

                            for (int i = 0; i < removeShips.Count; i++)
                            {
                                localShipSelection.Remove(removeShips[i]);
                            }

                            if (localShipSelection.Count > 0)
                            {
                                // Integer Random.Range excludes its upper bound, so the index
                                // always falls inside the list.
                                ShipStock spawnedShip = new ShipStock(
                                    strategicAi.state.loadoutManager.GetDefaultLoadout(localShipSelection[Random.Range(0, localShipSelection.Count)].getPrefabName(), f), f,
                                    targetSystem, strategicAi.state);

                                // The ship starts as already arrived at the spawn system, active,
                                // and with no jump queued.
                                spawnedShip.arrivedFrom = targetSystem;

                                spawnedShip.setStatus(StockItemStatus.Active);
                                spawnedShip.jumpQueued = false;


                                newFleet.Add(spawnedShip, true);
                                remainingCredits -= spawnedShip.getGameData<ShipData>().tradeCost;
                            }
                            else
                            {
                                // Ends the loop once no ship is affordable.
                                remainingCredits = 0;
                            }

                            if (Time.realtimeSinceStartup > frameTimestamp + strategicAi.maxFrameWait)
                            {
                                yield return null;
                                frameTimestamp = Time.realtimeSinceStartup;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Candidates are systems with no owners where shipsCanSpawnHere is set. For every pair of
        /// a system owned by closeToFactions and a different candidate, the path node count puts
        /// that candidate in a bucket. Buckets are joined from 0 up to the largest count, so
        /// candidates nearest to any owned system come first. A candidate reached at several
        /// distances appears once per distinct count, and the result is empty when nothing is
        /// reachable.
        /// </summary>
        private List<StarSystem> GetSpawnStarSystems(List<Faction> closeToFactions, Faction f)
        {
            List<StarSystem> factionStarSystems = strategicAi.GetStarSystemsOwnedBy(closeToFactions);
            List<StarSystem> potentialSpawns = new List<StarSystem>();
            List<StarSystem> targetSpawns = new List<StarSystem>();

			for (int i = 0; i < strategicAi.state.starMap.starSystems.Count; i++)
			{
				if (strategicAi.state.starMap.starSystems[i].GetOwners().Count == 0 && strategicAi.state.starMap.starSystems[i].shipsCanSpawnHere)
				{
					potentialSpawns.Add(strategicAi.state.starMap.starSystems[i]);
				}
			}


			Debug.Log("Candidate systems: " + potentialSpawns.Count);
			Debug.Log("Target systems: " + factionStarSystems.Count);


			Dictionary<int, List<StarSystem>> potentialTargets = new Dictionary<int, List<StarSystem>>();
			int startingIndex = 0;

			for (int i = 0; i < factionStarSystems.Count; i++)
			{
				for (int j = 0; j < potentialSpawns.Count; j++)
				{
					if (factionStarSystems[i] != potentialSpawns[j])
					{
						Path path = Path.createPath(factionStarSystems[i], potentialSpawns[j], f);
						if (path != null)
						{
							if (!potentialTargets.ContainsKey(path.nodes.Count))
							{
								potentialTargets.Add(path.nodes.Count, new List<StarSystem>());
							}

							if (!potentialTargets[path.nodes.Count].Contains(potentialSpawns[j]))
							{
								potentialTargets[path.nodes.Count].Add(potentialSpawns[j]);
								Debug.Log("Adding target system with distance: " + path.nodes.Count);


								if (startingIndex < path.nodes.Count)
								{
									startingIndex = path.nodes.Count;
								}
							}
						}

					}
				}
				
			}


			for (int i = 0; i <= startingIndex; i++)
			{
				if (potentialTargets.ContainsKey(i))
				{
					targetSpawns.AddRange(potentialTargets[i]);
				}
			}

			return targetSpawns;
		}
	}
}
