/*
 * Tracks how many ships of one item group a chosen faction has docked with, and judges success or
 * failure from that count and from losses. The constructor turns string parameters into the
 * runtime fraction, fail flag and docking faction. DockingCompleted events feed
 * itemMultipleEventHandler, which records each newly docked target ship and flags dockings by
 * other factions. Destroy and leave events for group ships, and each relevant docking, rerun
 * evaluate. completedDockings is the only state saved and restored through getConditionState and
 * setConditionState.
 */
using System.Collections.Generic;
using System;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Missions.Items;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    /// <summary>
    /// Returns true if the required fraction of the item group's ships has been docked by the faction.
    /// </summary>   
    public class DockWithItemGroupCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        public ItemGroupData itemGroupToDockWith;

        [ExposeInEditor]
        [MapsToParameter(1)]
        public Faction dockingFaction;

        //Represents the percentage of the ships in the item group
        //that are required to have docked before the condition is met.
        [ExposeInEditor]
        [MapsToParameter(2)]
        public float fractionRequired = 1;

        [ExposeInEditor]
        [MapsToParameter(3)]
        public bool failOnOtherDocking = false;

        /// <summary>
        /// Reloaded from the group's createdShips by evaluate and itemMultipleEventHandler before
        /// each use.
        /// </summary>
        List<ShipStock> targetShips = new List<ShipStock>();
        /// <summary>
        /// Each docked target ship appears at most once, because itemMultipleEventHandler checks
        /// Contains before adding.
        /// </summary>
        List<ShipStock> completedDockings = new List<ShipStock>();        

        /// <summary>
        /// Set by a docking from any faction other than the resolved docking faction. Nothing in
        /// this class clears it, and it is not part of the saved condition state.
        /// </summary>
        bool otherDockingOccurred;

        /// <summary>
        /// Runtime values parsed from parameterData in the constructor; the editor fields above
        /// only supply fallbacks. When missionConditionData is null these keep their defaults and
        /// the docking faction stays null.
        /// </summary>
        float fractionRequiredFromParameter = 1;
        bool test_failOnOtherDocking = false;
        Faction test_dockingFaction;

        public DockWithItemGroupCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base (mission, missionConditionData)
        {
            if (missionConditionData != null)
            {
                // A missing or non-numeric value falls back to fractionRequired, 1 by default,
                // which means every ship must be docked.
                if (!float.TryParse(missionConditionData.parameterData.getValue("fractionRequired"), out fractionRequiredFromParameter))
                {
                    fractionRequiredFromParameter = fractionRequired;
                }

                if (!bool.TryParse(missionConditionData.parameterData.getValue("failOnOtherDocking"), out test_failOnOtherDocking))
                {
                    test_failOnOtherDocking = failOnOtherDocking;
                }
         
                int dockingFactionId;

                // With no parsable faction id, the first active faction whose uniqueType is Player
                // is used; First throws InvalidOperationException if there is no such faction.
                if (int.TryParse(missionConditionData.parameterData.getValue("dockingFaction"), out dockingFactionId))
                {                    
                    test_dockingFaction = mission.state.campaignPackage.factionData.getById(dockingFactionId);
                }
                else
                {
                    //Default to player faction.
                    test_dockingFaction = mission.state.campaignPackage.factionData.getActiveFactions().Where(x => x.uniqueType == FactionUniqueType.Player).First();
                }
            }
        }

        public override void evaluate()
        {      
            int totalDestroyed = 0;
            int totalCount = 0;

            targetShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("itemGroupToDockWith")].createdShips;

            for (int i = 0; i < targetShips.Count; i++)
            {                 
                totalCount++;

                if (targetShips[i].isDestroyed())
                {
                    totalDestroyed++;
                }                 
            }
            // Fails once too many ships are destroyed for the rest to reach the minimum. Example:
            // 5 ships at fraction 0.6 give a minimum of 3, so floor(5 - 3) = 2 may be lost and a
            // third loss fails. A docking by another faction fails only when the fail flag parsed
            // true.
            if (totalDestroyed > Mathf.Floor((targetShips.Count - getMinimumRequired())) || (otherDockingOccurred && test_failOnOtherDocking))
            {
                
                setConditionCompletionState(ConditionCompletionState.Failed);
                return;
            }
            else
            {
                // Reached only when the condition has not failed. A group with no ships gives a
                // minimum of 0 and completes on the first evaluate.
                if (completedDockings.Count >= getMinimumRequired())
                {
                    setConditionCompletionState(ConditionCompletionState.Complete);
                    return;
                }
            }
            
            setConditionCompletionState(ConditionCompletionState.Incomplete);
        }

        /// <summary>
        /// Mathf.RoundToInt rounds halves to the even integer, so 5 ships at 0.5 give 2.5 and a
        /// minimum of 2, while 3 ships at 0.5 give 1.5 and a minimum of 2.
        /// </summary>
        private int getMinimumRequired()
        {
            return Mathf.RoundToInt(mission.missionItemGroups[missionConditionData.parameterData.getValue("itemGroupToDockWith")].createdShips.Count * fractionRequiredFromParameter);
        }

        /// <summary>
        /// Serves ship destroyed and leave events; evaluate runs only when the event's source ship
        /// belongs to the target group.
        /// </summary>
        public override void itemEventHandler(object sender, GameEventArgsOps args)
        {
            bool test = false;

            if (mission.missionItemGroups[missionConditionData.parameterData.getValue("itemGroupToDockWith")].createdShips.Contains(args.source.databaseShip.shipStock))
            {
                test = true;
            }
         
            if (test)
                evaluate();            
        }

        /// <summary>
        /// Serves DockingCompleted. The faction of args.source decides which branch runs, and each
        /// ship in args.ops is checked for membership in the target group.
        /// </summary>
        public void itemMultipleEventHandler(object sender, GameEventArgsOps args)
        {
            targetShips = mission.missionItemGroups[missionConditionData.parameterData.getValue("itemGroupToDockWith")].createdShips;

            bool test = false;

            // A docking with a target ship by any other faction marks otherDockingOccurred.
            // This causes failure only when failOnOtherDocking parsed true.
            if (args.source.databaseShip.shipStock.getFaction() == test_dockingFaction)
            {
                for (int i = 0; i < args.ops.Count; i++)
                {
                    
                    if (targetShips.Contains(args.ops[i].databaseShip.shipStock))
                    {
                        // The progress event fires only for a newly recorded ship, so a repeated
                        // docking with the same target neither counts twice nor announces progress
                        // again.
                        if (!completedDockings.Contains(args.ops[i].databaseShip.shipStock))
                        {
                            completedDockings.Add(args.ops[i].databaseShip.shipStock);
                            Service<SupervisorService>.GetInstance().events.FireMissionConditionProgressChange(this);
                        }                        
                        test = true;
                    }

                }
            }
            else
            {
                for (int i = 0; i < args.ops.Count; i++)
                {
                    if (targetShips.Contains(args.ops[i].databaseShip.shipStock))
                    {
                        otherDockingOccurred = true;
                        test = true;
                    }
                }
            }
         

            if (test)
                evaluate();
        }
        

        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.DockingCompleted += itemMultipleEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave += itemEventHandler;
            
        }

        public override void deactivate()
        {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.DockingCompleted -= itemMultipleEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave -= itemEventHandler;
        }      

        public override IList<ShipStock> getTargetShips()
        {
            return mission.missionItemGroups[missionConditionData.parameterData.getValue("itemGroupToDockWith")].createdShips;
        }

        public override string getProgressText()
        {
            // The counter is hidden when exactly one docking is needed; a minimum of 0 still shows
            // "(0 / 0)".
            if (getMinimumRequired() == 1)
            {
                return "";
            }

            return "(" + completedDockings.Count.ToString() + " / " + getMinimumRequired().ToString() + ")";
        }

        public override JALNERO.Core.Data.GameState.StateData.TacticalStateData.MissionStateData.MissionConditionStateData getConditionState()
        {
            // Saves the refName of each docked ship in stateDataStr so that docking progress
            // survives a save; the other-docking flag is not stored.
            Data.GameState.StateData.TacticalStateData.MissionStateData.MissionConditionStateData conditionState = new Data.GameState.StateData.TacticalStateData.MissionStateData.MissionConditionStateData();

            conditionState.stateDataStr = new List<string>();
            for (int i = 0; i < completedDockings.Count; i++)
            {
                conditionState.stateDataStr.Add(completedDockings[i].refName);
            }

            return conditionState;
        }

        public override void setConditionState(Data.GameState.StateData.TacticalStateData.MissionStateData.MissionConditionStateData conditionState)
        {
            // The list is cleared first so a restore replaces the current progress rather than
            // adding to it. Names with no matching ship are skipped with a warning, which leaves
            // fewer recorded dockings.
            completedDockings.Clear();

            ShipStock shipStock;

            for (int i = 0; i < conditionState.stateDataStr.Count; i++)
            {
                shipStock = ShipStock.findByRefName(conditionState.stateDataStr[i]);

                if (shipStock != null)
                {
                    completedDockings.Add(shipStock);
                }
                else
                {
                    Debug.LogWarning("Unable to find shipstock with guid: " + conditionState.stateDataStr[i]);
                }
            }
            

        }
    }
}
