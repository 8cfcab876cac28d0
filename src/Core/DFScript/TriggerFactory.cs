using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Campaigns;
using JALNERO.Core.DFScript.Campaigns.Triggers;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.DFScript.Missions.Triggers;

namespace JALNERO.Core.DFScript
{
    /// <summary>
    /// Builds triggers from script data the same way ObjectiveFactory builds objectives, wrapping
    /// the condition in the trigger class of its kind.
    /// </summary>
    public class TriggerFactory
    {
        public IMissionTrigger getMissionTrigger(Mission mission, DFScriptController.TriggerData triggerData)
        {
            IMissionCondition condition = (IMissionCondition)ObjectiveFactory.createCondition(mission.missionData.getConditionsPool(), triggerData, mission);
            return new MissionTrigger(condition, mission, triggerData);
        }

        public ICampaignTrigger getCampaignTrigger(Campaigns.Campaign campaign, DFScriptController.TriggerData triggerData)
        {
            ICampaignCondition condition = (ICampaignCondition)ObjectiveFactory.createCondition(campaign.campaignData.getConditionsPool(), triggerData, campaign);
            return new CampaignTrigger(condition, campaign, triggerData);
        }
    }
}
