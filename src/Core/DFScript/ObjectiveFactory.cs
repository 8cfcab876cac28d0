using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Campaigns;
using JALNERO.Core.DFScript.Campaigns.Objective;
using JALNERO.Core.DFScript.Exceptions;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.DFScript.Missions.Objective;

namespace JALNERO.Core.DFScript
{
    /// <summary>
    /// Builds objectives from script data: the condition class named by conditionType +
    /// "Condition" in the script's conditions pool is created with (owner, data) and wrapped in the
    /// objective class of its kind.
    /// </summary>
    public class ObjectiveFactory
    {
        public IMissionObjective getMissionObjective(Mission mission, DFScriptController.ObjectiveData objectiveData)
        {
            IMissionCondition condition = (IMissionCondition)createCondition(mission.missionData.getConditionsPool(), objectiveData, mission);
            return new MissionObjective(condition, mission, objectiveData);
        }

        public ICampaignObjective getCampaignObjective(Campaigns.Campaign campaign, DFScriptController.ObjectiveData objectiveData)
        {
            ICampaignCondition condition = (ICampaignCondition)createCondition(campaign.campaignData.getConditionsPool(), objectiveData, campaign);
            return new CampaignObjective(condition, campaign, objectiveData);
        }

        /// <summary>
        /// An unknown condition type throws UnknownConditionException; an exception in the
        /// condition's constructor is rethrown as itself, not wrapped by reflection.
        /// </summary>
        internal static object createCondition(string conditionsPool, DFScriptController.ConditionData conditionData, object owner)
        {
            string typeName = string.Format(conditionsPool, conditionData.conditionType + "Condition");
            Type conditionType = Type.GetType(typeName);
            if (conditionType == null)
            {
                throw new UnknownConditionException("Unknown condition: " + typeName);
            }
            try
            {
                return Activator.CreateInstance(conditionType, new object[] { owner, conditionData });
            }
            catch (TargetInvocationException e)
            {
                if (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                throw;
            }
        }
    }
}
