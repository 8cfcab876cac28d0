using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Starmap;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Starmap.EditorInfo
{
    /// <summary>
    /// Builds the actuator entries for one location, and also pushes SpawnMission command entries
    /// into the command lists of other hubs.
    /// </summary>
    public class ActuatorList : MonoBehaviour
    {
        public Actuator actuatorTemplate;
        public List<Actuator> actuators;

        /// <summary>
        /// The template stays in the hierarchy as a clone source only, so it is hidden rather than
        /// destroyed.
        /// </summary>
        private void Start()
        => this.actuatorTemplate.gameObject.SetActive(false);

        /// <summary>
        /// A null location means the campaign-start view: only CampaignStart conditions are listed
        /// then, and CompleteMission conditions need a non-null location.
        /// </summary>
        public void init(
          DFScriptController scriptController,
          StarSystem location,
          Dictionary<string, List<string>> missionSpawnLocations,
          StarmapUI starmapUi)
        {
            List<DFScriptController.ConditionData> allConditions = (List<DFScriptController.ConditionData>) scriptController.getAllConditions();
            for (int index1 = 0; index1 < allConditions.Count; ++index1)
            {
                bool flag = false;
                // A CompleteMission condition is listed here only when the mission it waits for is
                // spawned at this location, according to the map built from SpawnMission commands.
                if (allConditions[index1].conditionType == "CompleteMission" && allConditions[index1].parameterData.parameters.Count > 0 && location != null)
                {
                    string conditionParameters = allConditions[index1].parameterData.getValue(ConditionInfo.getMissionParameter(allConditions[index1], scriptController.getConditionsPool()));
                    if (missionSpawnLocations.ContainsKey(location.refName) && missionSpawnLocations[location.refName].Contains(conditionParameters))
                    {
                        Actuator template = UIController.createFromTemplate<Actuator>(this.actuatorTemplate.gameObject, true, true);
                        template.init(allConditions[index1], scriptController);
                        this.actuators.Add(template);
                        flag = true;
                    }
                }
                else if (allConditions[index1].conditionType == "CampaignStart" && location == null)
                {
                    Actuator template = UIController.createFromTemplate<Actuator>(this.actuatorTemplate.gameObject, true, true);
                    template.init(allConditions[index1], scriptController);
                    this.actuators.Add(template);
                    flag = true;
                }
                // Command entries are added only when the controller is a MissionData and this
                // condition was listed at this location.
                if (flag && scriptController is MissionData)
                {
                    List<DFScriptController.Output> outputs = allConditions[index1].GetOutputs();
                    for (int index2 = 0; index2 < outputs.Count; ++index2)
                    {
                        // Each output names a command by refName; only SpawnMission commands with
                        // parameters produce an entry.
                        DFScriptController.CommandData command = scriptController.GetCommand(outputs[index2].targetRefName);
                        if (command.command == "SpawnMission" && command.parameterData.parameters.Count > 0)
                        {
                            string commandParameter = CommandInfo.getLocationParameter(command, scriptController.getCommandPool());
                            string conditionParameters = command.parameterData.getValue(commandParameter);
                            JALNERO.UI.CampaignManager.Starmap.Hubs.Hub spawnLocation = starmapUi.findHub(starmapUi.starMapObject.findByRefName(conditionParameters));
                            // Skip commands whose target location has no hub on the starmap.
                            if (!((UnityEngine.Object) spawnLocation == (UnityEngine.Object) null))
                            {
                                // The command entry is created from the target hub's own template
                                // and added to that hub's list, so it is cleaned up when that
                                // hub's lists are cleared.
                                Command template = UIController.createFromTemplate<Command>(spawnLocation.editorInfoContainer.editorCommandList.commandTemplate.gameObject, true, true);
                                template.init(command, scriptController);
                                spawnLocation.editorInfoContainer.editorCommandList.commands.Add(template);
                            }
                        }
                    }
                }
            }
        }
    }
}
