using static JALNERO.Core.Data.DFScript.DFScriptController;
using JALNERO.Core.DFScript.Missions.Items;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using UnityEngine;
using System;
using JALNERO.Core.Data;
using JALNERO.Core.Attributes;
using System.Collections.Generic;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;

namespace JALNERO.Core.DFScript.Missions.Conditions {
	/// <summary>
	/// The 'approach' mission condition. If checks if one or more ships has been approached by another faction. 
	/// It is the only mission condition that is event based.
	/// It is event based due to its complexity since it relies on capturing ships to be of use.
	/// </summary>
	public class ApproachTargetsCondition : BaseMissionCondition, IMissionCondition {

		/// <summary>
		/// The itemgroups list - taken from a parameter which is directly taken from the perhaps more frequently used 'idlist' which is array of string names 
		/// for itemgroup references.
		/// </summary>
		[ExposeInEditor]
		public List<ItemGroupData> itemGroups = new List<ItemGroupData>();

		/// <summary>
		/// The distance ship groups must be apart to be considered too close.
		/// </summary>
		[ExposeInEditor]
		[MapsToParameter(0)]
		public float approachDistance;

		/// <summary>
		/// The mode used to approach - by faction or by item group.
		/// </summary>
		[ExposeInEditor]
		[MapsToParameter(1)]
		public ApproachTargetsType approachBy;

		/// <summary>
		/// The faction - taken from the faction's  id of the approaching faction used in the 'approachedByFaction' parameter.
		/// </summary>
		[ExposeInEditor]
		[MapsToParameter(2)]
		[EditorShowIf("approachBy", ApproachTargetsType.Faction)]
		[ValidationIsRequiredField]
		public Faction approachedByFaction;

		/// <summary>
		/// The other item group that can approach.
		/// </summary>
		[ExposeInEditor]
		[MapsToParameter(3)]
		[EditorShowIf("approachBy", ApproachTargetsType.ItemGroup)]
		[ValidationIsRequiredField]
		public ItemGroupData approachedByGroup;

		/// <summary>
		/// Last distance calculation for evaluate calls.
		/// </summary>
		private float calculatedDistance;

		/// <summary>
		/// Preparsed 'approachedByFaction' data.
		/// </summary>
		private Faction test_approachedByFaction;

		/// <summary>
		/// Preparsed 'approachedBy' parameter value.
		/// </summary>
		private ApproachTargetsType mode;

		/// <summary>
		/// Preparsed 'approachedByGroup' group in the mission.
		/// </summary>
		private MissionItemGroup test_approachedByGroup;

		/// <summary>
		/// A ticker throttling the continuous evaluate calls.
		/// </summary>
		private Ticker continuousEvaluateTicker;

		/// <summary>
		/// The ship check index for continuous evaluate calls.
		/// </summary>
		private int shipCheckIndex;

		/// <summary>
		/// The last destroyed ship.
		/// </summary>
		private ShipStock lastDestroyedShip;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="mission">Reference to the parent mission.</param>
		/// <param name="missionConditionData">Reference to the missionconditiondata.</param>
		public ApproachTargetsCondition(Mission mission, ConditionData missionConditionData) : base(mission, missionConditionData) {
			// Just validate parameters before doing anything
			if (missionConditionData != null) {
				// The ticker limits continuousEvaluate to one pass per tick period.
				continuousEvaluateTicker = new Ticker(1);
				// float.Parse uses the current culture and throws on a missing or badly formed
				// value.
				approachDistance = float.Parse(missionConditionData.parameterData.getValue("approachDistance"));
			}
		}

		/// <summary>
		/// Evaluate for ships meeting it's condition (has approached targets).
		/// This is the once only call version, which also tests an 'approach' mode parameter.
		/// </summary>
		public override void evaluate() {
			IList<ShipStock> approachingShips = null;
			if (mode == ApproachTargetsType.Faction) {
				approachingShips = mission.location.GetAllShips(test_approachedByFaction, true);
			} else if (mode == ApproachTargetsType.ItemGroup) {
				approachingShips = getApproachingItemgroupShips();
			}
			doEvaluationForShips(approachingShips);
		}

		/// <summary>
		/// Gets a copy of the ships of the approaching item group.
		/// </summary>
		/// <returns>The ships of the approaching item group.</returns>
		private IList<ShipStock> getApproachingItemgroupShips() {
			IList<ShipStock> ships = new List<ShipStock>();
			if (test_approachedByGroup == null) {
				return ships;
			}
			for (int i = 0; i < test_approachedByGroup.createdShips.Count; i++) {
				ships.Add(test_approachedByGroup.createdShips[i]);
			}
			return ships;
		}

		/// <summary>
		/// Evaluates the specified set of ships (usually all ships, but for longer lists ItemGroups, then only 20 are evaluated per second maximum).
		/// </summary>
		/// <param name="approachingShips">List of Shipstock, the ships that are possible approaching.</param>
		private void doEvaluationForShips(IList<ShipStock> approachingShips) {
			// considered completed
			int friendlyApproachedShips = 0;
			// considered failed
			int destroyedShips = 0;

			// Targets are the ships of every listed item group, combined into one list.
			List<ShipStock> ships = new List<ShipStock>();
			for (int i = 0; i < missionConditionData.itemGroups.Count; i++) {
				ships.AddRange(mission.missionItemGroups[missionConditionData.itemGroups[i]].createdShips);
			}

			// The opposing faction must not have destroyed the missions ship groups other
			// wise it ends ions horribly man
			for (int i = 0; i < ships.Count; i++) {
				if (ships[i].isDestroyed()) {
					destroyedShips++;
				}
				// Only active target ships can be approached; destroyed ones count toward failure
				// instead.
				if (ships[i].getStatus() == StockItemStatus.Active) {
					// Add friendly ships to be tested.
					for (int j = 0; j < approachingShips.Count; j++) {
						// Ensure we don't calculate distance for ships we are rest - that's backwards dude.
						if (!ships.Contains(approachingShips[j]) && 
							approachingShips[j].getStatus() == StockItemStatus.Active) {

							// Calculate distance.
							calculatedDistance = Vector3.Distance(ships[i].position, approachingShips[j].position);

							// Each close target/approacher pair adds one, but any count above zero
							// completes the condition.
							if (calculatedDistance < approachDistance) {
								Debug.Log("Apprached by:" + approachingShips[j].getPrefabName() + " " + calculatedDistance + " vs " + approachDistance);
								// add to friendly count.
								friendlyApproachedShips++;
							}
						}
					}
				}
			}

			// A destroyed target fails only in ItemGroup mode; in Faction mode losses are ignored
			// and approach alone decides.
			if (destroyedShips > 0 && mode != ApproachTargetsType.Faction) {
				setConditionCompletionState(ConditionCompletionState.Failed);
			} else if (friendlyApproachedShips > 0) {
				setConditionCompletionState(ConditionCompletionState.Complete);
				Debug.Log("APPROACH COMPLETE");
			} else {
				setConditionCompletionState(ConditionCompletionState.Incomplete);
			}
		}

		/// <summary>
		/// Event based condition only, so activate requires bootstrapping for event based code only.
		/// </summary>
		/// <param name="withoutEvents">Should the parent call use external events, or we will.</param>
		public override void activate(bool withoutEvents = false) {
			onActivate(withoutEvents);
			// Handlers are added here and removed in deactivate; calling activate twice would
			// subscribe them twice.
			Service<SupervisorService>.GetInstance().events.ShipDestroyed += new EventHandler<GameEventArgsOps>(itemEventHandler);
			Service<SupervisorService>.GetInstance().events.ShipLeave += new EventHandler<GameEventArgsOps>(itemEventHandler);
			// Approach settings are read from parameters at activation, not from the exposed
			// fields.
			mode = (ApproachTargetsType)Enum.Parse(typeof(ApproachTargetsType), missionConditionData.parameterData.getValue("approachBy"));
			if (mode == ApproachTargetsType.Faction) {
				int factionId;
				if (!Int32.TryParse(missionConditionData.parameterData.getValue("approachedByFaction"), out factionId)) {
					// A faction id that won't parse falls back to the local player's faction.
					factionId = mission.state.factionStates.localPlayerFaction.factionId;
				}
				test_approachedByFaction = mission.state.campaignPackage.factionData.getById(factionId);
			} else {
				// An unknown group name leaves test_approachedByGroup null.
				if (mission.missionItemGroups.ContainsKey(missionConditionData.parameterData.getValue("approachedByGroup"))) {
					test_approachedByGroup = mission.missionItemGroups[missionConditionData.parameterData.getValue("approachedByGroup")];
				}
			}
		}

		/// <summary>
		/// Event based condition only, so deactivate requires bootstrapping for event based code only.
		/// </summary>
		public override void deactivate() {
			onDeactivate();
			Service<SupervisorService>.GetInstance().events.ShipDestroyed -= new EventHandler<GameEventArgsOps>(itemEventHandler);
			Service<SupervisorService>.GetInstance().events.ShipLeave -= new EventHandler<GameEventArgsOps>(itemEventHandler);
		}

		/// <summary>
		/// Continuous evaluation which spreads load over a number of ships evaluated per call to continuousEvaluate.
		/// </summary>
		public override void continuousEvaluate() {
			if (continuousEvaluateTicker.tick(true)) {
				List<ShipStock> approachedBy = null;
				if (mode == ApproachTargetsType.Faction) {
					approachedBy = mission.location.GetAllShips(test_approachedByFaction, true);
				} else if (mode == ApproachTargetsType.ItemGroup) {
					approachedBy = new List<ShipStock>(getApproachingItemgroupShips());
				}
				// The list is split into batches; each batch is at most 20 ships and about a third
				// of the list, so the whole list is covered in about three ticks.
				if (approachedBy.Count > 0) {
					// Don't overflow the array
					if (shipCheckIndex >= approachedBy.Count) {
						shipCheckIndex = 0;
					}
					// Only check 20 ships per second
					int shipCheckCount = Mathf.Min(20, Mathf.CeilToInt((float)approachedBy.Count / 3f));
					// The last batch is cut so the range ends at the list's end. With 50 ships the
					// batches hold 17, 17 and 16.
					int wouldBeIndex = approachedBy.Count - (shipCheckIndex + shipCheckCount);
					if (wouldBeIndex < 0) {
						shipCheckCount += wouldBeIndex;
					}
					// Each batch rewrites the completion state, so the latest batch's result is
					// the one that counts.
					doEvaluationForShips(approachedBy.GetRange(shipCheckIndex, shipCheckCount));
					shipCheckIndex += shipCheckCount;
				}
			}
		}

		/// <summary>
		/// Gets the target ships.
		/// </summary>
		/// <returns>The target ships.</returns>
		public override IList<ShipStock> getTargetShips() {
			return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
		}
	}
}
