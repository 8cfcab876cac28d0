/*
 * Instantiates a ship stock's prefab into the scene and links the new object back to the stock.
 * addToScene picks the spawn pose by SceneAddMethod, and spawn writes that pose onto the stock.
 * When playing with an active match, spawn also creates the OperationsControl link, sets the ship
 * Active, places it in its first jobs' action teams and fires the new-ship event. Otherwise it
 * only tags the object with a UnitSettings faction override. Hyperspace arrivals then start their
 * jump-in, and the ShipStock cache is purged after every spawn.
 */
using System;
using UnityEngine;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Supervisor;

namespace JALNERO.Core.GameState.Stock.Item.Ship
{
	public class SpawnController
	{
		private ShipStock ship;

		public SpawnController (ShipStock ship)
		{
			this.ship = ship;
		}

		public GameObject addToScene (SceneAddMethod method = SceneAddMethod.FindPosition)
		{
			// Clears damage records from any previous stay in the scene, so later XP awards start
			// fresh.
			this.ship.damageLog.reset ();
			Vector3 spawnPos = this.ship.position;
			Quaternion spawnRot = this.ship.rotation;

			if (method == SceneAddMethod.FromHyperspace) {
				spawnRot = ship.arrivedFrom.localWormholeOps.wormholeTraffic.spawnPoint.transform.rotation;
				// The slot offset is shifted back by jumpMaxOffset along the spawn point's forward
				// axis, then converted from the spawn point's local space to world space.
				spawnPos = ship.arrivedFrom.localWormholeOps.wormholeTraffic.spawnPoint.transform.TransformPoint (-JALNERO.Core.Starmap.StarSystem.jumpMaxOffset * Vector3.forward + ship.arrivedFrom.localWormholeOps.wormholeTraffic.getSlot (this.ship));
			} else if (method == SceneAddMethod.ByWormhole) {
				spawnPos = ship.arrivedFrom.localWormholeOps.wormholeTraffic.createMarker.transform.position;
				spawnRot = ship.arrivedFrom.localWormholeOps.wormholeTraffic.createMarker.transform.rotation;
				// NULL this value to fix ordering of ships in hyperspace
				ship.arrivedFrom = null;
			} else if (method == SceneAddMethod.AtPosition) {
				spawnPos = this.ship.position;
				spawnRot = this.ship.rotation;
			} else if (method == SceneAddMethod.FindPosition) {
				// findPosition may move the stock, so position and rotation are read only after it
				// runs.
				this.ship.positioner.findPosition ();
				spawnPos = this.ship.position;
				spawnRot = this.ship.rotation;
			}

			GameObject newModel = this.spawn (spawnRot, spawnPos);

			if (method == SceneAddMethod.FromHyperspace && Application.isPlaying) {
				// arrivedFrom must still be set at this point; only the ByWormhole branch clears
				// it.
				newModel.GetComponent<OperationsControl> ().jumpController.initJumpIn (ship.arrivedFrom);
				ship.arrivedFrom.localWormholeOps.wormholeTraffic.jumpUse();
			}
			ShipStock.cache.purge ();

			return newModel;
		}

		private GameObject spawn (Quaternion jumpInRotation, Vector3 jumpInPos)
		{
			// The prefab is loaded from Resources by the stock's prefab name.
			GameObject newModel = UnityEngine.Object.Instantiate (Resources.Load (this.ship.getPrefabName ()), jumpInPos, jumpInRotation) as GameObject;

			this.ship.position = jumpInPos;
			this.ship.rotation = jumpInRotation;
			this.ship.createdGameObject = newModel;

			//Only runs in play mode			
			if (Application.isPlaying && Service<SupervisorService>.GetInstance ().match != null) {
				OperationsControl ops = newModel.GetComponent<OperationsControl> ();
				this.ship.ops = ops;
				ops.createFromStock (this.ship);
				ship.setStatus (StockItemStatus.Active);

				if (this.ship.firstJobs != null) {
					for (int f = 0; f < this.ship.firstJobs.Count; f++) {
						// An empty team means this ship becomes its first member (added with
						// true), and the job's order is then applied.
						if (this.ship.firstJobs [f].actionTeam.members.Count == 0) {
							this.ship.firstJobs [f].actionTeam.add (ops, true);

							// A fighter that founds the team on its first job sets its squadron
							// formation to the Delta shape.
							if (f == 0 && ship.getGameData<JALNERO.Core.Data.Ship.ShipData> ().weightClass == WeightClass.Fighter) {
								this.ship.ops.formationNode.getAssignedFormation (JALNERO.Core.Tactical.Ship.Formations.FormationType.Squadron).setShape (FormationShapes.Delta);
                            }

							JALNERO.Core.Tactical.TacticalAI.Orders.applyOrder (this.ship.firstJobs [f]);
						} else {
							// If there's already someone in this team, add it in this fighter's squadron formation.
							if(ship.getGameData<JALNERO.Core.Data.Ship.ShipData> ().weightClass == WeightClass.Fighter) {
                                if (f == 0) {
                                    // A fighter joining a non-empty team on its first job is
                                    // assigned to the current leader's squadron formation instead
                                    // of joining the team.
                                    this.ship.ops.formationNode.assignTo(this.ship.firstJobs[f].actionTeam.getLeader().formationNode.getMyFormation(JALNERO.Core.Tactical.Ship.Formations.FormationType.Squadron));

									// where possible copy the move goal of the squadron leader to the new ship.
									if (this.ship.firstJobs[f].actionTeam.getLeader().aiControl.HasActiveGoal()) {
										ship.ops.aiControl.state.SetActiveGoal(this.ship.firstJobs[f].actionTeam.getLeader().aiControl.GetActiveGoal());
										ship.ops.aiControl.state.CopyFrom(this.ship.firstJobs[f].actionTeam.getLeader().aiControl.state);
										// After copying the leader's goal and AI state, the move
										// action is switched to Formation.
										ship.ops.aiControl.state.SetMoveAction(Tactical.Ship.AI.MoveActions.Formation);
									}
                                }
							} else {
								this.ship.firstJobs[f].actionTeam.add(ops, false);
							}

						}
					}
				}

				Service<SupervisorService>.GetInstance ().events.FireNewShip (ops);
			} else {
				// Without a running match, the object only gets UnitSettings that force this
				// stock's faction id.
				UnitSettings settings = this.ship.createdGameObject.AddComponent<UnitSettings> ();
				settings.overrideFactionId = this.ship.getFaction ().factionId;
				settings.useInspectorFaction = true;
			}

			return newModel;
		}

        
	}
}
