/*
 * A mission condition that completes when ships of a source group carry out an ordered action:
 * intercepting or attacking a ship of another group, mining, or, for any other order type, moving
 * to a position. activate parses the order type and the match-by-definition flag, so it must run
 * before evaluate gives meaningful results. Source ships are either the ships the group created
 * or, when matching by definition, every world-faction ship at the location whose prefab name
 * appears in the group's definition. Evaluation runs on GoalsAssigned, on NewShip for non-missile
 * ships, and from continuousEvaluate whenever the ticker fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship.AI;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public class ItemGroupOrderCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor] [MapsToParameter(0)] public ItemGroupData sourceItemGroup;
        [ExposeInEditor] [MapsToParameter(1)] public bool sourceMustMatchGroupByDefinition;
        [ExposeInEditor] [MapsToParameter(2)] public ConditionOrderType orderType;

        [ExposeInEditor]
        [MapsToParameter(3)]
        [EditorShowIf("orderType", ConditionOrderType.Intercept)]
        public ItemGroupData itemGroupToBeIntercepted;

        [ExposeInEditor]
        [MapsToParameter(4)]
        [EditorShowIf("orderType", ConditionOrderType.Attack)]
        public ItemGroupData itemGroupToBeAttacked;

        /// <summary>
        /// Parsed from the "orderType" parameter in activate; until then it holds the enum's
        /// default value.
        /// </summary>
        private ConditionOrderType orderTypeCheck;
        private List<ShipStock> sourceShips = new List<ShipStock>();
        /// <summary>
        /// Holds one prefab name for each unit counted in the source group's definition, sorted. It
        /// is only tested with Contains, so neither order nor duplicates affect matching.
        /// </summary>
        private List<string> sourceShipDataList;

        private List<ShipStock> targetShips = new List<ShipStock>();
        /// <summary>
        /// Stays false until activate parses the parameter.
        /// </summary>
        private bool useDefinition = false;
        
        private Ticker continuousEvaluateTicker;

        public ItemGroupOrderCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(
            mission, missionConditionData)
        {
            // continuousEvaluate re-runs evaluate only on the ticks of this ticker, which is built
            // with 1.0f.
            this.continuousEvaluateTicker = new Ticker(1.0f);
        }

        public override void evaluate()
        {
            int shipsFailedCount = 0;
            
            if (useDefinition == false)
            {
                // The default source is the list of ships created by the group named in the
                // "sourceItemGroup" parameter.
                sourceShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("sourceItemGroup")].createdShips;
            }
            else
            {
                // Matching is by prefab name only and ignores counts. For example, a definition of
                // two ships of prefab A matches any number of world-faction ships of prefab A at
                // the location.
                sourceShips =
                    mission.location.GetAllShips(mission.state.factionStates.worldFaction)
                    .Where(x =>
                    {
                        return sourceShipDataList.Contains(x.getGameData<ShipData>().getPrefabName());
                    }).ToList();
                
                Debug.Log("SOURCESHIPS:" + sourceShips.Count);
            }

            if (orderTypeCheck == ConditionOrderType.Intercept)
            {
                bool foundSrc = false; 
                // The targets are the ships created by the group named in
                // "itemGroupToBeIntercepted".
                targetShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("itemGroupToBeIntercepted")].createdShips;
                for (int s = 0; s < sourceShips.Count; s++)
                {
                    if (sourceShips[s].ops != null)
                    {
                        shipsFailedCount = 0;
                        for (int t = 0; t < targetShips.Count; t++)
                        {
                            // The count restarts for each source ship with ops, so each destroyed
                            // target is counted once.
                            if (targetShips[t].isDestroyed())
                            {
                                shipsFailedCount++;
                                continue;
                            }
                            // One source ship intercepting any living target is enough to
                            // complete.
                            if (sourceShips[s].ops.aiControl.isIntercepting(targetShips[t].ops))
                            {
                                foundSrc = true;
                            }
                        }
                    }
                }

                // Failed requires that every target is destroyed and that at least one source ship
                // has ops; otherwise the count stays 0. For example, with 3 targets all destroyed
                // the count is 3 and 3 >= 3 gives Failed. Destroyed targets are skipped above, so
                // they never set foundSrc.
                if (shipsFailedCount > 0 && shipsFailedCount >= targetShips.Count)
                {
                    setConditionCompletionState(ConditionCompletionState.Failed);
                }
                else if (foundSrc)
                {
                    setConditionCompletionState(ConditionCompletionState.Complete);
                }
                else
                {
                    setConditionCompletionState(ConditionCompletionState.Incomplete);
                }
            } else if (orderTypeCheck == ConditionOrderType.Attack)
            {
                bool foundSrc = false; 
                // The targets are the ships created by the group named in "itemGroupToBeAttacked".
                targetShips = mission.missionItemGroups[
                    missionConditionData.parameterData.getValue("itemGroupToBeAttacked")].createdShips;
                // n counts the source ships with ops and only controls the logging below.
                int n = 0;
                for (int s = 0; s < sourceShips.Count; s++)
                {
                    if (sourceShips[s].ops != null)
                    {
                        n++;
                        shipsFailedCount = 0;
                        for (int t = 0; t < targetShips.Count; t++)
                        {
                            if (targetShips[t].isDestroyed())
                            {
                                shipsFailedCount++;
                                continue;
                            }
                            if (sourceShips[s].ops.aiControl.isAttacking(targetShips[t].ops))
                            {
                                foundSrc = true;
                            }
                        }
                    }
                }

                if (n > 0)
                { 
                    Debug.Log("EVAL ATTACK: " + foundSrc);
                    Debug.Log("Source ship count: " + sourceShips.Count);
                    Debug.Log("Dest: " + shipsFailedCount);
                    Debug.Log("Total: " + targetShips.Count);
                    
                }

                // Attack has no Failed outcome; destroyed targets are only skipped, so a wiped-out
                // target group leaves the condition Incomplete.
                if (foundSrc)
                {
                    setConditionCompletionState(ConditionCompletionState.Complete);
                }
                else
                {
                    setConditionCompletionState(ConditionCompletionState.Incomplete);
                }
            }
            else if (orderTypeCheck == ConditionOrderType.Drill)
            {
                bool foundSrc = false; 
                for (int s = 0; s < sourceShips.Count; s++)
                {
                    if (sourceShips[s].ops != null)
                    {
                        // Any source ship with ops whose AI reports mining completes the
                        // condition.
                        if (sourceShips[s].ops.aiControl.isMining())
                        {
                            foundSrc = true;
                        }
                    }
                }

                if (foundSrc)
                {
                    setConditionCompletionState(ConditionCompletionState.Complete);
                }
                else
                {
                    setConditionCompletionState(ConditionCompletionState.Incomplete);
                }
            }
            else
            {
                // Every order type other than Intercept, Attack and Drill is treated as a move
                // order and checks for the MoveToPosition job.
                bool foundSrc = false; 
                Debug.Log(sourceShips.Count);
                for (int s = 0; s < sourceShips.Count; s++)
                {
                    if (sourceShips[s].ops != null)
                    {
                        if (sourceShips[s].ops.aiControl.state.GetJob() == Job.MoveToPosition)
                        {
                            foundSrc = true;
                        }
                        Debug.Log(sourceShips[s].ops.aiControl.state.GetJob());
                    }
                }

                if (foundSrc)
                {
                    setConditionCompletionState(ConditionCompletionState.Complete);
                }
                else
                {
                    setConditionCompletionState(ConditionCompletionState.Incomplete);
                }
            }
        }

        public void itemMultipleEventHandler(object sender, GameEventArgsJobQueueItem args)
        {
            this.evaluate();
        }

        public override void itemEventHandler(object sender, GameEventArgsOps args)
        {
            // NewShip events for missiles are ignored, so launched missiles do not trigger
            // re-evaluation.
            if (args.source.databaseShip.shipStock.getGameData<ShipData>().weightClass != WeightClass.Missile)
            {
                this.evaluate();
            }
        }

        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);
            // Enum.Parse throws if the parameter is missing or names no ConditionOrderType member.
            this.orderTypeCheck =
                (ConditionOrderType) Enum.Parse(typeof(ConditionOrderType),
                    this.missionConditionData.parameterData.getValue("orderType"));
            Service<SupervisorService>.GetInstance().events.GoalsAssigned += itemMultipleEventHandler;
            Service<SupervisorService>.GetInstance().events.NewShip += itemEventHandler;


            this.sourceShipDataList = new List<string>();
            
            // Builds the definition list from the group definitions whose refName matches
            // "sourceItemGroup". Each item's prefab name is added once per unit of its count; for
            // example, 2 of A and 1 of B give [A, A, B].
            for (int g = 0; g < mission.missionData.itemGroups.Count; g++)
            {
                if (missionConditionData.parameterData.getValue("sourceItemGroup") ==
                    mission.missionData.itemGroups[g].refName)
                {
                    for (int p = 0; p < mission.missionData.itemGroups[g].items.Count; p++)
                    {
                        for(int a = 0; a < mission.missionData.itemGroups[g].items[p].count; a++)
                        {
                            sourceShipDataList.Add(mission.missionData.itemGroups[g].items[p].shipPresetData.shipPrefabName);
                        }
                    }
                }
            }

            sourceShipDataList.Sort();

            // If the value fails to parse, for example when it is missing or reads "yes", matching
            // by definition is off; "true" parses in any letter case.
            if (bool.TryParse(missionConditionData.parameterData.getValue("sourceMustMatchGroupByDefinition"),
                out this.useDefinition) == false)
            {
                this.useDefinition = false;
            }
        }

        public override void deactivate()
        {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.GoalsAssigned -= itemMultipleEventHandler;
            Service<SupervisorService>.GetInstance().events.NewShip -= itemEventHandler;
        }

        public override IList<ShipStock> getTargetShips()
        {
            return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
        }
        
        /// <summary>
        /// Called repeatedly by its caller, but it only evaluates when the ticker reports a tick,
        /// which limits how often the ship scans run.
        /// </summary>
        public override void continuousEvaluate()
        {
            if (continuousEvaluateTicker.tick())
            {
                this.evaluate();
            }
        }
    }
}
