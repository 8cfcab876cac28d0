/*
 * Judges whether ships of one faction have gone into hyperspace, in one of two modes chosen by the
 * evacType parameter. In ItemGroups mode it looks at ships created for the listed item groups and
 * needs all of them, or with ignoreDestroyedShips at least one, to be in hyperspace. In ShipCount
 * mode it counts the faction's non-station ships at the mission location against a required
 * number. The constructor parses mode, faction, count and group ids once. Ship destroyed and leave
 * events go through itemEventHandler, which reruns evaluate only for ships that matter to the
 * active mode.
 */
using System.Collections.Generic;
using System;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Missions.Items;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    /// <summary>
    /// Returns true if all of the specified item group ships have left the arena
    /// by entering hyperspace.
    /// </summary>
    public class EvacTargetsCondition : BaseMissionCondition, IMissionCondition
    {
        [ExposeInEditor]
        [MapsToParameter(0)]
        public EvacTargetsMode evacType;

        [ExposeInEditor]
        [MapsToParameter(1)]
        [EditorShowIf("evacType", EvacTargetsMode.ItemGroups)]
        [ValidationIsRequiredField]
        public List<ItemGroupData> itemGroups = new List<ItemGroupData>();

        [ExposeInEditor]
        [MapsToParameter(2)]
        [EditorShowIf("evacType", EvacTargetsMode.ItemGroups)]
        public bool ignoreDestroyedShips;

        [ExposeInEditor]
        [MapsToParameter(3)]
        [EditorShowIf("evacType", EvacTargetsMode.ShipCount)]
        [ValidationIsRequiredField]
        public int shipCount = 1;

        [ExposeInEditor]
        [MapsToParameter(4)]
        [ValidationIsRequiredField]
        public Faction faction;

        /// <summary>
        /// Parsed from parameterData in the constructor; evaluate and the handlers read these
        /// rather than the editor fields above.
        /// </summary>
        EvacTargetsMode chosenEvacType;

        List<MissionItemGroup> targetItemGroups;

        Faction chosenFaction;
        int countRequired;
        /// <summary>
        /// Kept as a field so getProgressText can report the hyperspace count from the most recent
        /// evaluate, which resets it to 0 at its start.
        /// </summary>
        int countHyperspace;

        public EvacTargetsCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData)
        {
            targetItemGroups = new List<MissionItemGroup>();

            if (missionConditionData != null)
            {
                // A missing or unparsable mode defaults to ItemGroups, a missing faction id to 0,
                // and a missing ship count to 1.
                if (!Enum.TryParse(missionConditionData.parameterData.getValue("evacType"), out chosenEvacType))
                {
                    chosenEvacType = EvacTargetsMode.ItemGroups;
                }

                int factionId;

                if (!int.TryParse(missionConditionData.parameterData.getValue("faction"), out factionId))
                {
                    factionId = 0;
                }

                chosenFaction = mission.state.campaignPackage.factionData.getById(factionId);

                if (!int.TryParse(missionConditionData.parameterData.getValue("shipCount"), out countRequired))
                    countRequired = 1;


                if (chosenEvacType == EvacTargetsMode.ItemGroups)
                {

                    // Group ids arrive as one comma-separated string, and empty entries are
                    // skipped, so "a,,b" adds groups a and b. The groups are resolved once here,
                    // so the list stays fixed for the life of the condition.
                    string[] ids = missionConditionData.parameterData.getValue("itemGroups").Split(',');

                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (ids[i] != "")
                            targetItemGroups.Add(mission.missionItemGroups[ids[i]]);
                    }
                }

            }           
        }                 

        public override void evaluate()
        {
            int countDestroyed = 0;
            countHyperspace = 0;
            int total = 0;

            if (chosenEvacType == EvacTargetsMode.ItemGroups)
            {
                bool ignoreDestroyedShips;

                // Parsed on every evaluate rather than in the constructor; missing or invalid text
                // means false.
                if (!bool.TryParse(missionConditionData.parameterData.getValue("ignoreDestroyedShips"), out ignoreDestroyedShips))
                {
                    ignoreDestroyedShips = false;
                }

                for (int j = 0; j < targetItemGroups.Count; j++)
                {
                    List<ShipStock> group = targetItemGroups[j].createdShips;

                    for (int i = 0; i < group.Count; i++)
                    {
                        // Ships not currently in the chosen faction are left out of every count,
                        // so a group ship captured by another faction no longer affects the
                        // result.
                        if (group[i].getFaction() == chosenFaction)
                        {
                            total++;

                            // With ignoreDestroyedShips true a destroyed ship is not counted as
                            // lost and falls through to the hyperspace test, so countDestroyed
                            // stays 0 and this mode cannot fail.
                            if (group[i].isDestroyed() && !ignoreDestroyedShips)
                            {
                                countDestroyed++;
                            }
                            else if (group[i].getStatus() == GameState.Stock.StockItemStatus.Hyperspace)
                            {
                                countHyperspace++;
                            }
                        }
                    }   
                }

                if (countDestroyed > 0)
                {
                    setConditionCompletionState(ConditionCompletionState.Failed);
                    return;
                }

                // Without the flag every counted ship must be in hyperspace, so 2 of 3 stays
                // Incomplete; with the flag one ship in hyperspace is enough. If no ship matches
                // the faction, total is 0 and the first form completes at once.
                if ((ignoreDestroyedShips && countHyperspace > 0) || (!ignoreDestroyedShips && countHyperspace == total))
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
                if (chosenEvacType == EvacTargetsMode.ShipCount)
                {
                    List<ShipStock> shipsAtLoc = mission.location.GetAllShips(chosenFaction, true);

                    for (int j = 0; j < shipsAtLoc.Count; j++)
                    {
                        // Stations are excluded from both total and countHyperspace.
                        if (!shipsAtLoc[j].getGameData<Data.Ship.ShipData>().isStation)
                        {
                            total++;

                            if (shipsAtLoc[j].getStatus() == GameState.Stock.StockItemStatus.Hyperspace)
                            {
                                countHyperspace++;
                            }
                        }
                    }

                    Debug.Log("Total targets:" + total.ToString() + " -- Counthyperspace:" + countHyperspace.ToString() + " -- CountRequired:" + countRequired.ToString());

                    // Fails when too few ships remain to reach the requirement; total already
                    // holds the ships in hyperspace.
                    if (total < countRequired)
                    {
                        setConditionCompletionState(ConditionCompletionState.Failed);
                        return;                       
                    }

                    // Example: with 3 required and 4 non-station ships, 2 in hyperspace leave the
                    // condition Incomplete, and a third completes it.
                    if (countHyperspace >= countRequired)
                    {                  
                        setConditionCompletionState(ConditionCompletionState.Complete);
                        return;                        
                    }
                  
                    setConditionCompletionState(ConditionCompletionState.Incomplete);
                }
            }
        }

        /// <summary>
        /// In ItemGroups mode evaluate runs when the source ship belongs to any target group. In
        /// ShipCount mode it runs when the source ship belongs to the chosen faction, after a
        /// progress change event has been fired.
        /// </summary>
        public override void itemEventHandler(object sender, GameEventArgsOps args)
        {
            bool test = false;

            if (chosenEvacType == EvacTargetsMode.ItemGroups)
            {
                for (int i = 0; i < targetItemGroups.Count; i++)
                {
                    if (targetItemGroups[i].createdShips.Contains(args.source.databaseShip.shipStock))
                    {
                        test = true;
                    }
                }
            }
            else if (chosenEvacType == EvacTargetsMode.ShipCount)
            {
                if (args.source.databaseShip.shipStock.getFaction() == chosenFaction)
                {
                    test = true;
                    Service<SupervisorService>.GetInstance().events.FireMissionConditionProgressChange(this);
                }                
            }
           

            if (test)
                evaluate();
        }


        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave += itemEventHandler;
        }

        public override void deactivate()
        {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave -= itemEventHandler;
        }


        public override IList<ShipStock> getTargetShips()
        {
            // In ShipCount mode no groups are parsed, so the list of target ships is empty.
            return mission.getShipsFromItemGroups(targetItemGroups);
        }


        public override string getProgressText()
        {
            // Only ShipCount mode shows a counter, and only when more than one ship is required.
            if (this.chosenEvacType == EvacTargetsMode.ShipCount)
            {
                if (countRequired == 1)
                {
                    return "";
                }
                else
                {
                    return "(" + countHyperspace.ToString() + " / " + countRequired.ToString() + ")";
                }
            }
            return "";
        }

    }
}
