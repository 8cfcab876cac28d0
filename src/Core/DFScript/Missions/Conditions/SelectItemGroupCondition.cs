/*
 * Checks the player's current ship selection against the item groups listed in the condition data.
 * By default it completes when every surviving ship those groups created is selected, with extra
 * selected ships allowed, and it fails once all of them are destroyed. When matching by
 * definition, it completes only when the sorted prefab names of the selection equal the sorted
 * names from the groups' definitions. activate builds that name list and parses the flag, and
 * evaluation runs mainly from continuousEvaluate, plus the inherited itemEventHandler on ship
 * destroyed and leave events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public class SelectItemGroupCondition : BaseMissionCondition, IMissionCondition
    {
        private Ticker continuousEvaluateTicker;
        /// <summary>
        /// Holds one sorted prefab name for each unit in the definitions of the condition's groups;
        /// it is compared whole against the sorted selection.
        /// </summary>
        private List<String> shipDataList;
        private bool useDefinition;
        
        [ExposeInEditor]
        [MapsToParameter(0)]
        public bool selectionMustMatchGroupByDefinition;
        
        [ExposeInEditor]
        public List<ItemGroupData> itemGroups = new List<ItemGroupData>();

        public SelectItemGroupCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(
            mission, missionConditionData)
        {
            // This ticker, built with 0.05f, decides how often continuousEvaluate re-checks the
            // selection.
            this.continuousEvaluateTicker = new Ticker(0.05f);
        }

        public override void evaluate()
        {
            if (useDefinition == false)
            {
                int failed = 0;
                bool allMatch = true;
                List<ShipStock> shipStocks = new List<ShipStock>();
                for (int g = 0; g < missionConditionData.itemGroups.Count; g++)
                {
                    // Destroyed ships are kept so the failed count below can reach the total and
                    // set Failed.
                    shipStocks.AddRange(mission.missionItemGroups[missionConditionData.itemGroups[g]].createdShips.ToList());
                }

                // With no ships in the groups, the selection cannot match and the condition
                // stays Incomplete.
                if (shipStocks.Count == 0)
                {
                    allMatch = false;
                }
                else
                {
                    for (int s = 0; s < shipStocks.Count; s++)
                    {
                        
                        // A destroyed ship does not need to be selected; every living ship must be
                        // among the selected ops.
                        if (shipStocks[s].isDestroyed() == false && ShipSelection.selectedShipOps.Contains(shipStocks[s].ops) == false)
                        {
                            allMatch = false;
                        }

                        if (shipStocks[s].isDestroyed())
                        {
                            failed++;
                        }
                    }
                }

                // For example, 3 ships with all 3 destroyed give Failed; 3 ships with 1 destroyed
                // and the other 2 selected give Complete.
                if (failed >= shipStocks.Count && failed > 0)
                {
                    setConditionCompletionState(ConditionCompletionState.Failed);
                }
                else if (allMatch)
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
                // The selection must equal the definition exactly, duplicates included. For
                // definition [A, A, B], selecting A and B gives Incomplete, and so does selecting
                // A, A, B and C. This branch never reports Failed.
                List<string> selectedShips = new List<string>();
                for (int s = 0; s < ShipSelection.selectedShipOps.Count; s++)
                {
                    selectedShips.Add(ShipSelection.selectedShipOps[s].databaseShip.shipData.getPrefabName());
                }

                selectedShips.Sort();

                Debug.Log(selectedShips.Count + " vs " + shipDataList.Count);
                if (selectedShips.SequenceEqual(shipDataList))
                {
                    setConditionCompletionState(ConditionCompletionState.Complete);
                }
                else
                {
                    setConditionCompletionState(ConditionCompletionState.Incomplete);
                }
            }
        }

        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave += itemEventHandler;
            
            this.shipDataList = new List<String>();
            
            // The list is built for each group named in the condition data, matched by refName,
            // with each prefab name repeated by its item count. A group named twice in the
            // condition data adds its names twice.
            for (int g = 0; g < mission.missionData.itemGroups.Count; g++)
            {
                for (int m = 0; m < missionConditionData.itemGroups.Count; m++)
                {
                    if (missionConditionData.itemGroups[m] ==
                        mission.missionData.itemGroups[g].refName)
                    {
                        for (int p = 0; p < mission.missionData.itemGroups[g].items.Count; p++)
                        {
                            for(int a = 0; a < mission.missionData.itemGroups[g].items[p].count; a++)
                            {
                                shipDataList.Add(mission.missionData.itemGroups[g].items[p].shipPresetData.shipPrefabName);
                            }
                        }
                    }
                }
            }

            shipDataList.Sort();
            
            // If the value is missing or unparseable, the default selection check is used; "true"
            // parses in any letter case.
            if (bool.TryParse(missionConditionData.parameterData.getValue("selectionMustMatchGroupByDefinition"),
                out this.useDefinition) == false)
            {
                this.useDefinition = false;
            }
        }

        public override void deactivate()
        {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= itemEventHandler;
            Service<SupervisorService>.GetInstance().events.ShipLeave -= itemEventHandler;
        }

        /// <summary>
        /// This runs evaluate only when the 0.05f ticker fires, not on every call.
        /// </summary>
        public override void continuousEvaluate()
        {
            if (continuousEvaluateTicker.tick())
            {
                this.evaluate();
            }
        }

        /// <summary>
        /// This returns the created ships of the same groups the selection check uses.
        /// </summary>
        public override IList<ShipStock> getTargetShips()
        {
            return mission.getShipsFromItemGroups(missionConditionData.itemGroups);
        }
    }
}
