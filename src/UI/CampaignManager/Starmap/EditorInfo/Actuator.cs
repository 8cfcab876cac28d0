/*
 * Shows one script condition as an editor entry. Its kind toggles the objective or trigger marker,
 * its condition type becomes the name, and any mission it refers to is listed by its localized
 * display name.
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
    public class Actuator : MonoBehaviour
    {
        public GameObject objectiveType;
        public GameObject triggerType;
        public TextMeshProUGUI actuatorName;
        public TextMeshProUGUI parameterText;

  public void init(DFScriptController.ConditionData conditionData, DFScriptController scriptController)
  {
    // A condition of neither kind leaves both markers as they were.
    if (conditionData is DFScriptController.ObjectiveData)
    {
      this.objectiveType.SetActive(true);
      this.triggerType.SetActive(false);
    }
    else if (conditionData is DFScriptController.TriggerData)
    {
      this.objectiveType.SetActive(false);
      this.triggerType.SetActive(true);
    }
    this.actuatorName.text = conditionData.conditionType;
    List<string> stringList = new List<string>();
    // When the condition has no mission parameter, or the mission is not found, the list stays
    // empty and the parameter text becomes an empty string.
    string missionParameter = ConditionInfo.getMissionParameter(conditionData, scriptController.getConditionsPool());
    if (missionParameter != null)
    {
      MissionData missionData = scriptController.getCampaignPackage().findMission(conditionData.parameterData.getValue(missionParameter));
      if (missionData != null)
        stringList.Add(Localize.GetText(missionData.getTranslationKey("displayName"), missionData.displayName));
    }
    this.parameterText.text = string.Join(", ", (IEnumerable<string>) stringList);
  }
    }
}
