/*
 * Runs one mission-script command against the mission it was built with. A switch on the command
 * name reads the command's string parameters, turns them into numbers, flags and enum values
 * (using defaults where the text does not parse), and acts on the mission's objectives, triggers,
 * timers, item groups, wormhole lists, or on global services. Most cases look up a named object in
 * one of the mission's collections and call one method on it. Other cases build an AI standing
 * order or fire an event through the supervisor service, and an unmatched command name does
 * nothing. After the command, its afterExecute nodes go back to the mission's node dispatcher in
 * order, unless the caller turns that off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.DFScript.Missions.Commands;
using JALNERO.Core.DFScript.Missions.Items;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Constants;
using UnityEngine;
using Ship = JALNERO.Core.Tactical.Ship;

namespace JALNERO.Core.DFScript.Missions
{
	public class CommandParser
	{
		/// <summary>
		/// The one mission whose collections, location and state every case reads and changes. It
		/// is set once by the constructor.
		/// </summary>
		private Mission mission;

		public CommandParser(Mission mission)
		{
			this.mission = mission;
		}

		/// <summary>
		/// Reads a vector written as "(x, y, z)": the brackets are removed and the text is split on
		/// commas. For example, "(1, 2.5, -3)" gives "1", " 2.5" and " -3", and float.Parse accepts
		/// the leading spaces, giving (1, 2.5, -3). Values after the third are ignored. Fewer than
		/// three parts, or text that is not a number in the current culture, throws.
		/// </summary>
		public static Vector3 paramToVector3(string paramString)
		{
			var parts = paramString.Replace("(", "").Replace(")", "").Split(',');
			return new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));
		}

		/// <summary>
		/// Runs a single command. Parameters are fetched by key through getValue each time they are
		/// needed. When includeAfterExecute is false, only this command runs and its follow-up
		/// nodes are skipped.
		/// </summary>
		public void parse(DFScriptController.CommandData commandData, bool includeAfterExecute = true)
		{
			// Runs before any parameter is read, so every case below sees the command's parameter
			// data as it stands after this call, using the mission's command pool.
			CommandInfo.fillUnspecifiedFields(commandData, mission.missionData.getCommandPool());

			switch (commandData.command)
			{
				case "ActivateObjective":
					{
						// Objective and trigger lookups index the collection directly by the
						// scripted name. The looked-up condition is activated through
						// IMissionCondition with false as its argument.
						var responseName = commandData.parameterData.getValue("missionObjective");
						var response = mission.objectives[responseName];
						((IMissionCondition)response).activate(false);
					}
					break;
				case "DeactivateObjective":
					{
						var responseName = commandData.parameterData.getValue("missionObjective");
						var response = mission.objectives[responseName];
						response.deactivate();
					}
					break;
				case "ActivateTrigger":
					{
						var responseName = commandData.parameterData.getValue("missionTrigger");
						var response = mission.triggers[responseName];
						((IMissionCondition)response).activate(false);
					}
					break;
				case "DeactivateTrigger":
					{
						var responseName = commandData.parameterData.getValue("missionTrigger");
						var response = mission.triggers[responseName];
						response.deactivate();
					}
					break;
				// The four list cases below pass only the objective name, and the mission keeps
				// the must-complete and must-not-fail sets itself.
				case "AddToMustCompleteObjectives":
					{
						var objectiveName = commandData.parameterData.getValue("missionObjective");
						mission.addToMustCompleteObjectives(objectiveName);
					}
					break;
				case "RemoveFromMustCompleteObjectives":
					{
						var objectiveName = commandData.parameterData.getValue("missionObjective");
						mission.removeFromMustCompleteObjectives(objectiveName);
					}
					break;
				case "AddToMustNotFailObjectives":
					{
						var objectiveName = commandData.parameterData.getValue("missionObjective");
						mission.addToMustNotFailObjectives(objectiveName);
					}
					break;
				case "RemoveFromMustNotFailObjectives":
					{
						var objectiveName = commandData.parameterData.getValue("missionObjective");
						mission.removeFromMustNotFailObjectives(objectiveName);
					}
					break;
				case "SpawnItemGroup":
					{
						var itemGroupName = commandData.parameterData.getValue("itemGroup");

						// A missing or non-integer faction falls back to id 0, and the faction is
						// then looked up by that id. The spawn cases, StandingOrderAttack and
						// SetFaction all use the same fallback.
						if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId))
						{
							factionId = 0;
						}

						var assignedFaction = this.mission.state.campaignPackage.factionData.getById(factionId);

						// Unparsable values default to full starting hull (1) and to a group that
						// is temporary for the mission (true).
						if (!float.TryParse(commandData.parameterData.getValue("startingHull"), out float startingHull))
						{
							startingHull = 1f;
						}

						if (!bool.TryParse(commandData.parameterData.getValue("temporaryForMission"), out bool temporaryForMission))
						{
							temporaryForMission = true;
						}

						// bool.Parse needs the literal text true or false, in any letter case.
						// Unlike the TryParse defaults around it, any other value throws here,
						// before anything is spawned.
						bool allowNewOrders = bool.Parse(commandData.parameterData.getValue("allowNewOrders"));

						var mig = this.mission.missionItemGroups[itemGroupName];

						// The spawnMethod text is compared with the enum member names. When it
						// matches none of the five branches, nothing is spawned, but afterExecute
						// still runs.
						if (commandData.parameterData.getValue("spawnMethod") == CommandSpawnMethod.PresetSystemWormhole.ToString())
						{
							mig.spawnFromLocationWormhole(
								this.mission.location.starMap.findByRefName(commandData.parameterData.getValue("sourceWormhole")),
								assignedFaction, allowNewOrders, startingHull, temporaryForMission);
						}
						else if (commandData.parameterData.getValue("spawnMethod") == CommandSpawnMethod.AlliedWormhole.ToString())
						{
							mig.spawnFromLocationWormhole(this.mission.alliedWormholeDestination, assignedFaction, allowNewOrders, startingHull, temporaryForMission);
						}
						else if (commandData.parameterData.getValue("spawnMethod") == CommandSpawnMethod.EnemyWormhole.ToString())
						{
							mig.spawnFromLocationWormhole(this.mission.enemyWormholeDestination, assignedFaction, allowNewOrders, startingHull, temporaryForMission);
						}
						else if (commandData.parameterData.getValue("spawnMethod") == CommandSpawnMethod.AnyWormhole.ToString())
						{
							// The integer overload of Random.Range excludes its upper bound, so
							// this picks an index from 0 to links.Count - 1. For example, three
							// links give index 0, 1 or 2.
							mig.spawnFromLocationWormhole(this.mission.location.links[UnityEngine.Random.Range(0, this.mission.location.links.Count)], assignedFaction, allowNewOrders, startingHull, temporaryForMission);
						}
						else if (commandData.parameterData.getValue("spawnMethod") == CommandSpawnMethod.PlayerStartWormhole.ToString())
						{
							// The wormhole the first ship of the player's first fleet arrived
							// through is reused only when it is one of this location's links. With
							// no fleet, no ship, or an arrival point that is not a link, a random
							// link is used, as in AnyWormhole.
							var playerFleet = this.mission.location.GetAllFleets(this.mission.state.factionStates.localPlayerFaction, true);

							if (playerFleet.Count > 0 && playerFleet[0].ships.Count > 0 && this.mission.location.links.Contains(playerFleet[0].ships[0].arrivedFrom))
							{
								mig.spawnFromLocationWormhole(playerFleet[0].ships[0].arrivedFrom, assignedFaction, allowNewOrders, startingHull, temporaryForMission);
							}
							else
							{
								mig.spawnFromLocationWormhole(this.mission.location.links[UnityEngine.Random.Range(0, this.mission.location.links.Count)], assignedFaction, allowNewOrders, startingHull, temporaryForMission);
							}
						}
					}
					break;
				case "SpawnItemGroupAtPosition":
					{
						var itemGroupName = commandData.parameterData.getValue("itemGroup");

						var mig = this.mission.missionItemGroups[itemGroupName];

						// Position and rotation both use the "(x, y, z)" form. The rotation vector
						// is read as Euler angles in degrees, so "(0, 90, 0)" faces the group a
						// quarter turn about the vertical axis.
						var position = paramToVector3(commandData.parameterData.getValue("position"));
						var rotation = Quaternion.Euler(paramToVector3(commandData.parameterData.getValue("rotation")));

						if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId))
						{
							factionId = 0;
						}

						var assignedFaction = this.mission.state.campaignPackage.factionData.getById(factionId);

						bool allowNewOrders = bool.Parse(commandData.parameterData.getValue("allowNewOrders"));

						if (!float.TryParse(commandData.parameterData.getValue("startingHull"), out float startingHull))
						{
							startingHull = 1f;
						}

						if (!bool.TryParse(commandData.parameterData.getValue("temporaryForMission"), out bool temporaryForMission))
						{
							temporaryForMission = true;
						}

						// Enum.Parse here ignores letter case, but a name that matches no member
						// throws.
						var positioning = (CommandPositionTypes)Enum.Parse(typeof(CommandPositionTypes), commandData.parameterData.getValue("positioning"), true);

						// The optional spread settings default to no noise, zero radius, fixed
						// rotation and seed 0 when absent or unparsable. All of them are passed to
						// the item group together with the animation track name.
						if (!float.TryParse(commandData.parameterData.getValue("noise"), out float noise))
						{
							noise = 0f;
						}

						if (!float.TryParse(commandData.parameterData.getValue("radius"), out float radius))
						{
							radius = 0f;
						}

						if (!bool.TryParse(commandData.parameterData.getValue("randomiseRotation"), out bool randomiseRotation))
						{
							randomiseRotation = false;
						}

						if (!int.TryParse(commandData.parameterData.getValue("randomSeed"), out int randomSeed))
						{
							randomSeed = 0;
						}

						var animationTrackName = commandData.parameterData.getValue("animationTrackName");

						mig.spawnAtPosition(
							position, rotation,
							assignedFaction, allowNewOrders, startingHull,
							positioning, radius, noise, randomiseRotation, randomSeed, animationTrackName, temporaryForMission);
					}
					break;
				// All three message commands raise the same mission-message event with the whole
				// command. Any difference between them is left to whoever handles that event.
				case "MissionMessage":
					Service<SupervisorService>.GetInstance().events.FireMissionMessage(mission, commandData);
					break;
				case "MissionMessageLegacy":
					Service<SupervisorService>.GetInstance().events.FireMissionMessage(mission, commandData);
					break;
				case "MissionMessageLegacyCustom":
					Service<SupervisorService>.GetInstance().events.FireMissionMessage(mission, commandData);
					break;
				case "ActivateTimer":
					{
						// Timers are looked up by name in missionTimers. Start, stop and reset
						// each map to one call on the timer.
						var responseName = commandData.parameterData.getValue("missionTimer");
						var response = mission.missionTimers[responseName];
						response.activate();
					}
					break;
				case "DeactivateTimer":
					{
						var responseName = commandData.parameterData.getValue("missionTimer");
						var response = mission.missionTimers[responseName];
						response.deactivate();
					}
					break;
				case "ResetTimer":
					{
						var responseName = commandData.parameterData.getValue("missionTimer");
						var response = mission.missionTimers[responseName];
						response.reset();
					}
					break;
				// These cases set the completion state directly, without waiting for the
				// condition's own checks. Triggers have a complete case but no fail case.
				case "CompleteObjective":
					{
						var responseName = commandData.parameterData.getValue("missionObjective");
						var response = mission.objectives[responseName];
						response.setConditionCompletionState(ConditionCompletionState.Complete);
					}
					break;
				case "CompleteTrigger":
					{
						var responseName = commandData.parameterData.getValue("missionTrigger");
						var response = mission.triggers[responseName];
						response.setConditionCompletionState(ConditionCompletionState.Complete);
					}
					break;
				case "FailObjective":
					{
						var responseName = commandData.parameterData.getValue("missionObjective");
						var response = mission.objectives[responseName];
						response.setConditionCompletionState(ConditionCompletionState.Failed);
					}
					break;
				case "UseWormhole":
					{
						var responseName = commandData.parameterData.getValue("itemGroup");
						var response = mission.missionItemGroups[responseName];

						// Unlike most enum parses in this method, this call is case-sensitive, so
						// the wormholeType text must match the member name exactly.
						var destinationType = (CommandWormholeTypes)Enum.Parse(typeof(CommandWormholeTypes), commandData.parameterData.getValue("wormholeType"));
						StarSystem system = null;

						// A preset wormhole is found by its star-map reference name. Every other
						// type asks the mission for the matching destination system.
						if (destinationType == CommandWormholeTypes.PresetSystemWormhole)
						{
							system = this.mission.location.starMap.findByRefName(commandData.parameterData.getValue("destinationWormhole"));
						}
						else
						{
							system = this.mission.getDestination(destinationType);
						}

						// The standing order is a Jump job that targets the wormhole object
						// leading to the chosen system and carries that system as its destination.
						// Every ship in the group then receives it through setStandingOrder.
						var wormhole = MapController.getWormholeByDestination(system);
						var standingOrder = new Ship.AI.JobQueueItem(Ship.AI.Job.Jump, null);
						standingOrder.setTargets(new List<GameObject>() { wormhole.gameObject });
						standingOrder.setJumpDestination(system);
						response.setStandingOrder(standingOrder);
					}
					break;
				case "PlayMusic":
					{
						// FindObjectOfType returns the first active MapController, and its music
						// player either queues the track after the current one (playNext) or plays
						// it at once. playNext defaults to false.
						var mc = UnityEngine.Object.FindObjectOfType<MapController>();
						var trackName = commandData.parameterData.getValue("trackName");
						bool playNext;
						if (!bool.TryParse(commandData.parameterData.getValue("playNext"), out playNext)) playNext = false;

						if (playNext)
						{
							mc.musicPlayer.AddNextTrack(trackName);
						}
						else
						{
							mc.musicPlayer.PlayTrack(trackName);
						}
					}
					break;
				case "ResetGameSpeed":
					// Resets the match speed. The game-speed tutorial element is then shown or
					// hidden by fastForwardButton, which defaults to shown when absent or
					// unparsable.
					Service<SupervisorService>.GetInstance().match.resetGameSpeed();

					bool fastForwardButton;
					if (!bool.TryParse(commandData.parameterData.getValue("fastForwardButton"), out fastForwardButton)) fastForwardButton = true;

					Service<SupervisorService>.GetInstance().events.FireTutorialElementVisiblity("tactical/game-speed", fastForwardButton);
					break;
				case "SetAllowNewOrders":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						var response = mission.missionItemGroups[itemGroup];
						// An absent or unparsable allowNewOrders turns new orders off for the
						// group.
						if (!bool.TryParse(commandData.parameterData.getValue("allowNewOrders"), out bool allowNewOrders)) allowNewOrders = false;

						response.setAllowNewOrders(allowNewOrders);
					}
					break;
				case "SetCameraFocus":
					// Game speed is reset before the camera moves. A focus target other than
					// ItemGroup or PresetSystemWormhole moves nothing, but it still reaches the
					// distance step.
					Service<SupervisorService>.GetInstance().match.resetGameSpeed();
					var cameraFocusTarget = (CameraFocusTarget)Enum.Parse(typeof(CameraFocusTarget), commandData.parameterData.getValue("cameraFocusTarget"), true);

					if (cameraFocusTarget == CameraFocusTarget.ItemGroup)
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						var missionItemGroup = mission.missionItemGroups[itemGroup];
						Service<TacticalSceneService>.GetInstance().getCameraPositionScript().setCameraFocus(missionItemGroup.getGameObjects());
					}
					else if (cameraFocusTarget == CameraFocusTarget.PresetSystemWormhole)
					{
						var wormhole = mission.location.starMap.findByRefName(commandData.parameterData.getValue("sourceWormhole"));
						Service<TacticalSceneService>.GetInstance().positionCameraAtWormhole(wormhole.localWormholeOps);
					}
					// distanceFromTarget is read only when the command carries more than three
					// parameters. Even then, zero, negative or unparsable values leave the camera
					// distance unchanged.
					if (commandData.parameterData.parameters.Count > 3)
					{
						if (!float.TryParse(commandData.parameterData.getValue("distanceFromTarget"), out float distanceFromTarget)) distanceFromTarget = 0;
						if (distanceFromTarget > 0)
						{
							Service<TacticalSceneService>.GetInstance().getCameraPositionScript().setCameraDistanceByFraction(distanceFromTarget);
						}
					}
					break;
				case "SetDockingMode":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						var response = mission.missionItemGroups[itemGroup];

						var addDockedShipTo = commandData.parameterData.getValue("addDockedShipTo");
						// The optional receiving group is resolved by name and passed on as it
						// comes back, for the modes that take it.
						var addDockedShipToMig = mission.GetItemGroupByName(addDockedShipTo);

						var dockingMode = (CommandDockingModes)Enum.Parse(typeof(CommandDockingModes), commandData.parameterData.getValue("dockingMode"), true);

						// The docking time defaults to 5 and allowKeep defaults to true. Default
						// and None use only allowKeep, while the other three modes use the docking
						// time. A mode not listed in the switch changes nothing.
						if (!float.TryParse(commandData.parameterData.getValue("dockingTime"), out float dockingTime)) dockingTime = 5;
						if (!bool.TryParse(commandData.parameterData.getValue("allowKeep"), out bool allowKeep)) allowKeep = true;

						switch (dockingMode)
						{
							case CommandDockingModes.Default:
							case CommandDockingModes.None:
								response.setDockingMode(dockingMode, allowKeep);
								break;
							case CommandDockingModes.DefaultWithoutCapture:
								response.setDockingMode(dockingMode, dockingTime, addDockedShipToMig);
								break;
							case CommandDockingModes.SpecificGroup:
								response.setDockingMode(dockingMode, commandData.parameterData.getValue("itemDockGroup"), dockingTime);
								break;
							case CommandDockingModes.SpecificType:
								response.setDockingMode(dockingMode, GameDataGlobal.find<ShipData>(commandData.parameterData.getValue("shipData")), dockingTime, addDockedShipToMig);
								break;
						}
					}
					break;
				case "SetHangarMode":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						var group = mission.missionItemGroups[itemGroup];
						var launchMode = (HangarLaunchMode)Enum.Parse(typeof(HangarLaunchMode), commandData.parameterData.getValue("hangarLaunchMode"), true);

						group.setHangarMode(launchMode);
					}
					break;
				case "SetHudSprite":
					{
						// The value is a comma-separated list of group names, and names that
						// GetItemGroupByName cannot resolve are skipped. The same visibility flag
						// (default false) is applied to every resolved group.
						var itemGroups = commandData.parameterData.getValue("itemGroups").Split(',').ToArray();
						if (!bool.TryParse(commandData.parameterData.getValue("visibility"), out bool visible)) visible = false;

						for (int i = 0; i < itemGroups.Length; i++)
						{
							var mig = mission.GetItemGroupByName(itemGroups[i]);
							if (mig != null)
							{
								mig.SetHudSprite(visible);
							}
						}
					}
					break;
				case "SetLabel":
					{
						var labelTargetType = (LabelTargetType)Enum.Parse(typeof(LabelTargetType), commandData.parameterData.getValue("labelTarget"), true);
						var label = commandData.parameterData.getValue("labelText");
						// A missing label becomes the empty string, so setting an empty label
						// clears it rather than passing null on.
						if (label == null) label = "";

						switch (labelTargetType)
						{
							case LabelTargetType.ItemGroup:
								// Each comma-separated name is indexed directly, so every listed
								// group must exist. A wormhole label is instead written to the
								// uiLabel of the wormhole's stock entry.
								var itemGroups = commandData.parameterData.getValue("itemGroupsToLabel").Split(',').ToArray();
								for (int i = 0; i < itemGroups.Length; i++)
								{
									var mig = mission.missionItemGroups[itemGroups[i]];
									mig.SetLabel(label);
								}
								break;
							case LabelTargetType.PresetSystemWormhole:
								var wormhole = mission.location.starMap.findByRefName(commandData.parameterData.getValue("wormholeToLabel"));
								wormhole.localWormholeOps.databaseShip.shipStock.uiLabel = label;
								break;
						}
					}
					break;
				case "SetMinimumHull":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						var response = mission.missionItemGroups[itemGroup];

						if (!float.TryParse(commandData.parameterData.getValue("minimumHull"), out float minimumHull)) minimumHull = 0;

						float minimumTurretHull;
						// The optional parameters are read by parameter count. minimumTurretHull
						// is read only with more than two parameters, and
						// selectionMustMatchGroupByDefinition only with more than three. Otherwise
						// both default to 0 and false.
						if (commandData.parameterData.parameters.Count > 2)
						{
							if (!float.TryParse(commandData.parameterData.getValue("minimumTurretHull"), out minimumTurretHull)) minimumTurretHull = 0;
						}
						else
						{
							minimumTurretHull = 0;
						}

						bool selectionMustMatchGroupByDefinition;
						if (commandData.parameterData.parameters.Count > 3)
						{
							if (!bool.TryParse(commandData.parameterData.getValue("selectionMustMatchGroupByDefinition"), out selectionMustMatchGroupByDefinition)) selectionMustMatchGroupByDefinition = false;
						}
						else
						{
							selectionMustMatchGroupByDefinition = false;
						}

						// The usual path sets both floors on the group's own ships. The break
						// leaves the switch, so the afterExecute dispatch below still runs.
						if (!selectionMustMatchGroupByDefinition)
						{
							response.setMinimumHull(minimumHull);
							response.setMinimumTurretHull(minimumTurretHull);
							break;
						}

						// The other path builds a list of prefab names from the group's definition
						// items, for example ["Frigate", "Frigate", "Tug"]. It then applies both
						// floors to every world-faction ship at the location whose ship data has
						// one of those prefab names, whether or not that ship belongs to the
						// group.
						var sourceShipDataList = response.missionItemGroupData.items.Select(x => x.shipPresetData.shipPrefabName).ToList();

						var availableShips = mission.location.GetAllShips(mission.state.factionStates.worldFaction, false).Where(x => sourceShipDataList.Contains(x.getGameData<ShipData>().getPrefabName())).ToList();

						for (int i = 0; i < availableShips.Count; i++)
						{
							availableShips[i].setMinHullByFraction(minimumHull);
							availableShips[i].setMinTurretHullByFraction(minimumTurretHull);
						}
					}
					break;
				case "SetMovementOverride":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						var response = mission.missionItemGroups[itemGroup];
						// The override name is matched without regard to letter case, and the
						// result is handed to the group unchanged.
						var movementOverride = (CommandMovementOverride)Enum.Parse(typeof(CommandMovementOverride), commandData.parameterData.getValue("movementOverride"), true);

						response.setMovementOverride(movementOverride);
					}
					break;
				case "SetPassiveTargetAcquisitionRange":
					{
						// One range setting, with customValue defaulting to 0, is applied to each
						// listed group. Every name in the comma-separated list must be a key of
						// missionItemGroups.
						var itemGroups = commandData.parameterData.getValue("itemGroups").Split(',').ToArray();
						var targetAcqusitionRange = (PassiveTargetAcquisitionRange)Enum.Parse(typeof(PassiveTargetAcquisitionRange), commandData.parameterData.getValue("targetAcqusitionRange"), true);
						if (!float.TryParse(commandData.parameterData.getValue("customValue"), out float customValue)) customValue = 0;

						for (int i = 0; i < itemGroups.Length; i++)
						{
							mission.missionItemGroups[itemGroups[i]].setPassiveTargetAcquisitionRange(targetAcqusitionRange, customValue);
						}
					}
					break;
				case "SetWeaponBehaviour":
					{
						// Weapon behaviour comes from the ship AI's enum, read without regard to
						// letter case, and is applied to each comma-separated group in turn.
						var itemGroups = commandData.parameterData.getValue("itemGroups").Split(',').ToArray();
						var weaponBehaviour = (Ship.AI.WeaponBehaviours)Enum.Parse(typeof(Ship.AI.WeaponBehaviours), commandData.parameterData.getValue("weaponBehaviour"), true);

						for (int i = 0; i < itemGroups.Length; i++)
						{
							mission.missionItemGroups[itemGroups[i]].setWeaponBehaviour(weaponBehaviour);
						}
					}
					break;
				case "SetFaction":
					{
						// Although the key is singular, the value is split on commas, so one
						// command can move several groups to the same faction.
						var itemGroups = commandData.parameterData.getValue("itemGroup").Split(',').ToArray();
						if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId)) factionId = 0;
						var faction = mission.state.campaignPackage.factionData.getById(factionId);

						for (int i = 0; i < itemGroups.Length; i++)
						{
							mission.missionItemGroups[itemGroups[i]].setFaction(faction);
						}
					}
					break;
				case "SetHealth":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						// Both health commands default to full hull (1) when the fraction does not
						// parse. The fraction is passed straight to the group, so a value of 0.25
						// sets a quarter of full hull.
						if (!float.TryParse(commandData.parameterData.getValue("fraction"), out float fraction)) fraction = 1;
						mission.missionItemGroups[itemGroup].setHullByFraction(fraction);
					}
					break;
				case "SetTurretsHealth":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						if (!float.TryParse(commandData.parameterData.getValue("fraction"), out float fraction)) fraction = 1;
						mission.missionItemGroups[itemGroup].setTurretsHullByFraction(fraction);
					}
					break;
				case "SetWormholeMode":
					{
						var wormhole = mission.location.starMap.findByRefName(commandData.parameterData.getValue("wormhole"));
						// Entry defaults to allowed. The Contains check keeps enterableWormholes
						// free of duplicates when allowing entry, and disallowing entry removes
						// the wormhole if it is present.
						if (!bool.TryParse(commandData.parameterData.getValue("canBeEntered"), out bool canBeEntered)) canBeEntered = true;

						if (canBeEntered)
						{
							if (!mission.enterableWormholes.Contains(wormhole))
							{
								mission.enterableWormholes.Add(wormhole);
							}
						}
						else
						{
							if (mission.enterableWormholes.Contains(wormhole))
							{
								mission.enterableWormholes.Remove(wormhole);
							}
						}
					}
					break;
				case "ForcePlayerArrival":
					{
						// Takes the stock entries of the player ships waiting in hyperspace at
						// this location. Each one is flagged and a deploy-queue request is fired
						// for it in order.
						var playerShipStocksToJump = ShipStock.getStock(mission.location.hyperspacePlayerShips);
						for (int i = 0; i < playerShipStocksToJump.Count; i++)
						{
							// queue to jump
							playerShipStocksToJump[i].jumpQueued = true;
							Service<SupervisorService>.GetInstance().events.FireDeployQueueAddRequest(playerShipStocksToJump[i]);
						}
					}
					break;
				case "StandingOrderAttack":
					{
						var responseName = commandData.parameterData.getValue("itemGroup");
						var response = mission.missionItemGroups[responseName];

						// Target types other than ItemGroup and ByRule set no order at all.
						var targetType = (StandingOrderAttackType)Enum.Parse(typeof(StandingOrderAttackType), commandData.parameterData.getValue("targetType"), true);

						if (targetType == StandingOrderAttackType.ItemGroup)
						{
							var missionItemGroupToAttack = commandData.parameterData.getValue("itemGroupToAttack");
							var itemGroupToAttack = mission.missionItemGroups[missionItemGroupToAttack];

							// The attack order targets the game objects that the other group
							// returns at this moment. Ships that group adds later are not
							// included.
							var standingOrder = new Ship.AI.JobQueueItem(Ship.AI.Job.Attack, null);
							standingOrder.setTargets(itemGroupToAttack.getGameObjects());
							response.setStandingOrder(standingOrder);
						}
						else if (targetType == StandingOrderAttackType.ByRule)
						{
							if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId))
							{
								factionId = 0;
							}

							var assignedFaction = this.mission.state.campaignPackage.factionData.getById(factionId);

							var rule = commandData.parameterData.getValue("shipData");

							ShipData shipDataToTarget = null;
							// An empty rule, or a ship-data name that GameDataGlobal.find does not
							// resolve, leaves shipDataToTarget null. The order then targets every
							// active ship of the faction lighter than SmallCapital. Otherwise it
							// targets only ships with the same prefab name.
							if (rule != "")
							{
								shipDataToTarget = GameDataGlobal.find<ShipData>(rule);
							}

							var standingOrder = new Ship.AI.JobQueueItem(Ship.AI.Job.Attack, null);
							if (shipDataToTarget == null)
							{
								standingOrder.setTargets(
									mission.location
										.GetAllActiveShips(assignedFaction)
										.Where(x => x.getGameData<ShipData>().weightClass < WeightClasses.SmallCapital)
										.Select(x => x.ops.gameObject).ToList());
							}
							else
							{
								standingOrder.setTargets(
									mission.location
										.GetAllActiveShips(assignedFaction)
										.Where(x => x.getPrefabName() == shipDataToTarget.getPrefabName())
										.Select(x => x.ops.gameObject).ToList());
							}

							response.setStandingOrder(standingOrder);
						}
					}
					break;
				case "StandingOrderCapture":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						var response = mission.missionItemGroups[itemGroup];

						// The capture target is read from the itemGroupToAttack key, the same key
						// the attack order uses.
						var itemGroupToCapture = commandData.parameterData.getValue("itemGroupToAttack");
						var itemGroupToAttack = mission.missionItemGroups[itemGroupToCapture];

						var standingOrder = new Ship.AI.JobQueueItem(Ship.AI.Job.Capture, null);
						standingOrder.setTargets(itemGroupToAttack.getGameObjects());
						response.setStandingOrder(standingOrder);
					}
					break;
				case "StandingOrderGuard":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						var response = mission.missionItemGroups[itemGroup];

						var itemGroupToGuard = commandData.parameterData.getValue("itemGroupToGuard");
						var itemGroupToGuardMig = mission.missionItemGroups[itemGroupToGuard];

						// Guard and capture both target the other group's game objects as they
						// exist when the command runs.
						var standingOrder = new Ship.AI.JobQueueItem(Ship.AI.Job.Guard, null);
						standingOrder.setTargets(itemGroupToGuardMig.getGameObjects());
						response.setStandingOrder(standingOrder);
					}
					break;
				case "StandingOrderMove":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						var response = mission.missionItemGroups[itemGroup];

						var itemGroupToMoveTo = commandData.parameterData.getValue("itemGroupToMoveTo");
						var itemGroupToMoveToMig = mission.missionItemGroups[itemGroupToMoveTo];

						var standingOrder = new Ship.AI.JobQueueItem(Ship.AI.Job.MoveToPosition, null);
						// this is just finding the centre between the targeted item group, but for non staggered in ships, this could be a problem, since some ships
						// will jet off to a position which might not be free
						standingOrder.setTargetFixed(global::Utility.VectorAverage.get(itemGroupToMoveToMig.getGameObjects().Select(x => x.transform.position).ToList()), 2f);

						response.setStandingOrder(standingOrder);
					}
					break;
				case "StandingOrderStop":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						var response = mission.missionItemGroups[itemGroup];

						// An order with Job.None replaces whatever standing order the group had.
						var standingOrder = new Ship.AI.JobQueueItem(Ship.AI.Job.None, null);
						response.setStandingOrder(standingOrder);
					}
					break;
				case "RechargeModules":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						// The group is optional here: an unknown or missing name skips the group
						// recharge and moves on to the station option.
						if (mission.missionItemGroups.ContainsKey(itemGroup))
						{
							mission.missionItemGroups[itemGroup].rechargeModules();
						}

						if (!bool.TryParse(commandData.parameterData.getValue("rechargeAllStationModules"), out bool rechargeAllStationModules)) rechargeAllStationModules = false;
						if (rechargeAllStationModules)
						{
							// When requested, every module attached to the outfitting station of
							// each linked wormhole is set to charged. Links without a station are
							// skipped.
							for (int i = 0; i < mission.location.links.Count; i++)
							{
								var os = mission.location.links[i].GetOutfittingStation();

								if (os == null)
								{
									continue;
								}

								var modules = os.getAllAttached<ModuleStock>().Values.ToList();

								for (int a = 0; a < modules.Count; a++)
								{
									modules[a].setToCharged();
								}
							}
						}
					}
					break;
				case "DestroyItemGroup":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						var response = mission.missionItemGroups[itemGroup];

						// The destroy period defaults to 1 when absent or unparsable.
						if (!float.TryParse(commandData.parameterData.getValue("destroyPeriod"), out float destroyPeriod)) destroyPeriod = 1f;
						response.destroy(destroyPeriod);
					}
					break;
				case "PlaySimpleCutscene":
					{
						var itemGroup = commandData.parameterData.getValue("itemGroup");
						// Chooses what the cutscene is parented to. The source wormhole's local
						// object comes first, then the first ship created by the item group. When
						// neither exists, null is passed on.
						MissionItemGroup missionItemGroup = null;
						if (mission.missionItemGroups.ContainsKey(itemGroup))
						{
							missionItemGroup = mission.missionItemGroups[itemGroup];
						}

						var startingWormhole = mission.location.starMap.findByRefName(commandData.parameterData.getValue("sourceWormhole"));
						GameObject gameObjectToParentTo = null;
						if (startingWormhole != null && startingWormhole.localWormhole != null)
						{
							gameObjectToParentTo = startingWormhole.localWormhole;
						}
						else if (missionItemGroup != null)
						{
							var createdShipOps = missionItemGroup.getCreatedShipOps();
							if (createdShipOps.Count > 0)
							{
								gameObjectToParentTo = createdShipOps[0].gameObject;
							}
						}

						var cutScene = commandData.parameterData.getValue("cutScene");
						// A failed load only logs a warning and skips the event. parentToItem and
						// skipTime are still parsed with bool.Parse, so they must hold true or
						// false even then.
						var track = mission.loadAsset<UnityEngine.Timeline.TimelineAsset>(cutScene);

						if (track == null)
						{
							Service<JALNERO.Console.ConsoleController>.GetInstance().logWarning("Couldn't load Animation/Timeline/Missions/" + cutScene);
						}

						bool parentToItem = bool.Parse(commandData.parameterData.getValue("parentToItem"));
						bool skipTime = bool.Parse(commandData.parameterData.getValue("skipTime"));

						if (track != null)
						{
							Service<SupervisorService>.GetInstance().events.FireSimpleCutsceneCommand(track, gameObjectToParentTo, parentToItem, skipTime);
						}
					}
					break;
				case "PlayCutscene":
					{
						var cutScene = commandData.parameterData.getValue("cutScene");
						// Same load-and-warn pattern as the simple cutscene. The mission's
						// animation tracks are passed along with the timeline.
						var track = mission.loadAsset<UnityEngine.Timeline.TimelineAsset>(cutScene);

						if (track == null)
						{
							Service<JALNERO.Console.ConsoleController>.GetInstance().logWarning("Couldn't load Animation/Timeline/Missions/" + cutScene);
						}

						bool skipTime = bool.Parse(commandData.parameterData.getValue("skipTime"));

						if (track != null)
						{
							Service<SupervisorService>.GetInstance().events.FireCutsceneCommand(track, skipTime, mission.animationTracks);
						}
					}
					break;
				case "TutorialSetElementHighlight":
					{
						var elementName = commandData.parameterData.getValue("elementName");
						// highlighted and visibility use bool.Parse and must hold true or false.
						// guidedMode below uses TryParse and defaults to off.
						var highlighted = bool.Parse(commandData.parameterData.getValue("highlighted"));

						Service<SupervisorService>.GetInstance().events.FireTutorialElementHighlight(elementName, highlighted, null);
					}
					break;
				case "TutorialSetElementVisibility":
					{
						var elementName = commandData.parameterData.getValue("elementName");
						var visibility = bool.Parse(commandData.parameterData.getValue("visibility"));

						Service<SupervisorService>.GetInstance().events.FireTutorialElementVisiblity(elementName, visibility);
					}
					break;
				case "TutorialSetGuidedMode":
					{
						if (!bool.TryParse(commandData.parameterData.getValue("guidedMode"), out var guidedMode)) guidedMode = false;
						Service<SupervisorService>.GetInstance().events.FireTutorialSetGuidedMode(guidedMode);
					}
					break;
				case "TutorialMessage":
					Service<SupervisorService>.GetInstance().events.FireTutorialMessage(mission, commandData);
					break;
			}

			// Follow-up nodes run only after the command itself, in list order. A command that
			// throws above therefore dispatches none of them.
			if (includeAfterExecute)
			{
				for (int i = 0; i < commandData.afterExecute.Count; i++)
				{
					mission.nodeDispatcher(commandData.afterExecute[i]);
				}
			}
		}
	}
}
