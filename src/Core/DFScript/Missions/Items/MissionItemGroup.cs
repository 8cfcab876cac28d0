using JALNERO.Core.Data;
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData.MissionStateData;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical.TacticalAI;
using JALNERO.UI.Utility;
using Utility;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Starmap;
using JALNERO.Console;
using JALNERO.Core.Supervisor;
using UnityEngine;
using State = JALNERO.Core.GameState.State;

namespace JALNERO.Core.DFScript.Missions.Items {
	/// <summary>
	/// A group of ships constituting a scripted event in the tactical battle.
	/// This is a generic set of building blocks (position, events, ships) that can be given an overridden 'script' to manipulate them.
	/// 
	/// At its most simple this could create 4 ships given by 2 ship prefab name, and position them at 0,0,0.
	/// 
	/// At its most complex it has been used to create an entire moving scripted event (see the ending cutscene), where the ships in question 
	/// magically re-spawn and follow the player adding extra cutscene items and entertainment.
	/// </summary>
	public class MissionItemGroup {
		private Mission mission;
		public ItemGroupData missionItemGroupData;
		public List<ShipStock> createdShips;
		public List<ShipStock> newlyCreatedShips;
		private State state;
		private bool isValidArrivalSystem;
		private Dictionary<ItemGroupData.ItemData, ShipPresetData> shipPresetsWithDefaults;
		public JobQueueItem standingOrder;
		private float minHull;
		private float minTurretHull;
		private bool weaponBehaviourOverridden;
		private WeaponBehaviours weaponMode;
		public PassiveTargetAcquisitionRange passiveTargetAcquisitionRange;
		public float passiveTargetAcquisitionRangeCustomValue;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="mission">Mission, the parent mission.</param>
		/// <param name="data">ItemGroup data.</param>
		/// <param name="state">Game state.</param>
		public MissionItemGroup(Mission mission, ItemGroupData data, State state) {
			this.state = state;
			this.mission = mission;
			missionItemGroupData = data;
			createdShips = new List<ShipStock>();
			newlyCreatedShips = new List<ShipStock>();
			updatePresetsToIncludeDefaults();
		}

		/// <summary>
		/// Create and or update shipPresetsWithDefaults
		/// </summary>
		public void updatePresetsToIncludeDefaults() {
			if (shipPresetsWithDefaults == null) {
				shipPresetsWithDefaults = new Dictionary<ItemGroupData.ItemData, ShipPresetData>();
			} else {
				shipPresetsWithDefaults.Clear();
			}
			for (int i = 0; i < missionItemGroupData.items.Count; i++) {
				shipPresetsWithDefaults.Add(missionItemGroupData.items[i], 
					ShipPresetData.overlay(mission.state.loadoutManager.GetBaseDefaultLoadout(
						missionItemGroupData.items[i].shipPresetData.shipPrefabName).shipPresetData, 
						missionItemGroupData.items[i].shipPresetData));
			}
		}

		/// <summary>
		/// Spawn the ItemGroup when called.
		/// </summary>
		/// <param name="position">Vector3, position for the group to be built.</param>
		/// <param name="rotation">Quaternion, rotation to be used.</param>
		/// <param name="faction">Faction, the faction of spawned ships.</param>
		/// <param name="takesOrders">Bool, whether new ships are allowed new orders from the player.</param>
		/// <param name="startingHull">Float, the starting hull level for new ships.</param>
		/// <param name="positioning">Type of positioning to be applied when spawning.</param>
		/// <param name="radius">Float, the aggregate width of the item group.</param>
		/// <param name="noise">Float, how randomised should the spawned locations be. </param>
		/// <param name="randomRotation">Bool, should random rotation be applied. </param>
		/// <param name="randomSeed">Int, the seed for any RNG in spawning. </param>
		/// <param name="animationTrack">String, any animation track to be applied.</param>
		/// <param name="missionTemp">Bool, whether these ship are mission specific.</param>
		public void spawnAtPosition(Vector3 position, Quaternion rotation, Faction faction, bool takesOrders, float startingHull, CommandPositionTypes positioning, float radius, float noise, bool randomRotation, int randomSeed, string animationTrack, bool missionTemp) {
			// Create ship stocks on first call
			create(faction);

			// Working copy of the spawn point; Random, RandomRadius, Circle, VerticalCircle and
			// Line overwrite it per ship, and any other positioning mode places every ship here.
			Vector3 scratch = new Vector3(position.x, position.y, position.z);
			// Every ship uses the given rotation unless randomRotation replaces it per ship.
			Quaternion qScratch = rotation;
			// Line mode lays ships out along the group's local left axis, so the row turns with
			// the supplied rotation.
			Vector3 lineSpawnDirection = rotation * Vector3.left;

			System.Random random = null;
			System.Random noiseRandom = null;

			// Don't mind not checking faction defined randomRotation if it's already set to true
			if ((positioning == CommandPositionTypes.Random ||
				positioning == CommandPositionTypes.RandomRadius) ||
				randomRotation) {
				// One seeded generator drives both random offsets and random rotation, so the same
				// seed and ship order always give the same layout.
				random = new System.Random(randomSeed);
			}
			if (noise > 0) {
				// Noise has its own generator with the same seed, so turning random rotation on or
				// off never changes the noise offsets.
				noiseRandom = new System.Random(randomSeed);
			}

			List<Vector3> circularCoords = null;
			if (positioning == CommandPositionTypes.Circle) {
				// FlatCircle is only asked for points when there are two or more ships; a single
				// ship sits exactly on the centre.
				if (newlyCreatedShips.Count > 1) {
					// Circle lies in the xz plane and only the z Euler angle of the rotation is
					// passed on; VerticalCircle uses the xy plane and the y angle.
					circularCoords = FlatCircle.getCoords(position, radius, new Vector3(0, 0, rotation.eulerAngles.z), newlyCreatedShips.Count, FlatCircle.Plane.xz);
				} else {
					circularCoords = new List<Vector3>() { position };
				}
			} else if (positioning == CommandPositionTypes.VerticalCircle) {
				if (newlyCreatedShips.Count > 1) {
					circularCoords = FlatCircle.getCoords(position, radius, new Vector3(0, rotation.eulerAngles.y, 0), newlyCreatedShips.Count, FlatCircle.Plane.xy);
				} else {
					circularCoords = new List<Vector3>() { position };
				}
			}

			// Assign position to all ships
			for (int i = 0; i < newlyCreatedShips.Count; i++) {
				// If it's a random position mode
				if (positioning == CommandPositionTypes.Random || positioning == CommandPositionTypes.RandomRadius) {
					// Reset for each ship so offsets never build up from the ship before.
					scratch = new Vector3(position.x, position.y, position.z);
					// Spread scales with ship size: diameter is twice the ship's radius, so each axis
					// offset lies in (-diameter, diameter).
					float diameter = newlyCreatedShips[i].getGameData<Data.Ship.ShipData>().radius*2;
					float offsetX = ((float)random.NextDouble() - 0.5f) * 2 * diameter;
					float offsetY = ((float)random.NextDouble() - 0.5f) * 2 * diameter;
					float offsetZ = ((float)random.NextDouble() - 0.5f) * 2 * diameter;
					if (positioning == CommandPositionTypes.Random) {
						// Offset is multiplied by the ship index, so ship 0 always lands on the
						// position and later ships spread further out. With diameter 10, a draw of 0.7
						// on ship 3 moves x by 0.4*10*3 = 12.
						scratch.x = position.x + offsetX * i;
						scratch.y = position.y + offsetY * i;
						scratch.z = position.z + offsetZ * i;
					} else {
						// spread is a fraction of radius in (-radius, radius), shared by all three
						// axes, so RandomRadius spread grows with both radius and ship size.
						float spread = ((float)random.NextDouble() - 0.5f) * 2 * radius;
						scratch.x = position.x + offsetX * spread;
						scratch.y = position.y + offsetY * spread;
						scratch.z = position.z + offsetZ * spread;
					}
				} else if (positioning == CommandPositionTypes.Circle || positioning == CommandPositionTypes.VerticalCircle) {
					// circularCoords has one entry per newly created ship, so index i always
					// matches.
					scratch = circularCoords[i];
					if (noise != 0) {
						// Noise adds up to ±noise on each axis, independently for each ship.
						scratch += new Vector3(((float)noiseRandom.NextDouble() - 0.5f) * 2 * noise, ((float)noiseRandom.NextDouble() - 0.5f) * 2 * noise, ((float)noiseRandom.NextDouble() - 0.5f) * 2 * noise);
					}
				} else if (positioning == CommandPositionTypes.Line) {
					// radius is used here as the gap between neighbours: ship i sits i*radius from
					// position, so a row of 4 with radius 50 spans 150 units.
					scratch = position + lineSpawnDirection * radius * i;
					if (noise != 0) {
						scratch += new Vector3(((float)noiseRandom.NextDouble() - 0.5f) * 2 * noise, ((float)noiseRandom.NextDouble() - 0.5f) * 2 * noise, ((float)noiseRandom.NextDouble() - 0.5f) * 2 * noise);
					}
				}
				if (randomRotation) {
					// Pitch is drawn from -90 to 89 and yaw from 0 to 359, because Random.Next's
					// upper bound is excluded; roll stays zero.
					qScratch = Quaternion.Euler(
						random.Next(-90, 90),
						random.Next(0, 360),
						0
					);
				}
				// Add to scene at position with rotation
				newlyCreatedShips[i].missionTemporary = missionTemp;
				// Position and status must be set before addToScene; FindPosition may then move
				// the ship off an occupied spot.
				newlyCreatedShips[i].setPosition(scratch, qScratch);
				newlyCreatedShips[i].setStatus(StockItemStatus.Active);
				newlyCreatedShips[i].setFaction(faction);
				newlyCreatedShips[i].addToScene(SceneAddMethod.FindPosition);
				newlyCreatedShips[i].allowNewOrders = takesOrders;

				// Limits stored on the group are reapplied here, so ships spawned after
				// setMinimumHull, setWeaponBehaviour and similar calls get the same settings as
				// ships that already exist.
				newlyCreatedShips[i].setHullByFraction(startingHull);
				newlyCreatedShips[i].setMinHullByFraction(minHull);
				newlyCreatedShips[i].setMinTurretHullByFraction(minTurretHull);
				newlyCreatedShips[i].setWeaponBehaviour(weaponMode);
				newlyCreatedShips[i].SetPassiveTargetAcquisitionRange(passiveTargetAcquisitionRange, passiveTargetAcquisitionRangeCustomValue);
				// Apply standing order.
				applyStandingOrderToUnspawnedShip(newlyCreatedShips[i]);

				// Ships move to createdShips only now; every group-wide setter and the save data
				// read from createdShips alone.
				createdShips.Add(newlyCreatedShips[i]);
				// If there is a track assigned
				if (animationTrack != "") {
					// Track names are lower-cased, so names that differ only in case share one
					// track.
					animationTrack = animationTrack.ToLower();
					// If this track wasn't defined already
					if (!mission.animationTracks.ContainsKey(animationTrack)) {
						mission.animationTracks.Add(animationTrack, new List<ShipStock>());
					}
					// Add this ship to the track
					mission.animationTracks[animationTrack].Add(newlyCreatedShips[i]);
				}
			}
			// Clearing the list keeps the next spawn call from placing this batch a second time.
			newlyCreatedShips.Clear();
		}

		/// <summary>
		/// Spawn the item group at a wormhole. It will attempt to spawn at the system arrived from, or, if that system is not adjacent to the system the mission occurs, 
		/// the first adjacent system.
		/// </summary>
		/// <param name="location">StarSystem, the system to spawn at.</param>
		/// <param name="faction">Faction, the faction of spawned ships.</param>
		/// <param name="takesOrders">Bool, whether new ships are allowed new orders from the player.</param>
		/// <param name="startingHull">Float, the starting hull level for new ships.</param>
		/// <param name="missionTemp">Bool, whether these ship are mission specific.</param>
		public void spawnFromLocationWormhole(StarSystem location, Faction faction, bool takesOrders, float startingHull, bool missionTemp) {
			// A system without wormhole links has no place to arrive from, so return before any
			// ships are created.
			if (mission.location.links.Count == 0) {
				Service<ConsoleController>.GetInstance().logWarning("Unable to spawn ship from chosen wormhole, there are no wormholes.");
				return;
			}

			// Create ship stocks on first call
			create(faction);
			// Reset on every call, as the field keeps the result of the last spawn.
			isValidArrivalSystem = false;

			// If the requested location is not adjacent to the system the mission/ship group is present at.
			for (int i = 0; i < location.links.Count; i++) {
				// The requested system counts as valid only if it links straight to the mission's
				// system.
				if (location.links[i].refName == mission.location.refName) {
					isValidArrivalSystem = true;
				}
			}
			if (isValidArrivalSystem == false) {
				Service<ConsoleController>.GetInstance().logWarning("Arrival system was not valid, finding an alternative...");
				// Try the mission/campaign expected arrival system has overruled the supplied system
				for (int j = 0; j < mission.location.links.Count; j++) {
					// Fallback 1: the campaign's starting-fleet arrival system, if it borders the
					// mission system.
					if (mission.location.links[j].refName == mission.missionData.getCampaignPackage().campaignData.startingFleetArrivedFrom) {
						isValidArrivalSystem = true;
						location = mission.state.starMap.findByRefName(mission.missionData.getCampaignPackage().campaignData.startingFleetArrivedFrom);
					}
				}
				if (isValidArrivalSystem == true) {
					Service<ConsoleController>.GetInstance().logWarning("Unable to spawn ship from chosen wormhole, using campaign setting.");
				}
			}
			// The mission campaign preference for arrival wormhole is not linked to this system. Use the first available location.
			if (!isValidArrivalSystem && mission.location.links.Count > 0) {
				// Fallback 2: the first link. Links.Count is always above zero here because of the
				// early return.
				location = mission.location.links[0];
				Service<ConsoleController>.GetInstance().logWarning("Unable to spawn ship from chosen wormhole or campaign setting fallback, using first available wormhole.");
			}
			Debug.Log(location);

			// Considered in the hyperspace
			for (int i = 0; i < this.newlyCreatedShips.Count; i++) {
				newlyCreatedShips[i].missionTemporary = missionTemp;
				// These ships do not enter the scene here; Hyperspace status with jumpQueued set
				// leaves their arrival through arrivedFrom to the jump handling.
				newlyCreatedShips[i].setStatus(StockItemStatus.Hyperspace);
				newlyCreatedShips[i].arrivedFrom = location;
				newlyCreatedShips[i].jumpQueued = true;
				newlyCreatedShips[i].setFaction(faction);
				newlyCreatedShips[i].allowNewOrders = takesOrders;

				newlyCreatedShips[i].setHullByFraction(startingHull);
				newlyCreatedShips[i].setMinHullByFraction(minHull);
				newlyCreatedShips[i].setMinTurretHullByFraction(minTurretHull);
				newlyCreatedShips[i].setWeaponBehaviour(weaponMode);
				newlyCreatedShips[i].SetPassiveTargetAcquisitionRange(passiveTargetAcquisitionRange, passiveTargetAcquisitionRangeCustomValue);

				// Apply standing order.
				applyStandingOrderToUnspawnedShip(newlyCreatedShips[i]);

				createdShips.Add(newlyCreatedShips[i]);
			}
			newlyCreatedShips.Clear();
		}

		/// <summary>
		/// Create ship stocks and add them to the group, using details set in the referenced container itemgroupdata - it has a set of useful defaults.
		/// </summary>
		/// <param name="faction">Faction, the faction to add the ships to.</param>
		private void create(Faction faction) {
			// Adds ItemData.count ships for each item to newlyCreatedShips; the spawn methods then
			// consume and clear that list.
			ShipStock s;
			for (int i = 0; i < missionItemGroupData.items.Count; i++) {
				for (int j = 0; j < missionItemGroupData.items[i].count; j++) {
					// Items added to the data after construction have no preset yet, so the whole
					// preset map is rebuilt.
					if (!shipPresetsWithDefaults.ContainsKey(missionItemGroupData.items[i])) {
						updatePresetsToIncludeDefaults();
					}
					s = new ShipStock(shipPresetsWithDefaults[missionItemGroupData.items[i]], faction, mission.location, state, "", false);
					newlyCreatedShips.Add(s);
				}
			}
		}

		/// <summary>
		/// Adds an existing ship to the item group.
		/// This will be fairly useless, until its time to remove a ships bundle of modules and allow the ai to retarget itself.
		/// </summary>
		/// <param name="existingShip">Existingship, the existing ship.</param>
		public void addExistingShip(OperationsControl existingShip) {
			// Ignores ships already in the group, so no ship is listed twice.
			if (!createdShips.Contains(existingShip.databaseShip.shipStock)) {
				createdShips.Add(existingShip.databaseShip.shipStock);
			}
		}

		/// <summary>
		/// Destroys the ship group with randomised and delayed destroy times.
		/// </summary>
		/// <param name="period">Float, the period over which to randomise the destruction - I.E the time dilation / 'period'.</param>
		public void destroy(float period) {
			List<OperationsControl> gameObjectsInGroup = getCreatedShipOps();
			for (int i = 0; i < gameObjectsInGroup.Count; i++) {
				Hull h = gameObjectsInGroup[i].getHullObject();
				if (h != null) {
					// Each hull is given its own destroy time within [0, period) seconds of the
					// current mission time, so the group breaks up in a staggered way rather than
					// all at once.
					h.destroyAt = mission.missionTime + UnityEngine.Random.Range(0, period);
				}
			}
		}

		/// <summary>
		/// Stop the ship being erased.
		/// </summary>
		/// <param name="br">BattleReport, after battlereport is complete.</param>
		public void cleanUp(UI.CampaignManager.BattleReport br) {
			// A ship temporary for the mission is erased unless the local player captured it.
			// Labels are cleared on every ship, including erased ones.
			bool keep;
			for (int i = 0; i < createdShips.Count; i++) {
				keep = true;
				if (createdShips[i].missionTemporary) {
					keep = false;
				}
				if (br.getCapturedShipsFor(state.factionStates.localPlayerFaction).Contains(createdShips[i])) {
					keep = true;
				}
				if (!keep) {
					createdShips[i].erase();
				}
				createdShips[i].uiLabel = "";
			}
		}

		/// <summary>
		/// Clean-up for the editor.
		/// </summary>
		public void editorCleanUp() {
			for (int i = 0; i < createdShips.Count; i++) {
				if (createdShips[i].ops != null) {
					createdShips[i].ops.doDestroy();
				} else {
					UnityEngine.Debug.Log("No ops for " + createdShips[i].getGameData<Data.Ship.ShipData>().displayName);
				}
			}
		}

		/// <summary>
		/// Set the hangar mode of all ships in the item group.
		/// </summary>
		/// <param name="newMode">HangarLaunchMode, the new mode to set to.</param>
		public void setHangarMode(HangarLaunchMode newMode) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].setHangarLaunchMode(newMode);
			}
		}

		/// <summary>
		/// Set the docking mode of all ships inthe item group.
		/// </summary>
		/// <param name="newMode">CommandDockingModes, the new mode to set to.</param>
		/// <param name="allowKeep">Bool, whether mode 'dieOrKeep' is allowed.</param>
		public void setDockingMode(CommandDockingModes newMode, bool allowKeep) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].setDockingMode(newMode, allowKeep);
			}
		}

		/// <summary>
		/// Set the UI label of all ships in the group.
		/// </summary>
		/// <param name="newLabel">String, the new label to use.</param>
		public void SetLabel(string newLabel) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].uiLabel = newLabel;
			}
		}

		/// <summary>
		/// Set the minimum 'hull' value of ships.
		/// </summary>
		/// <param name="minHull">Float, the new value.</param>
		public void setMinimumHull(float minHull) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].setMinHullByFraction(minHull);
			}
			// Stored so ships spawned later get the same minimum.
			this.minHull = minHull;
			UnityEngine.Debug.Log("Setting hull to: " + minHull + " for " + createdShips.Count);
		}

		/// <summary>
		/// Set the minimum turret 'hull' value of ships.
		/// </summary>
		/// <param name="minHull">Float, the new value.</param>
		public void setMinimumTurretHull(float minHull) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].setMinTurretHullByFraction(minHull);
			}
			this.minTurretHull = minHull;
		}

		/// <summary>
		/// Set the new docking mode with a new group to add ships to.
		/// </summary>
		/// <param name="newMode">CommandDockingModes, the new mode to use.</param>
		/// <param name="dockingTime">Float, the new docking time.</param>
		/// <param name="addToGroup">MissionItemGroup, the new group to add ships to.</param>
		public void setDockingMode(CommandDockingModes newMode, float dockingTime, MissionItemGroup addToGroup) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].setDockingMode(newMode, dockingTime, addToGroup != null ? addToGroup.missionItemGroupData.refName : "");
			}
		}

		/// <summary>
		/// Set the new docking mode with a new group (by name) to add ships to.
		/// </summary>
		/// <param name="newMode">CommandDockingModes, the new mode to use.</param>
		/// <param name="missionItemGroup">String, the name of the group to add ships to.</param>
		/// <param name="dockingTime">Float, the new docking time.</param>
		public void setDockingMode(CommandDockingModes newMode, string missionItemGroup, float dockingTime) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].setDockingMode(newMode, missionItemGroup, dockingTime);
			}
		}

		/// <summary>
		/// Set the new docking mode, on a specific ship type, with a new group to add ships to.
		/// </summary>
		/// <param name="newMode">CommandDockingModes, the new mode to use.</param>
		/// <param name="shipType">Data.Ship.ShipData, the shiptype.</param>
		/// <param name="dockingTime">Float, the new docking time.</param>
		/// <param name="addToGroup">MissionItemGroup, the new group to add ships to.</param>
		public void setDockingMode(CommandDockingModes newMode, Data.Ship.ShipData shipType, float dockingTime, MissionItemGroup addToGroup) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].setDockingMode(newMode, shipType, dockingTime, addToGroup != null ? addToGroup.missionItemGroupData.refName : "");
			}
		}

		/// <summary>
		/// Apply any mission overrides to ship movement.
		/// </summary>
		/// <param name="newMode">newMode, the new mode to set to.</param>
		public void setMovementOverride(CommandMovementOverride newMode) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].setMovementOverride(newMode);
			}
		}

		/// <summary>
		/// Apply any mission overrides to ship target detection.
		/// </summary>
		/// <param name="newMode">newMode, the new mode to set to.</param>
		/// <param name="customValue">Custom value, if the mode is custom. Else it's ignored.</param>
		public void setPassiveTargetAcquisitionRange(PassiveTargetAcquisitionRange newMode, float customValue) {
			passiveTargetAcquisitionRange = newMode;
			passiveTargetAcquisitionRangeCustomValue = customValue;
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].SetPassiveTargetAcquisitionRange(newMode, customValue);
			}
		}

		/// <summary>
		/// Apply any mission overrides to ship weapons.
		/// </summary>
		/// <param name="newMode">newMode, the new mode to set to.</param>
		public void setWeaponBehaviour(WeaponBehaviours newMode) {
			// The flag is only written and saved; spawn applies weaponMode whether or not the flag
			// is set.
			weaponBehaviourOverridden = true;
			weaponMode = newMode;
			createdShips.ForEach(x => {
				x.setWeaponBehaviour(newMode);
			});
		}

		/// <summary>
		/// Apply any mission overrides to allow new orders from the player - or not.
		/// </summary>
		/// <param name="allowNewOrders">Bool, whether new orders are allowed.</param>
		public void setAllowNewOrders(bool allowNewOrders) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].allowNewOrders = allowNewOrders;
			}
		}

		/// <summary>
		/// Sets the standing order for the item group - ships spawned or ships created since will have this job queue item applied.
		/// </summary>
		/// <param name="targets">target hints for it's targetting the job system</param>
		/// <param name="job">Job, the job itself.</param>
		public void setStandingOrder(List<GameObject> targets, Job job) {
			// MoveToPosition aims at the average position of all targets, with 2 passed as the
			// second argument; other jobs keep the target list.
			standingOrder = new JobQueueItem(job, null, "");
			standingOrder.isMissionOrder = true;
			if (job == Job.MoveToPosition) {
				standingOrder.setTargetFixed(VectorAverage.get(targets.Select(x => x.transform.position).ToList()), 2f);
			} else {
				if (targets != null) {
					standingOrder.setTargets(targets);
				}
			}

			applyStandingOrderToExistingShips();
		}

		/// <summary>
		/// Sets the standing order for the item group - ships spawned or ships created since will have this job queue item applied.
		/// </summary>
		/// <param name="job">JobQueueItem, the new job queue item to set.</param>
		public void setStandingOrder(JobQueueItem job) {
			standingOrder = job;
			standingOrder.isMissionOrder = true;
			applyStandingOrderToExistingShips();
		}

		/// <summary>
		/// Recharges the modules of all ships in the group to max.
		/// </summary>
		public void rechargeModules() {
			for (int i = 0; i < createdShips.Count; i++) {
				List<ModuleStock> s = createdShips[i].getAllAttached<ModuleStock>().Values.ToList();
				for (int j = 0; j < s.Count; j++) {
					s[j].setToCharged();
				}
			}
		}

		/// <summary>
		/// Applies the standing order to all ships. 
		/// </summary>
		private void applyStandingOrderToExistingShips() {
			if (this.standingOrder == null) {
				return;
			}
			for (int i = 0; i < createdShips.Count; i++) {
				// Ships not yet in the scene get the order as their first job, to run when they
				// spawn.
				if (createdShips[i].ops == null) {
					this.applyStandingOrderToUnspawnedShip(createdShips[i]);
				}
			}
			// Ships in the scene get the order at once, replacing their queue; captured ships are
			// left out so the mission no longer commands them.
			Orders.giveMissionScriptOrder(getCreatedShipOps().Where(x => x.databaseShip.shipStock.hasBeenCaptured == false).ToList(), standingOrder, Orders.QueueMethod.New);
		}

		/// <summary>
		/// Applies the standing order to unspawned ships, first though.
		/// </summary>
		/// <param name="spawnedShip">ShipStock, the un-spawned ship.</param>
		private void applyStandingOrderToUnspawnedShip(ShipStock spawnedShip) {
			if (standingOrder != null) {
				// Replaces any first jobs the ship already had.
				spawnedShip.firstJobs = new List<JobQueueItem>();
				// Each ship gets its own clone, so ships never share one queue item.
				spawnedShip.firstJobs.Add(standingOrder.clone(false));
			}
		}

		/// <summary>
		/// Set the shipstocks for all ships in the group to a new faction.
		/// This method will need updating depending on what happens with mission ship groups
		/// there will be overhead removing all the ships that use the reswapping mission groups
		/// and doing something else with them once they leave the scene.
		/// </summary>
		/// <param name="newFaction">Faction, the new faction to set to.</param>
		public void setFaction(Faction newFaction) {
			// Only ships present in the scene change faction; others keep their stock faction.
			List<OperationsControl> gameObjectsInGroup = getOps();
			for (int i = 0; i < gameObjectsInGroup.Count; i++) {
				gameObjectsInGroup[i].iff.setFaction(newFaction, true, true, false);
				// The AI is reset after the faction change so it picks targets again for the new
				// side.
				gameObjectsInGroup[i].aiControl.reset();
			}
		}

		/// <summary>
		/// Forces the hull of the assigned ships to 't hull level - such as to disable them, and keep the effect persisted.
		/// </summary>
		/// <param name="fraction">Float, the fraction to disable ship at . 0 is disabled, 1 full health.</param>
		public void setHullByFraction(float fraction) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].setHullByFraction(fraction);
			}
		}

		/// <summary>
		/// Set the turret health by fraction (0 to 1).
		/// </summary>
		/// <param name="fraction">Float, 0 to 1.</param>
		public void setTurretsHullByFraction(float fraction) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].setTurretsHullByFraction(fraction);
			}
		}

		public void SetHudSprite(bool visible) {
			for (int i = 0; i < createdShips.Count; i++) {
				createdShips[i].SetHudSprite(visible);
			}
		}

		/// <summary>
		/// Gets the ops. 
		/// </summary>
		/// <returns>The ops.</returns>
		public List<OperationsControl> getOps() {
			List<OperationsControl> output = new List<OperationsControl>();
			for (int i = 0; i < createdShips.Count; i++) {
				if (createdShips[i].ops != null) {
					output.Add(createdShips[i].ops);
				}
			}
			return output;
		}

		public List<GameObject> getGameObjects() {
			List<GameObject> output = new List<GameObject>();
			for (int i = 0; i < createdShips.Count; i++) {
				if (createdShips[i].createdGameObject != null) {
					output.Add(createdShips[i].createdGameObject);
				}
			}
			return output;
		}

		/// <summary>
		/// Gets the ops ONLY if they are created / exist in the actual tactitcal scene.
		/// </summary>
		/// <returns>The created ship ops.</returns>
		public List<OperationsControl> getCreatedShipOps() {
			List<OperationsControl> output = new List<OperationsControl>();
			for (int i = 0; i < createdShips.Count; i++) {
				if (createdShips[i].ops != null) {
					output.Add(createdShips[i].ops);
				}
			}
			return output;
		}

		/// <summary>
		/// Export a mission's group state data.
		/// </summary>
		/// <returns>The state data.</returns>
		public MissionItemGroupStateData exportStateData() {
			MissionItemGroupStateData migsd = new MissionItemGroupStateData();
			migsd.refName = this.missionItemGroupData.refName;
			migsd.createdShips = new List<string>();
			for (int i = 0; i < createdShips.Count; i++) {
				migsd.createdShips.Add(createdShips[i].refName);
			}
			if (standingOrder != null) {
				migsd.standingOrder = standingOrder.exportStateData();
			} else {
				// A Job.None placeholder is saved instead of null; import reads Job.None as "no
				// standing order".
				migsd.standingOrder = new Data.GameState.StateData.TacticalStateData.OrdersDirectorStateData.JobQueueItemStateData() { job = Job.None };
			}
			migsd.minHull = minHull;
			migsd.minTurretHull = minTurretHull;
			migsd.weaponBehaviourOverridden = weaponBehaviourOverridden;
			migsd.weaponMode = weaponMode;
			migsd.passiveTargetAcquisitionRange = passiveTargetAcquisitionRange;
			migsd.passiveTargetAcquisitionRangeCustomValue = passiveTargetAcquisitionRangeCustomValue;
			return migsd;
		}

		/// <summary>
		/// Import a mission's groups state data into this.
		/// </summary>
		/// <param name="migsd">Mission item group state data to import from.</param>
		public void importStateData(MissionItemGroupStateData migsd) {
			ShipStock ss = null;
			for (var i = 0; i < migsd.createdShips.Count; i++) {
				// Ships are linked back by refName; missing ones are skipped with a warning, so a
				// loaded group may hold fewer ships.
				ss = ShipStock.findByRefName(migsd.createdShips[i]);
				if (ss != null) {
					createdShips.Add(ss);
				} else {
					Debug.LogWarning("Unable to find shipstock with guid: " + migsd.createdShips[i]);
				}
			}
			if (migsd.standingOrder.job != Job.None) {
				standingOrder = new JobQueueItem(Job.None, null, "");
				standingOrder.importStateData(migsd.standingOrder);
			} else {
				standingOrder = null;
			}
			minHull = migsd.minHull;
			minTurretHull = migsd.minTurretHull;
			weaponBehaviourOverridden = migsd.weaponBehaviourOverridden;
			weaponMode = migsd.weaponMode;
			passiveTargetAcquisitionRange = migsd.passiveTargetAcquisitionRange;
			passiveTargetAcquisitionRangeCustomValue = migsd.passiveTargetAcquisitionRangeCustomValue;
		}

	}
}
