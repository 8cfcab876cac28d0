/*
 * Shows one script command as an editor entry: its command name, plus the localized display name
 * of the mission it refers to when it has a mission parameter that resolves to a mission.
 * Otherwise the parameter text is set to an empty string.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.DFScript.Common;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Starmap.EditorInfo
{
    public class Command : MonoBehaviour
    {
        public TextMeshProUGUI commandName;
        public TextMeshProUGUI parameterText;

        public void init(DFScriptController.CommandData commandData, DFScriptController scriptController)
        {
            this.commandName.text = commandData.command;
            List<string> stringList = new List<string>();
            string missionParameter = CommandInfo.getMissionParameter(commandData, scriptController.getCommandPool());
            if (missionParameter != null)
            {
                MissionData missionData = scriptController.getCampaignPackage().findMission(commandData.parameterData.getValue(missionParameter));
                if (missionData != null)
                    stringList.Add(Localize.GetText(missionData.getTranslationKey("displayName"), missionData.displayName));
            }
            this.parameterText.text = string.Join(", ", (IEnumerable<string>) stringList);
        }
    }
}
