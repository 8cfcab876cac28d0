/*
 * Runs the per-ship AI. It keeps the ship's current goal, job, and move and attack actions in a
 * State object, turns a goal's job queue item into a move action and a formation assignment, and
 * chooses targets by faction, filters and distance. The constructor builds a Pather and a Metrics
 * that share this instance, so paths and distance readings follow the state set here.
 * SetupFromGoal is the entry point when a goal arrives: it calls getMoveModeFromOrder and
 * getFormationFromOrder, writes the state, then resets the pather and may rebuild the path.
 * updateMoveAction is then called repeatedly to move between attack, docking and jump phases as
 * distances change, and UpdateHangars throttles itself with hangarTicker.
 */
using System;
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.DFScript.Missions.Items;
using JALNERO.Core.Events;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship.Formations;
using JALNERO.Core.Tactical.TacticalAI;
using UnityEngine;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Supervisor;

namespace JALNERO.Core.Tactical.Ship.AI
{
	public delegate void StateCompletedDelegate();

	/// <summary>
	/// Implements IGameState over AIStateData: only the nested State's data passes through
	/// exportStateData and importStateData.
	/// </summary>
	[Serializable()] public class AIControl: GameState.IGameState<Data.GameState.ShipStateData.ShipTacticalStateData.AIStateData>
	{
		#region variable declaration 

		/// <summary>
		/// Last result of getDestinationPoint. It is reused while destinationPointCacheValid is
		/// true, and clearDestinationPointCache turns that flag off.
		/// </summary>
		private Vector3 destinationPointCache = Vector3.zero;
		public  Vector3 position              = Vector3.zero;
		public  Quaternion rotation = Quaternion.identity;

		/// <summary>
		/// When true, getFormationFromOrder logs the action team leader it resolves to.
		/// </summary>
		public bool outputStateInfo;

		/// <summary>
		/// Holds the active goal, job, move and attack actions and the manoeuvre override. Most
		/// methods here read and write through it rather than keeping their own copies.
		/// </summary>
		public State state;

		/// <summary>
		/// Base manoeuvre behaviour that getManeouverBehaviour returns when the state's override is
		/// Unset.
		/// </summary>
		private ManeouverBehaviours AIManeouverBehaviour;

		public Vector3 snapPositionInterpolateOffset = Vector3.zero;

		/// <summary>
		/// Objects the AI excludes as obstacles. setToIdle empties this list.
		/// </summary>
		public List<GameObject> AIObstacleExclude = new List<GameObject>();

		/// <summary>
		/// Builds and holds the waypoint list. The destination helpers and SetupFromGoal read it
		/// and reset it.
		/// </summary>
		public Pathing.Pather pather;

		/// <summary>
		/// Supplies distances and angles to the current target, which updateMoveAction compares
		/// against its thresholds.
		/// </summary>
		public Metrics                        metrics;

		/// <summary>
		/// World distance between path recalculations. The constructor divides it by movement speed
		/// to get the period of pathUpdateTicker.
		/// </summary>
		public float recalculatePathEveryDistance = 100f;

		private bool destinationPointCacheValid = false;

		public Core.Data.Ship.FlightCharacteristics flightCharacteristics;

		/// <summary>
		/// Child object of the ship, created in the constructor and removed by destroy().
		/// </summary>
		public GameObject marker;
		public OperationsControl ops;
		public GameEvents        events;
		public Ticker pathUpdateTicker;
		public Ticker enemyScanTicker;
		/// <summary>
		/// hangarTicker gates the body of UpdateHangars, so hangar launches and builds are checked
		/// only when it ticks.
		/// </summary>
		public Ticker hangarTicker;

		/// <summary>
		/// Stored by setEnemyPriority. The static helpers convert it to and from its member name.
		/// </summary>
		public enum EnemyPriorities
		{
			Any,
			Fighter,
			CapitalShip
		};

		/// <summary>
		/// Stored by setSubsystemPriority, with Hull as the default. The static helpers convert it
		/// to and from text.
		/// </summary>
		public enum SubsystemPriorities
		{
			Hull,
			Turrets,
			HeavyTurrets,
			LightTurrets,
			AntiFighterTurrets,
			AntiCapitalTurrets
		};

		public enum FighterSuitability
		{
			Hull,
			Turret,
			Fighter,
			Any
		}

		public  SubsystemPriorities AISubsystemPriority = SubsystemPriorities.Hull;
		public  EnemyPriorities     AIEnemyPriority     = EnemyPriorities.Any;

		/// <summary>
		/// Last ship that fired on this one, set by takeFireFrom. findTarget adds it to the enemy
		/// candidates and lets it bypass the range limit.
		/// </summary>
		private OperationsControl recentFireFrom;

		/// <summary>
		/// Cached closest point on the goal's target. GetSingleTargetPoint fills it once, and it is
		/// kept until setToIdle sets it back to null.
		/// </summary>
		[NonSerialized] public GameObject targetPoint;

		public bool forceNextPathUpdate = false;

		/// <summary>
		/// Shared empty set that getAllTargetsOps returns when there is no goal, so callers get a
		/// non-null collection without a new one each call.
		/// </summary>
		private HashSet<OperationsControl> emptyOpsList = new HashSet<OperationsControl>();

		/// <summary>
		/// Jobs for which a ship that is not its action team's leader is first placed in formation.
		/// For these jobs getMoveModeFromOrder returns Formation and getFormationFromOrder follows
		/// the squadron.
		/// </summary>
		public static List<Job> initiallyUseFormationFor = new List<Job>()
		{
			Job.Attack, Job.AttackPart, Job.MoveToPosition, Job.MoveToPositionBackwards
		};

		#endregion variable declaration 
		public AIControl(OperationsControl ops, GameEvents events)
		{
			// With the default 100 and a movement speed of 50 this gives 2. A speed of 1000 gives
			// 0.1, which the next lines raise to the 0.2 floor.
			float moveUpdateTicker = recalculatePathEveryDistance / ops.shipData.flightCharacteristics.movementSpeed;
			if (moveUpdateTicker == 0) moveUpdateTicker  = 5; //divide by 0
			else if (moveUpdateTicker < 0.2f) moveUpdateTicker = 0.2f;
			pathUpdateTicker = new Ticker(moveUpdateTicker); //calculate updates how many times per second based on how far the move speed is
			enemyScanTicker  = new Ticker(1);
			hangarTicker     = new Ticker(2);

			// The marker is parented to the ship's transform so it moves with the ship.
			marker                   = new GameObject("AI Marker");
			marker.transform.parent = ops.gameObject.transform;

			this.ops    = ops;
			this.events = events;
			// State, Pather and Metrics are created after ops and events are set, and each
			// receives this instance.
			state       = new State(this);
			pather =new Pathing.Pather(ops, this);
			metrics = new Metrics(ops, this);
		}


		~AIControl()
		{
		}

		/// <summary>
		/// Idle needs both conditions: there is no active goal, and the state reports that it is
		/// ready for a task.
		/// </summary>
		public bool isIdle()
		{
			return !HasActiveGoal() && state.readyForTask();
		}


		/// <summary>
		/// Goes through State.SetActiveGoal with true as its second argument. ClearActiveGoal does
		/// the same with null.
		/// </summary>
		public void SetActiveGoal(Goal newGoal)
		{
			state.SetActiveGoal(newGoal, true);
		}

		public void ClearActiveGoal()
		{
			state.SetActiveGoal(null, true);
		}

		public bool HasActiveGoal()
		{
			return (GetActiveGoal() != null);
		}

		public Goal GetActiveGoal()
		{
			return state.activeGoal;
		}

		/// <summary>
		/// Returns false when there is no goal instead of failing, so callers need no separate null
		/// check.
		/// </summary>
		public bool ActiveGoalIsValid()
		{
			if (HasActiveGoal())
			{
				return GetActiveGoal().isValid();
			}

			return false;
		}

		/// <summary>
		/// Does nothing for ships without hangar capacity, and otherwise acts only when
		/// hangarTicker fires. It first launches or recalls fighters according to the stock's
		/// launch mode. Then, for AI factions, it builds at most one missing squadron per tick.
		/// </summary>
		public void UpdateHangars()
		{
			if (ops.databaseShip.shipData.hangerCapacity > 0)
			{
				if (hangarTicker.tick())
				{
					// Launch handling runs only while the goal has a single target and an attack
					// action other than None.
					if (ops.aiControl.HasActiveGoal() && ops.aiControl.GetActiveGoal().singleTargetOps != null &&
					    ops.aiControl.state.GetAttackAction() != AttackActions.None)
					{
						switch (ops.databaseShip.shipStock.hangarLaunchMode)
						{
							// WhenFull waits until every hangar is full and ready. WhenReady
							// launches as soon as any hangar is ready.
							case HangarLaunchMode.WhenFull:
								if (ops.hangar.hangarsFullAndReady())
								{
									ops.hangar.launch();
								}

								break;

							case HangarLaunchMode.WhenReady:
								if (ops.hangar.hangarsAnyReady())
								{
									ops.hangar.launch();
								}

								break;

							// For each launched leader whose job is not Dock, a new Dock order
							// toward this ship is given to the whole launched hangar group.
							case HangarLaunchMode.Recall:
								List<ShipStock> launchedLeaders = ops.hangar.getLaunchedSquadronLeaders();
								for (int i = 0; i < launchedLeaders.Count; i++)
								{
									if (launchedLeaders[i].ops.aiControl.state.GetJob() != Job.Dock)
									{
										Orders.giveOrders(ops.hangar.hangarGroupLaunched, new List<GameObject>() {ops.gameObject}, Job.Dock, Orders.QueueMethod.New, false, false, false);
									}
								}

								break;
						}
					}


					// Automatic rebuilding runs only for ships whose faction is AI-controlled.
					if (ops.databaseShip.shipStock.getFaction().isAi)
					{
						List<ShipStock> squadronLeaders = ops.hangar.getSquadronLeaders();

						// Example: with capacity 3 and two leaders, the slot matching below runs.
						// With three leaders it is skipped.
						if (squadronLeaders.Count < ops.databaseShip.shipData.hangerCapacity) //this is a simple competition check, doesn't take into account loud outs
						{
							// Each slot is matched against an unused leader with the same
							// ShipData, and the first unmatched slot gets a new squadron. Example:
							// slots [A, A, B] and leaders [A, B] match slot 0 to leader 0. Slot 1
							// finds no second A, so A is built there. Slot 2 is then skipped
							// because built is set.
							ShipData[] slots = ops.databaseShip.shipStock.hangarAssignment.getSlots();
							List<int>  used  = new List<int>();
							bool       found;
							bool       built = false;
							for (int i = 0; i < slots.Length; i++)
							{
								if (!built)
								{
									found = false;
									// The inner loop stops at the first match, so each slot
									// consumes at most one leader of its type.
									for (int t = 0; t < squadronLeaders.Count; t++)
									{
										if (!used.Contains(t) && squadronLeaders[t].getGameData<ShipData>() == slots[i])
										{
											used.Add(t);
											found = true;
											break;
										}
									}

									if (found == false)
									{
										// Building needs a location. Without one, the slot is only
										// logged and built stays false.
										if (ops.databaseShip.shipStock.getLocation() != null)
										{
											// A null slot builds nothing and leaves built false,
											// so a later slot can still build.
											if (slots[i] != null)
											{
												ops.hangar.buildNewSquadron(slots[i].prefabName);
												built = true;
											}
										}
										else
										{
											Debug.Log("Aborted fighter build (" + i.ToString() + "), I have no location - I'm probably exploding");
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the marker child that the constructor created.
		/// </summary>
		public void destroy()
		{
			GameObject.Destroy(marker);
		}

		//I hate this method, every instance of looking for next waypoints should use Pather.getNextWaypoint
		public Vector3 getDestinationPoint()
		{
			// The point is computed once and reused until clearDestinationPointCache is called,
			// even if the waypoints change in the meantime.
			if (destinationPointCacheValid == false)
			{
				Waypoint targ = pather.getNextWaypoint(false);
				// Falls back in this order: the next waypoint, then the goal's targetPosition for
				// ToPosition and ToPositionBackwards moves, then the ship's own position. The
				// middle branch reads the active goal.
				destinationPointCache = targ != null
					? targ.getPosition()
					: state.GetMoveAction() == MoveActions.ToPosition ||
					  state.GetMoveAction() == MoveActions.ToPositionBackwards
						? GetActiveGoal().targetPosition
						: ops.transform.position;
				destinationPointCacheValid = true;
			}

			return destinationPointCache;
		}

		//I hate this method, every instance of looking for next waypoints should use Pather.getNextWaypoint
		public Quaternion getDestinationRotation()
		{
			// Not cached. It uses the next waypoint's rotation, and otherwise the ship's current
			// rotation whatever the move action.
			Waypoint     targ          = pather.getNextWaypoint(false);
			Quaternion destinationRotation = targ != null
				? targ.getRotation()
				: state.GetMoveAction() == MoveActions.ToPosition ||
				  state.GetMoveAction() == MoveActions.ToPositionBackwards
					? ops.transform.rotation
					: ops.transform.rotation;
			return destinationRotation;
		}

		//I hate this method, every instance of looking for next waypoints should use Pather.getNextWaypoint
		public float getDestinationRotationDistance()
		{
			// Uses the waypoint's matchRotationDistance, and otherwise twice the ship radius, e.g.
			// 20 for a radius of 10.
			Waypoint     targ       = pather.getNextWaypoint(false);
			float destinationRotationDistance = targ != null
				? targ.matchRotationDistance
				: state.GetMoveAction() == MoveActions.ToPosition ||
				  state.GetMoveAction() == MoveActions.ToPositionBackwards
					? ops.radius * 2f
					: ops.radius * 2f;
			return destinationRotationDistance;
		}

		//---------------------------------------------------------
		/// <summary>
		/// checks if a ship can accept an order based on capabilities
		/// </summary>
		/// <param name="order"> the order being given to the ship</param>
		public bool canAcceptOrder(JobQueueItem order)
		{
			// Starts as accepted, and each failed check turns this off. Nothing turns it back on,
			// so a single refusing capture target rejects the whole order.
			bool accepted = true;

			if (order.job == Job.Dock)
			{
				if (ops.isDockable() == false)
				{
					accepted = false;
				}
			}

			if (order.job == Job.Capture)
			{
				if (ops.databaseShip.shipData.canCapture == false)
				{
					accepted = false;
				}

				// Each target's command docking mode must admit this ship. None refuses every
				// ship, and SpecificType needs this ship's data to equal the target's allowed ship
				// type.
				foreach (OperationsControl target in order.targetOps)
				{
					if (target.databaseShip.shipStock.commandDockingMode == CommandDockingModes.None)
					{
						accepted = false;
					}
					else if (target.databaseShip.shipStock.commandDockingMode == CommandDockingModes.SpecificType && ops.databaseShip.shipData != target.databaseShip.shipStock.commandDockingShipType)
					{
						accepted = false;
					}
					else if (target.databaseShip.shipStock.commandDockingMode == CommandDockingModes.SpecificGroup)
					{
						// For SpecificGroup, this ship's mission group refName must equal the
						// target's commandDockingItemGroup. A ship with no group is refused.
						MissionItemGroup group = ops.missionInfo.getMissionGroupRefName();
						if (group == null)
						{
							accepted = false;
						}
						else if (group.missionItemGroupData.refName != target.databaseShip.shipStock.commandDockingItemGroup)
						{
							accepted = false;
						}
					}
				}
			}

			// Mining orders need canMine on this ship's data.
			if (order.job == Job.Mine)
			{
				if (ops.databaseShip.shipData.canMine == false)
					accepted = false;
			}

			return accepted;
		}


		//----------

		private void initFromOps(OperationsControl ops)
		{
			// Copies the flight characteristics reference from the ship's database data.
			this.flightCharacteristics = ops.databaseShip.shipData.flightCharacteristics;
		}

		/// <summary>
		/// A target is allowed when its flight mode is in this ship's canTarget list. In repair
		/// mode, a ship whose hull is already repaired is also refused.
		/// </summary>
		public bool targetAllowed(OperationsControl potentialTarget, bool forRepair = false)
		{
			//Check whether this behaviour allows this ship to be a target to this ship
			if (!ops.databaseShip.shipData.canTarget.Contains(potentialTarget.shipData.flightMode))
				return false;

			if(forRepair && potentialTarget.databaseShip.shipStock.isHullRepaired()) return false;
			
			return true;
		}

		/// <summary>
		/// When a launched craft fires on a ship that was not launched itself, the craft's launcher
		/// is recorded instead. A launched ship hit by another craft records the firing craft.
		/// </summary>
		public void takeFireFrom(OperationsControl firing)
		{
			if (firing.launchedFrom != null && ops.launchedFrom == null)
			{
				recentFireFrom = firing.launchedFrom;
				return;
			}

			recentFireFrom = firing;
		}

		public GameObject getSingleTarget()
		{
			if (!HasActiveGoal())
				return null;

			return GetActiveGoal().singleTarget;
		}

		public OperationsControl getSingleTargetOps()
		{
			if (!HasActiveGoal())
				return null;

			return GetActiveGoal().singleTargetOps;
		}

		/// <summary>
		/// Returns the cached point if there is one. Otherwise it finds the target's point closest
		/// to this ship's current position, stores it and returns it.
		/// </summary>
		public GameObject GetSingleTargetPoint()
		{
			if (targetPoint != null)
				return targetPoint;

			OperationsControl singleTargetOps = getSingleTargetOps();
			if (singleTargetOps == null)
				return null;

			targetPoint = singleTargetOps.GetClosestTargetPoint(ops.myTransform.position);
			return targetPoint;
		}

		public ITargettablePart getTargettedPart()
		{
			if (!HasActiveGoal())
				return null;

			return GetActiveGoal().targettedPart;
		}

		/// <summary>
		/// Prefers the object of the targeted part, and falls back to the single target point.
		/// </summary>
		public GameObject getSpecificTarget()
		{
			if (getTargettedPart() != null)
				return getTargettedPart().getGameObject();

			return GetSingleTargetPoint();
		}
		//------
		public OperationsControl findTarget(List<FlightModes> targetTypes, IShipWeaponController forTurret = null, bool enemies = true, float limitToRange = float.PositiveInfinity, GameObject fromShip = null)
		{
			// Scans enemy ships, or with enemies false this faction's own ships, and returns the
			// one closest to the measuring point that passes every filter. Returns null if none
			// passes. Both the distance rule and the filters depend on the automatic manoeuvre
			// behaviour.
			Faction aiFaction = ops.iff.faction;
			IList<OperationsControl> searchSet;
			if (enemies)
			{
				searchSet = IFFManager.getEnemyFactionOps(aiFaction);
				// The last attacker is appended when its faction is an enemy of this ship's
				// faction, so it is among the candidates.
				if (recentFireFrom != null && ops.databaseShip.shipStock.getFaction().hasEnemy(recentFireFrom.databaseShip.shipStock.getFaction().factionId))
				{
					searchSet.Add(recentFireFrom);
				}
			}
			else
				searchSet = IFFManager.getFactionOps(aiFaction);
			// patrolSet records that a best candidate exists in Maneouver mode. The hold-station
			// branch uses target != null for the same purpose.
			OperationsControl target = null;
			bool patrolSet = false;
			float bestRange = 0;
			ManeouverBehaviours maneouverBehaviour = getAutoManeouverBehaviour();
			
			// Distances in Maneouver mode are measured from fromShip when it is given, and
			// otherwise from this ship.
			Vector3 measurePoint = ops.myTransform.position;
			if (fromShip != null)
			{
				measurePoint = fromShip.transform.position;
			}
			
			if (searchSet.Count > 0)
			{
				for (int round = 0; round < searchSet.Count; round++)
				{
					OperationsControl targetOps   = searchSet[round];
					Hull              targetObj   = targetOps.getHullObject();
					GameObject        targetPoint = targetOps.GetClosestTargetPoint(measurePoint);
					ops.hasDebugOutput();
					if (targetOps.myTransform == null)
					{
						Debug.Log(targetOps.databaseShip.shipStock.refName);
						Debug.Log(targetOps.transform);
					}
					// Skips hulls marked for death, undercover ships and ships that cannot be
					// passively targeted.
					if (targetObj != null && targetObj.markedForDeath == false && targetOps.databaseShip.shipData.isUndercover == false && targetOps.databaseShip.shipData.canBePassivelyTargetted)
					{
						// Without a turret, the ship-level targetAllowed check applies, in repair
						// mode when searching friendly ships. With a turret, the turret must be
						// available for the ship, allowed to target it and able to hit its closest
						// target point.
						if ((forTurret == null && targetAllowed(targetOps, !enemies)) || (forTurret != null &&
						                          forTurret.isAvailableToTarget(targetOps) && forTurret.targetAllowed(targetOps, null) && forTurret.targetHittable(targetPoint)))
						{
							if (ops.hasDebugOutput()) Debug.Log(targetOps.shipData.prefabName);
							if (maneouverBehaviour == ManeouverBehaviours.Maneouver)
							{
								float distance = Vector3.Distance(targetOps.myTransform.position, measurePoint);
								// The range limit is waived when it is infinite or when the
								// candidate is the recent attacker. Example: with a limit of 500
								// and candidates at 300 and 200, the one at 200 wins. A recent
								// attacker at 900 still competes, but loses to the one at 200.
								if (distance <= limitToRange || float.IsInfinity(limitToRange) || recentFireFrom==targetOps)
								{
									if (patrolSet)
									{
										if (distance < bestRange)
										{
											bestRange = distance;
											target    = targetOps;
											patrolSet = true;
										}
									}
									else
									{
										bestRange = distance;
										target    = targetOps;
										patrolSet = true;
									}
								}
							}
							else if (maneouverBehaviour == ManeouverBehaviours.HoldStation || maneouverBehaviour == ManeouverBehaviours.HoldStationAndRotate)
							{
								// Holding ships measure from their own position, ignore fromShip
								// and limitToRange, and accept only targets within their maximum
								// weapons range.
								float distance = Vector3.Distance(targetOps.myTransform.position, ops.myTransform.position);
								if (distance <= ops.getMaxWeaponsRange())
								{
									if (target != null)
									{
										if (distance < bestRange)
										{
											bestRange = distance;
											target    = targetOps;
										}
									}
									else
									{
										bestRange = distance;
										target    = targetOps;
									}
								}
							}
						}
					}
				}
			}

			return target;
		}
		/// <summary>
		/// gets the maneouver behaviour, allowing the AI to dictate different values over this.
		/// use this rather than getManeouverBehaviour
		/// </summary>
		/// <returns></returns>
		public ManeouverBehaviours getAutoManeouverBehaviour()
		{
			// Ships of the local player's faction hold station, and also rotate when they are
			// Frigate class or heavier. Every other ship manoeuvres.
			if (ops.databaseShip.shipStock.getFaction() == Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction)
			{
				if (ops.databaseShip.shipData.weightClass >= WeightClass.Frigate)
				{
					return ManeouverBehaviours.HoldStationAndRotate;
				}
				else return ManeouverBehaviours.HoldStation;
			}
			return ManeouverBehaviours.Maneouver;
		}

		/// <summary>
		/// gets the maneouver behaviour
		/// </summary>
		/// <returns></returns>
		public ManeouverBehaviours getManeouverBehaviour()
		{
			// The state's override wins unless it is Unset.
			if (state.maneouverBehaviourOverride != ManeouverBehaviours.Unset)
				return state.maneouverBehaviourOverride;

			return AIManeouverBehaviour;
		}

		public void setManeouverBehaviour(ManeouverBehaviours mb)
		{
			AIManeouverBehaviour = mb;
		}

		/// <summary>
		/// Weapon behaviour, attack range mode and stance are stored on the ship stock. The setters
		/// do nothing when databaseShip is null.
		/// </summary>
		public WeaponBehaviours getWeaponBehaviour()
		{
			return ops.databaseShip.shipStock.getWeaponBehaviour();
		}

		public void setWeaponBehaviour(WeaponBehaviours wb)
		{
			if (ops.databaseShip != null)
			{
				ops.databaseShip.shipStock.setWeaponBehaviour(wb);
			}
		}

		public AttackRangeMode GetAttackRangeMode()
		{
			return ops.databaseShip.shipStock.GetAttackRangeMode();
		}

		public void SetAttackRangeMode(AttackRangeMode arm)
		{
			if (ops.databaseShip != null)
			{
				ops.databaseShip.shipStock.SetAttackRangeMode(arm);
			}
		}

		public void SetStance(Stances newStance)
		{
			if (ops.databaseShip != null)
			{
				ops.databaseShip.shipStock.SetStance(newStance);
			}
		}

		public SubsystemPriorities getSubsystemPriority()
		{
			return AISubsystemPriority;
		}

		public void setSubsystemPriority(SubsystemPriorities sp)
		{
			AISubsystemPriority = sp;
		}

		public void setEnemyPriority(EnemyPriorities ep)
		{
			AIEnemyPriority = ep;
		}

		public EnemyPriorities getEnemyPriority()
		{
			return AIEnemyPriority;
		}

		/// <summary>
		/// Clears the move and attack actions and the override, but unlike resetState it keeps the
		/// job.
		/// </summary>
		public void setStop()
		{
			state.SetMoveAction(MoveActions.None);
			state.SetAttackAction(AttackActions.None);
			state.maneouverBehaviourOverride = ManeouverBehaviours.Unset;
		}

		public static string subsystemTargetPriorityToString(SubsystemPriorities sType)
		{
			return sType.ToString();
		}

		/// <summary>
		/// Enum.Parse is case-sensitive here and throws on a name that is not a member.
		/// </summary>
		public static SubsystemPriorities subsystemTargetPriorityFromString(string name)
		{
			return (SubsystemPriorities) Enum.Parse(typeof(SubsystemPriorities), name);
		}

		public static string enemyPriorityToString(EnemyPriorities eType)
		{
			return eType.ToString();
		}

		public static EnemyPriorities enemyPriorityFromString(string name)
		{
			return (EnemyPriorities) Enum.Parse(typeof(EnemyPriorities), name);
		}

		/// <summary>
		/// Takes over another ship's goal, then copies its state. SetActiveGoal runs before
		/// CopyFrom.
		/// </summary>
		public void inheritStatus(OperationsControl inheritFrom, Formations.FormationType fType, bool useBackupQueue = false)
		{
			ops.aiControl.SetActiveGoal(inheritFrom.aiControl.GetActiveGoal());
			ops.aiControl.state.CopyFrom(inheritFrom.aiControl.state);
		}


		/// <summary>
		/// A Formation move action is kept. Every other move action, the attack action, the job and
		/// the override are cleared.
		/// </summary>
		public void resetState()
		{
			state.SetAttackAction(AttackActions.None);
			state.maneouverBehaviourOverride = ManeouverBehaviours.Unset;
			state.SetJob(Job.None);
			if(state.GetMoveAction()!=MoveActions.Formation) state.SetMoveAction(MoveActions.None);
		}

		public void clearDestinationPointCache()
		{
			destinationPointCacheValid = false;
		}

		//----------------------------------------
		public void setToIdle()
		{
			// Clears AI state only when there is no goal, or when the active job item exists and
			// is deletable. An undeletable item, or a goal with no item, leaves everything as it
			// is. The goal itself is not cleared here.
			if ((HasActiveGoal() && GetActiveGoal().activeJob.jobQueueItem != null && GetActiveGoal().activeJob.jobQueueItem.undeletable == false) || HasActiveGoal() == false)
			{
				ReleaseJob();
				targetPoint=null;
				AIObstacleExclude.Clear();
				resetState();
				ops.clearTurretTargets();
				if (pather != null)
				{
					pather.waypoints.Clear();
				}
			}
		}

		public void ReturnToOwnFormation()
		{
			// A squadron leader recomputes its move action from the current order, or stops when
			// it has no goal.
			if (ops.formationNode.isAssignedToOwn(FormationType.Squadron))
			{
				if (ops.aiControl.HasActiveGoal())
				{
					state.SetMoveAction(this.getMoveModeFromOrder(GetActiveGoal().activeJob.jobQueueItem));
				}
				else
				{
					state.SetMoveAction(MoveActions.None);
				}
			}

			// The ship then owns its own Formation. If that formation holds more than one ship, it
			// is rebuilt under a new leader.
			if (ops.formationNode.isAssignedToOwn(FormationType.Formation) == false)
			{
				ops.formationNode.assignToOwn(FormationType.Formation);
			}
			if(ops.formationNode.getMyFormation(FormationType.Formation).ships.Count > 1){
				ops.formationNode.getMyFormation(FormationType.Formation).recreateWithNewLeader();
			}
		}

		public void reset()
		{
			// setToIdle runs first. If the goal's item is deletable, the ship is then unassigned
			// from the goal and removed from the item's action team. An undeletable item is left
			// untouched by both steps.
			setToIdle();

			if (HasActiveGoal())
			{
				if (!GetActiveGoal().activeJob.jobQueueItem.undeletable)

				{
					ActionTeam tm = GetActiveGoal().activeJob.jobQueueItem.actionTeam;
					GetActiveGoal().UnassignShip(ops);
					tm.remove(ops);
				}
			}
		}

		public void ReleaseJob()
		{
			Job job = state.GetJob();
			
			switch (job)
			{
				case Job.Capture:
					break;
			}
		}

		/// <summary>
		/// After a Mine job ends, the ship mines again if it has free ore storage and something
		/// minable is near. Otherwise it drops off any ore it carries. After a drop-off it returns
		/// to mining. Each order is added to the queue rather than replacing it.
		/// </summary>
		public void AutomaticFollowUpOrder(Job jobBeingCancelled)
		{
			if (jobBeingCancelled == Job.Mine)
			{
				if (ops.databaseShip.shipStock.getOre() < ops.shipData.oreStorage)
				{
					if (ops.mining.getNearestMineable(false) != null)
					{
						Orders.giveMineNearestOrder(new List<OperationsControl>() {ops}, Orders.QueueMethod.Add , true, true);
						return;
					}
				}
				if (ops.databaseShip.shipStock.getOre() > 0)
				{
					Orders.giveResourceDropoffNearestOrder(new List<OperationsControl>() {ops}, Orders.QueueMethod.Add, true, true);
				}
			}
			else if (jobBeingCancelled == Job.ResourceDropoff)
			{
				Orders.giveMineNearestOrder(new List<OperationsControl>() {ops},Orders.QueueMethod.Add, true, true);
			}
		}

	

		public void SetupFromGoal(Goal newGoal)
		{
			// The move action and formation are derived from the goal's active job item before any
			// state is written.
			MoveActions needed = getMoveModeFromOrder(newGoal.activeJob.jobQueueItem);
			Formation formation       = getFormationFromOrder(newGoal);
			FormationType assignNewFormationType = newGoal.activeJob.jobQueueItem.formationType;
			FormationShapes      shapeNeeded         = newGoal.activeJob.jobQueueItem.formationShape;

			// A requested shape is applied only to a formation this ship owns of the requested
			// type.
			if (shapeNeeded != FormationShapes.Unset)
			{
				if (ops.formationNode.isAssignedToOwn(assignNewFormationType))
				{
					ops.formationNode.getMyFormation(assignNewFormationType).setShape(shapeNeeded);
				}
			}

			// When the order yields no formation, the ship's lowest formation assignment and its
			// type are used.
			if (formation == null)
			{
				formation = ops.formationNode.getLowestFormationAssignment();
				assignNewFormationType = formation.formationType; //assign the same type
			}

			// Moves other than Formation give the ship its own Formation, and Formation moves join
			// the chosen formation. The switch below may change this again.
			if (needed != MoveActions.Formation)
			{
				ops.formationNode.assignToOwn(FormationType.Formation);
			}
			else
			{
				ops.formationNode.assignTo(formation);
			}


			
			// The goal, job, override, avoidance and move action are written only after the
			// formation assignment is settled.
			state.activeGoal = newGoal;
			state.SetJob(newGoal.activeJob.jobQueueItem.job);
			state.maneouverBehaviourOverride = newGoal.activeJob.jobQueueItem.maneouverBehaviourOverride;
			state.SetAvoidance(newGoal.activeJob.jobQueueItem.avoidance);
			state.SetMoveAction(needed);
			// Only an explicit Attack in the order sets an attack action. Any other value becomes
			// None.
			if (newGoal.activeJob.jobQueueItem.aiAttackAction == AttackActions.Attack)
			{
				state.SetAttackAction(AttackActions.Attack);
			}
			else
			{
				state.SetAttackAction(AttackActions.None);
			}

			switch (needed)
			{
				case MoveActions.AttackOrbit:
				case MoveActions.AttackRun:
				case MoveActions.AttackRunDecay:
				case MoveActions.AttackHoming:
				case MoveActions.AttackRanged:
					ops.formationNode.assignToOwn(FormationType.Formation);
					break;
				case MoveActions.ToPosition:
				case MoveActions.ToPositionBackwards:
					ops.formationNode.assignToOwn(FormationType.Formation);
					break;
				// A jump gate target is intercepted alone. A local-player target of Cruiser class
				// or heavier makes this ship join its squadron leader's Formation. Other targets
				// leave the assignment unchanged.
				case MoveActions.Intercept:
					OperationsControl interceptTarget = newGoal.singleTargetOps;
					if (interceptTarget != null)
					{
						if (interceptTarget.databaseShip.shipData.isJumpGate)
						{
							ops.formationNode.assignToOwn(FormationType.Formation);
						}
						else
						{
							FormationNode targetNode = interceptTarget.formationNode;
							if (interceptTarget.databaseShip.shipData.weightClass >= WeightClass.Cruiser && interceptTarget.iff.faction==Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction)
							{
								ops.formationNode.assignTo(targetNode.getSquadronLeader().getAssignedFormation(FormationType.Formation));
							}
						}
					}
					break;
				case MoveActions.Formation:
					if (formation.GetOwner() == null)
					{
						Debug.Log("Formation with null owner: " + formation.formationType, ops);
					}

					ops.formationNode.assignTo(formation);
					break;
			}

			pather.reset(); //using this to set the AIpath time so the ship doesn't decide to do it's immediate AI update right away
			// A path is built only for a valid goal, when the ship leads its own Formation and the
			// pather has no last waypoint.
			if(newGoal.isValid() && ops.formationNode.isAssignedToOwn(FormationType.Formation) && pather.getLastWaypoint()==null){
				pather.createAIPath(); //waiting until this to recalc the path, so there's no wasted calculation, because in the other cases, the ship is already in full or hold formation.
			}
		}


		/// <summary>
		/// Leaders, and any ship on a job outside initiallyUseFormationFor, get a formation by job
		/// type. Other ships follow: a squadron leader takes the action team leader's Formation,
		/// and a member takes its assigned Squadron.
		/// </summary>
		public Formation getFormationFromOrder(Goal goal)
		{
			Formation result = null;
			if (goal.activeJob.jobQueueItem.actionTeam.getLeader() == ops || initiallyUseFormationFor.Contains(goal.activeJob.jobQueueItem.job)==false)
			{
				switch (goal.activeJob.jobQueueItem.job)
				{
					case Job.None:
						break;
					case Job.Attack:
					case Job.AttackPart:
					case Job.Intercept:
					case Job.MoveToPosition:
					case Job.MoveToPositionBackwards:
						result = ops.formationNode.getMyFormation(FormationType.Formation);
						break;
					case Job.Capture:
					case Job.JoinFormation:
					case Job.Mine:
					case Job.ResourceDropoff:
						// These jobs join the target's assigned formation of
						// goal.targetFormationType, so singleTargetOps must be set.
						result = goal.singleTargetOps.formationNode.getAssignedFormation(goal.targetFormationType);
						break;
					case Job.FormationShapeSet:
						FormationType which = goal.targetFormationType;
						result = ops.formationNode.getMyFormation(which);
						break;
				}
			}
			else
			{
				if (ops.formationNode.isAssignedToOwn(FormationType.Squadron))
				{
					if (outputStateInfo) Debug.Log("Action team leader (" + goal.activeJob.jobQueueItem.job + "):" + goal.activeJob.jobQueueItem.actionTeam.getLeader());
					result = goal.activeJob.jobQueueItem.actionTeam.getLeader().formationNode.getMyFormation(FormationType.Formation);
				}
				else
				{
					result = ops.formationNode.getAssignedFormation(FormationType.Squadron);
				}
			}
			return result;
		}

		public MoveActions getMoveModeFromOrder(JobQueueItem jqi)
		{
			// Starts from the order's move action. Attack orders switch to the ship's default
			// attack method and JoinFormation forces Formation. Non-leaders on jobs in
			// initiallyUseFormationFor always get Formation. The switch can also change formation
			// assignments as it goes.
			MoveActions result = jqi.aiMoveAction;
            
			if (jqi.actionTeam.getLeader() == ops || initiallyUseFormationFor.Contains(jqi.job)==false)
			{
				if (jqi.aiAttackAction == AttackActions.Attack)
				{
					result = ops.databaseShip.shipData.defaultAttackMethod;
				}

				if (jqi.job == Job.JoinFormation)
				{
					result = MoveActions.Formation;
				}


				switch (result)
				{
					case MoveActions.AttackOrbit:
					case MoveActions.AttackRun:
					case MoveActions.AttackRunDecay:
					case MoveActions.AttackHoming:
						// A ship that does not own a Squadron turns an attack move into Formation.
						// A squadron leader is made to own Formation and GroupFormation as needed.
						if (ops.formationNode.isAssignedToOwnForAll())
						{
							if (ops.databaseShip.shipStock.getPrefabName() == "Prefabs/Units/Ships/gghyperspacebomber")
								Debug.Log("I am assigned to all my own formations somehow!");
						}
						else
						{
							//not an attack or dock condition, assume any of the below
							if (!ops.formationNode.isAssignedToOwn(FormationType.Squadron))
							{
								result = MoveActions.Formation;
							}
							else if (!ops.formationNode.isAssignedToOwn(FormationType.Formation))
							{
								ops.formationNode.assignToOwn(FormationType.Formation);
								ops.formationNode.assignToOwn(FormationType.GroupFormation);
							}
							else if (!ops.formationNode.isAssignedToOwn(FormationType.GroupFormation))
							{
								ops.formationNode.assignToOwn(FormationType.GroupFormation);
							}
						}

						break;
					case MoveActions.ToPosition:
					case MoveActions.AttackRanged:
					case MoveActions.ToPositionBackwards:
						// Position moves and ranged attacks only make sure the ship owns a
						// GroupFormation.
						if (!ops.formationNode.isAssignedToOwn(FormationType.GroupFormation))
						{
							ops.formationNode.assignToOwn(FormationType.GroupFormation);
						}

						break;
					case MoveActions.DockHangar:
					case MoveActions.DockHangarQueue:
					case MoveActions.JumpOutQueue:
					case MoveActions.Intercept:
					case MoveActions.DockSurfaceQueue:
						// Queued docking, queued jump-out and intercept moves stay only for
						// squadron leaders. Members follow in formation.
						if (!ops.formationNode.isAssignedToOwn(FormationType.Squadron))
						{
							result = MoveActions.Formation;
						}

						break;
					case MoveActions.DockSurface:
						// Surface docking makes sure the ship owns its own Formation.
						if (!ops.formationNode.isAssignedToOwn(FormationType.Formation))
						{
							ops.formationNode.assignToOwn(FormationType.Formation);
						}

						break;
				}
			}
			else
			{
				result = MoveActions.Formation;
			}

			return result;
		}

		//returns a list of all targets that are being sent/have been sent a command for
		public List<GameObject> getAllTargets()
		{
			if (HasActiveGoal())
			{
				return GetActiveGoal().activeJob.jobQueueItem.getExistingTargets();
			}

			return new List<GameObject>();
		}

		public HashSet<OperationsControl> getAllTargetsOps()
		{
			if (HasActiveGoal())
			{
				// Returns the item's own targetOps set, not a copy.
				return GetActiveGoal().activeJob.jobQueueItem.targetOps;
			}

			return emptyOpsList;
		}


		//changes the AI behaviour based on the situation, it's awful, needs ECS integration
		public void updateMoveAction()
		{
			// Called repeatedly to switch phases. lastWaypoint gates only the second half of this
			// method.
			Waypoint lastWaypoint = pather.getLastAIPath();
			
			//if we are attacking, and we are a squadron leader that isn't moving in direct formation, we are close to our target.
			// we need to change these defaults to match the behaviour again.
			if (ops.formationNode.isAssignedToOwn(FormationType.Squadron) && ops.formationNode.isAssignedToOwn(FormationType.Formation)==false)
			{
				float distanceToAttackTarget;
				// Other jobs count as distance 0, but the split below runs only for Attack and
				// AttackPart.
				if (state.GetJob() == Job.Attack)
				{
					distanceToAttackTarget = Vector3.Distance(ops.transform.position, getSingleTarget().transform.position);
				}
				else if (state.GetJob() == Job.AttackPart)
				{
					distanceToAttackTarget =
						Vector3.Distance(ops.transform.position, getTargettedPart().getOps().transform.position);
				}
				else distanceToAttackTarget = 0;

				if (ops.databaseShip.shipData.defaultAttackMethod != MoveActions.AttackRanged)
				{
					if (state.GetJob() == Job.Attack || state.GetJob() == Job.AttackPart)
					{
						if (distanceToAttackTarget < ops.getMaxEngagementRange()*1.5f)
						{
							// The ship list is copied before the loop, which reassigns each ship.
							List<OperationsControl> shipsToUpdate = new List<OperationsControl>(ops.formationNode.getAssignedFormation(FormationType.Formation).ships);
							for (int i = 0; i < shipsToUpdate.Count; i++)
							{
								shipsToUpdate[i].formationNode.assignToOwn(FormationType.Formation);
								shipsToUpdate[i].aiControl.state.SetMoveAction(shipsToUpdate[i].databaseShip.shipData.defaultAttackMethod);
							}
						}
					}
				}
			}


			
			//check for these conditions by looking at the distance / angle to the next waypoint
			if (lastWaypoint != null)
			{
				switch (state.GetMoveAction())
				{
					case MoveActions.JumpOut:
					case MoveActions.Intercept:
					case MoveActions.AttackHoming:
					case MoveActions.AttackRanged:
						break;

					// The run switches to decay when the raycast distance drops below the smaller
					// of 15 radii plus the turn distance and half the engagement range. Example:
					// radius 10, turn distance 50 and range 600 give min(200, 300) = 200. The path
					// is rebuilt for the new move.
					case MoveActions.AttackRun:
						if (metrics.distanceToAITargetRaycast <
						    Mathf.Min(ops.radius * 15f + metrics.turnDistance, ops.getMaxEngagementRange()/2))
						{
							state.SetMoveAction(MoveActions.AttackRunDecay);
							pather.reset();
							pather.createAIPath();
						}

						break;

					case MoveActions.AttackRunDecay:
						// Closer than 40 units to the target, the run restarts and the path is
						// rebuilt.
						if (metrics.distanceToTarget < 40f)
						{
							state.SetMoveAction(MoveActions.AttackRun); // Don't fire directly (almost impossible to hit) - hugger range
							pather.reset();
							pather.createAIPath();
						}

						break;

					case MoveActions.DockHangarQueue:
						// The ship switches to DockHangar when it is first in the queue, the
						// docking point is ready and it is within two radii. A squadron leader's
						// squadron then takes the Crocodile shape.
						if (getSingleTargetOps().hangar.getDockingQueuePosition(getTargettedPart().getGameObject(), ops) == 0)
						{
							if (getSingleTargetOps().hangar.getDockingPointReady(getTargettedPart().getGameObject().transform))
							{
								//just check the ship is near to the docking point and it's in it's queue position
								if (metrics.distanceToTarget < (ops.radius * 2f))
								{
									state.SetMoveAction(MoveActions.DockHangar);
									if (ops.formationNode.isAssignedToOwn(FormationType.Squadron))
									{
										ops.formationNode.getMyFormation(FormationType.Squadron).setShape(FormationShapes.Crocodile);
									}
								}
							}
						}

						break;

					case MoveActions.DockSurfaceQueue:
						OperationsControl targetOps          = getSingleTargetOps();
						SurfaceDockPoint  targetSurfaceDockPoint = null;
						// The targeted part is cast to SurfaceDockPoint. The ship switches to
						// DockSurface when it is first in that point's queue, and claims the point
						// through inUseBy.
						targetSurfaceDockPoint = (SurfaceDockPoint) getTargettedPart();

						if (getTargettedPart() != null)
						{
							if (targetSurfaceDockPoint.GetQueuePosition(ops) == 0)
							{
								state.SetMoveAction(MoveActions.DockSurface);
								targetSurfaceDockPoint.inUseBy = ops;
							}
						}

						break;

					case MoveActions.JumpOutQueue:
						// Within 20 radii a squadron takes the Crocodile shape. Within 2 radii, at
						// an angle under 5 and in jump position at the target's exit traffic, the
						// ship switches to JumpOut.
						if (metrics.distanceToTarget<ops.radius*20 && ops.formationNode.isAssignedToOwn(FormationType.Squadron) && ops.formationNode.getMyFormation(FormationType.Squadron).shape!=FormationShapes.Crocodile)
						{
							ops.formationNode.getMyFormation(FormationType.Squadron).setShape(FormationShapes.Crocodile);
						}
						if(metrics.distanceToTarget<ops.radius*2 && metrics.angleToMatchTarget<5 && GetActiveGoal().singleTargetOps != null && GetActiveGoal().singleTargetOps.wormholeTraffic.exitTraffic.inJumpPosition(ops)){
							state.SetMoveAction(MoveActions.JumpOut);
							Debug.Log("I'm done queuing");
						}

						break;
				}
			}
		}

		//wait until the intercept has happened before queueing up the next item. Intercept jobs with targetPosition have no target, so any ship will do it.

		public bool isIntercepting(OperationsControl targetOps)
		{
			// Tests a MoveToPosition goal: true when targetOps is within targetPositionRadius of
			// targetPosition. For example, a radius of 50 and a distance of 30 give true.
			if (HasActiveGoal() && GetActiveGoal().activeJob.jobQueueItem.job == Job.MoveToPosition)
			{
				if (Vector3.Distance(targetOps.transform.position, GetActiveGoal().targetPosition) <=
				    GetActiveGoal().targetPositionRadius)
					return true;
			}

			return false;
		}

		public bool isAttacking(OperationsControl targetOps)
		{
			// The following predicates are true only when the active job matches and targetOps is
			// among the item's targets.
			if (HasActiveGoal() && GetActiveGoal().activeJob.jobQueueItem.job == Job.Attack)
			{
				if (GetActiveGoal().activeJob.jobQueueItem.targetOps.Contains(targetOps))
					return true;
			}

			return false;
		}

		public bool isAttackingTurrets(OperationsControl targetOps)
		{
			// Only the first targeted part's ship is compared.
			if (HasActiveGoal() && GetActiveGoal().activeJob.jobQueueItem.job == Job.AttackPart)
				if (GetActiveGoal().activeJob.jobQueueItem.targettedParts.Count > 0)
					if (GetActiveGoal().activeJob.jobQueueItem.targettedParts[0].getOps() == targetOps)
						return true;

			return false;
		}

		public bool isCapturing(OperationsControl targetOps)
		{
			if (HasActiveGoal() && GetActiveGoal().activeJob.jobQueueItem.job == Job.Capture)
			{
				if (GetActiveGoal().activeJob.jobQueueItem.targetOps.Contains(targetOps))
					return true;
			}

			return false;
		}

		public bool isMining()
		{
			// True for any active Mine job, whatever the target.
			if (HasActiveGoal() && GetActiveGoal().activeJob.jobQueueItem.job == Job.Mine)
			{
				return true;
			}

			return false;
		}

		public bool isDocking(OperationsControl targetOps)
		{
			if (HasActiveGoal() &&GetActiveGoal().activeJob.jobQueueItem.job == Job.Dock)
			{
				if (GetActiveGoal().activeJob.jobQueueItem.targetOps.Contains(targetOps))
					return true;
			}

			return false;
		}
		
		public Core.Data.GameState.ShipStateData.ShipTacticalStateData.AIStateData exportStateData()
		{
			// Only State's data is exported. Fields on this class, such as priorities, tickers and
			// caches, are not included.
			return new Core.Data.GameState.ShipStateData.ShipTacticalStateData.AIStateData()
			{
				aiState = state.exportStateData()
			};
		}
		
		public void importStateData(Core.Data.GameState.ShipStateData.ShipTacticalStateData.AIStateData asd)
		{
			state.importStateData(asd.aiState);
		}
	}
}
