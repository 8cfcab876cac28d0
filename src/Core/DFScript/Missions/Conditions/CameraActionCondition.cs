/*
 * Completes a mission condition when the player performs a configured camera action, reported
 * through the CameraAction event. Each event stores the focused ships and the action type, and
 * evaluate then compares them with the configured type. For ItemGroupFocus the focus is checked
 * against a mission item group. The check is by ship instance, or by the prefab names built in
 * activate from the group's definition when selectionMustMatchGroupByDefinition is set.
 * continuousEvaluate also re-runs evaluate on a Ticker.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public class CameraActionCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        [MapsToParameter(0)]
        public CameraActionType actionType;

        [ExposeInEditor]
        [EditorShowIf("actionType", CameraActionType.ItemGroupFocus)]
        [MapsToParameter(1)]
        public ItemGroupData focusItemGroups;

        [ExposeInEditor]
        [EditorShowIf("actionType", CameraActionType.ItemGroupFocus)]
        [MapsToParameter(2)]
        public bool selectionMustMatchGroupByDefinition;

        private Ticker continuousEvaluateTicker;

        /// <summary>
        /// Prefab names from the focus group's definition, one entry per unit of each item's count;
        /// filled in activate and read by the definition branch of evaluate.
        /// </summary>
        List<string> shipDataList;
        /// <summary>
        /// Copy of the ships from the last CameraAction event, or null when that event carried
        /// none; the ItemGroupFocus branches set no state while it is null.
        /// </summary>
        List<OperationsControl> lastFocusEventShips;
        CameraActionType lastCameraActionType;

        /// <summary>
        /// The configured action type and match mode are parsed from parameter data only in
        /// activate, so evaluate depends on activate having run.
        /// </summary>
        CameraActionType liveCameraActionType;
        bool useDefinition;

        public CameraActionCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData) {
            continuousEvaluateTicker = new Ticker(1f);
        }

        public override void evaluate()
        {
            // Instance match: every created ship in the group must be among the focused ships.
            // With three created ships and two of them focused, matched is false and the state is
            // Incomplete; focusing all three gives Complete.
            if (liveCameraActionType == CameraActionType.ItemGroupFocus && !useDefinition)
            {
                if (lastFocusEventShips != null)
                {
                    var destroyedCount = 0;
                    var matched = true;
                    var targetShips = new List<ShipStock>();
                    targetShips.AddRange(mission.missionItemGroups[missionConditionData.parameterData.getValue("focusItemGroups")].createdShips);

                    if (targetShips.Count == 0)
                    {
                        matched = false;
                    }
                    else
                    {
                        for (int i = 0; i < targetShips.Count; i++)
                        {
                            if (!lastFocusEventShips.Contains(targetShips[i].ops))
                            {
                                matched = false;
                            }

                            if (targetShips[i].isDestroyed()) {
                                destroyedCount++;
                            }
                        }
                    }

                    // Failure is checked before the match, so when every created ship is destroyed
                    // the result is Failed even if all are focused. An empty group gives
                    // Incomplete, never Failed or Complete.
                    if (destroyedCount >= targetShips.Count && destroyedCount > 0)
                    {
                        setConditionCompletionState(ConditionCompletionState.Failed);
                        return;
                    }

                    if (matched)
                    {
                        setConditionCompletionState(ConditionCompletionState.Complete);
                        return;
                    }

                    setConditionCompletionState(ConditionCompletionState.Incomplete);
                    return;
                }
            }
            else if (liveCameraActionType == CameraActionType.ItemGroupFocus && useDefinition)
            {
                if (lastFocusEventShips != null)
                {
                    var matched = true;

                    var perspectiveList = new List<string>();

                    // The definition match compares prefab names, not instances, and uses Contains
                    // without counting: a group defined as two of prefab A and one of B is matched
                    // by focusing one A and one B.
                    for (int i = 0; i < lastFocusEventShips.Count; i++)
                    {
                        perspectiveList.Add(lastFocusEventShips[i].databaseShip.shipData.getPrefabName());
                    }

                    if (perspectiveList.Count == 0)
                    {
                        matched = false;
                    }
                    else
                    {
                        for (int i = 0; i < shipDataList.Count; i++)
                        {
                            if (!perspectiveList.Contains(shipDataList[i]))
                            {
                                matched = false;
                            }
                        }
                    }

                    if (matched)
                    {
                        setConditionCompletionState(ConditionCompletionState.Complete);
                        return;
                    }

                    setConditionCompletionState(ConditionCompletionState.Incomplete);
                    return;
                }
            }
            else if (liveCameraActionType == lastCameraActionType)
            {
                setConditionCompletionState(ConditionCompletionState.Complete);
                return;
            }
            else
            {
                setConditionCompletionState(ConditionCompletionState.Incomplete);
            }
        }

        public void itemMultipleEventHandler(object sender, GameEventArgsCamera args)
        {

            if (args.ops != null)
            {
                // Copies the event's list so that later changes to it do not alter the stored
                // focus.
                lastFocusEventShips = new List<OperationsControl>(args.ops);
            }
            else
            {
                lastFocusEventShips = null;
            }

            lastCameraActionType = args.actionType;

            Debug.Log(lastCameraActionType);

            evaluate();
        }

        public override void activate(bool withoutEvents = false) {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.CameraAction += itemMultipleEventHandler;
            shipDataList = new List<string>();

            // Scans the mission's item group definitions for the one whose refName equals the
            // focusItemGroups parameter; an item with count 3 adds its prefab name three times.
            for (int i = 0; i < mission.missionData.itemGroups.Count; i++) {
                if (missionConditionData.parameterData.getValue("focusItemGroups") == mission.missionData.itemGroups[i].refName) {
                    for (int c = 0; c < mission.missionData.itemGroups[i].items.Count; c++) {
                        for (int ic = 0; ic < mission.missionData.itemGroups[i].items[c].count; ic++) {
                            shipDataList.Add(mission.missionData.itemGroups[i].items[c].shipPresetData.shipPrefabName);
                        }
                    }
                }
            }

            shipDataList.Sort();

            // Enum.Parse throws if the stored name is not a CameraActionType. A missing or
            // unparsable selectionMustMatchGroupByDefinition falls back to instance matching.
            liveCameraActionType = (CameraActionType)Enum.Parse(typeof(CameraActionType), missionConditionData.parameterData.getValue("actionType"));
            if (!bool.TryParse(missionConditionData.parameterData.getValue("selectionMustMatchGroupByDefinition"), out useDefinition)) { useDefinition = false; }
        }

        public override void deactivate() {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.CameraAction -= itemMultipleEventHandler;
        }

        public override void continuousEvaluate()
        {
            // evaluate runs here only when the ticker reports a tick, not on every call.
            if (continuousEvaluateTicker.tick(true))
            {
                evaluate();
            }
        }

        /// <summary>
        /// Uses the condition data's itemGroups, not the focusItemGroups parameter that evaluate
        /// reads.
        /// </summary>
        public override IList<ShipStock> getTargetShips()
        {
            return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
        }
    }
}
