/*
 * Builds the editor's condition entries for one starmap location and links them to the commands
 * they trigger. A CompleteMission condition is listed when its mission is spawned at this
 * location, according to a map from location refName to mission names; a CampaignStart condition
 * is listed only when no location is given. For each listed condition in a mission script, its
 * outputs are followed to SpawnMission commands, and a Command entry is added to the hub each
 * command targets.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Starmap;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Starmap.EditorInfo
{
    public class ActuatorList : MonoBehaviour
    {
        public Actuator actuatorTemplate;
        public List<Actuator> actuators;

        /// <summary>
        /// The template exists only for cloning, so it is hidden at start.
        /// </summary>
        private void Start()
        => this.actuatorTemplate.gameObject.SetActive(false);

        public void init(
          DFScriptController scriptController,
          StarSystem location,
          Dictionary<string, List<string>> missionSpawnLocations,
          StarmapUI starmapUi)
        {
            List<DFScriptController.ConditionData> allConditions = scriptController.getAllConditions();
            for (int i = 0; i < allConditions.Count; ++i)
            {
                bool listedHere = false;
                // Only CompleteMission conditions that have parameters are checked against the
                // spawn map, and only when a location is given.
                if (allConditions[i].conditionType == "CompleteMission" && allConditions[i].parameterData.parameters.Count > 0 && location != null)
                {
                    string conditionParameters = allConditions[i].parameterData.getValue(ConditionInfo.getMissionParameter(allConditions[i], scriptController.getConditionsPool()));
                    // For example, with the map holding "sysA" -> ["m1"] and this location being
                    // sysA, a condition whose mission parameter is m1 is listed; at any other
                    // location it is not.
                    if (missionSpawnLocations.ContainsKey(location.refName) && missionSpawnLocations[location.refName].Contains(conditionParameters))
                    {
                        Actuator actuator = UIController.createFromTemplate<Actuator>(this.actuatorTemplate.gameObject, true, true);
                        actuator.init(allConditions[i], scriptController);
                        this.actuators.Add(actuator);
                        listedHere = true;
                    }
                }
                else if (allConditions[i].conditionType == "CampaignStart" && location == null)
                {
                    Actuator actuator = UIController.createFromTemplate<Actuator>(this.actuatorTemplate.gameObject, true, true);
                    actuator.init(allConditions[i], scriptController);
                    this.actuators.Add(actuator);
                    listedHere = true;
                }
                // Outputs are followed only for conditions listed at this location, and only when
                // the script is a MissionData.
                if (listedHere && scriptController is MissionData)
                {
                    List<DFScriptController.Output> outputs = allConditions[i].GetOutputs();
                    for (int j = 0; j < outputs.Count; ++j)
                    {
                        DFScriptController.CommandData command = scriptController.GetCommand(outputs[j].targetRefName);
                        if (command.command == "SpawnMission" && command.parameterData.parameters.Count > 0)
                        {
                            string commandParameter = CommandInfo.getLocationParameter(command, scriptController.getCommandPool());
                            string conditionParameters = command.parameterData.getValue(commandParameter);
                            // The command's location parameter names the target system; a command
                            // whose system has no hub adds nothing.
                            JALNERO.UI.CampaignManager.Starmap.Hubs.Hub spawnLocation = starmapUi.findHub(starmapUi.starMapObject.findByRefName(conditionParameters));
                            if (spawnLocation != null)
                            {
                                Command commandEntry = UIController.createFromTemplate<Command>(spawnLocation.editorInfoContainer.editorCommandList.commandTemplate.gameObject, true, true);
                                commandEntry.init(command, scriptController);
                                spawnLocation.editorInfoContainer.editorCommandList.commands.Add(commandEntry);
                            }
                        }
                    }
                }
            }
        }
    }
}
