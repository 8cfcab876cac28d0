/*
 * Owns the editor info for one starmap location. init stores the location and starmap UI, and each
 * script data change rebuilds the condition list from the new script. Before building, it derives
 * a map from location refName to the missions that SpawnMission commands place there, and
 * ActuatorList uses that map to pick conditions for this location. dataChangeHandler adds entries
 * without clearing, so entries from an earlier run remain until clearLists is called.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Starmap;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Starmap.EditorInfo
{
    public class EditorInfoManager : MonoBehaviour
    {
        public ActuatorList editorActuatorList;
        public CommandList editorCommandList;
        private DFScriptController scriptController;
        private StarSystem location;
        public StarmapUI starmapUi;

        /// <summary>
        /// Missing lists are created first, so clearing also works on a component whose lists were
        /// never set.
        /// </summary>
        public void clearLists()
        {
            if (this.editorCommandList.commands == null)
                this.editorCommandList.commands = new List<Command>();
            for (int index = 0; index < this.editorCommandList.commands.Count; ++index)
                Destroy(this.editorCommandList.commands[index].gameObject);
            this.editorCommandList.commands.Clear();
            if (this.editorActuatorList.actuators == null)
                this.editorActuatorList.actuators = new List<Actuator>();
            for (int index = 0; index < this.editorActuatorList.actuators.Count; ++index)
                Destroy(this.editorActuatorList.actuators[index].gameObject);
            this.editorActuatorList.actuators.Clear();
        }

        public void dataChangeHandler(ViaEditorEventArgsScriptControllerData e)
        {
            this.scriptController = e.scriptController;
            // Relies on init having run first; with no location set, only CampaignStart conditions
            // are listed.
            this.editorActuatorList.init(this.scriptController, this.location, this.getMissionSpawnLocations(), this.starmapUi);
        }

        public void init(StarSystem location, StarmapUI starmapUi)
        {
            this.location = location;
            this.starmapUi = starmapUi;
        }

        /// <summary>
        /// Maps only SpawnMission commands that have both a location and a mission parameter and a
        /// non-null location value; the same mission can appear more than once under one location.
        /// </summary>
        private Dictionary<string, List<string>> getMissionSpawnLocations()
        {
            Dictionary<string, List<string>> missionSpawnLocations = new Dictionary<string, List<string>>();
            List<DFScriptController.CommandData> allCommands = this.scriptController.getAllCommands();
            for (int index = 0; index < allCommands.Count; ++index)
            {
                if (allCommands[index].command == "SpawnMission")
                {
                    string locationParameter = CommandInfo.getLocationParameter(allCommands[index], this.scriptController.getCommandPool());
                    string missionParameter = CommandInfo.getMissionParameter(allCommands[index], this.scriptController.getCommandPool());
                    if (locationParameter != null && missionParameter != null)
                    {
                        string refName = allCommands[index].parameterData.getValue(locationParameter);
                        if (refName != null)
                        {
                            if (!missionSpawnLocations.ContainsKey(refName))
                                missionSpawnLocations.Add(refName, new List<string>());
                            missionSpawnLocations[refName].Add(allCommands[index].parameterData.getValue(missionParameter));
                        }
                    }
                }
            }
            return missionSpawnLocations;
        }
    }
}
