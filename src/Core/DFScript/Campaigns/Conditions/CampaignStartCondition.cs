/*
 * Completes as soon as it is activated. activate runs the shared activation steps and then
 * evaluate, which sets Complete unconditionally. The base class therefore runs the completion
 * commands at once and, unless the condition is a persistent trigger, deactivates it straight
 * away.
 */
using Assets.Script.Fleet.Attributes;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.DFScript.Campaigns.Conditions
{
  [IsUniqueCondition]
  [ConditionAlwaysActiveAtStart]
  [HideEditorFields("activate,deactivate,onActivate,onDeactivate,onFail,displayName")]
  public class CampaignStartCondition : BaseCampaignCondition, ICampaignCondition
  {
    public CampaignStartCondition(Campaign campaign, DFScriptController.ConditionData campaignConditionData) : base(campaign, campaignConditionData)
    {
    }

    public override void evaluate()
    {
      setConditionCompletionState(ConditionCompletionState.Complete);
    }

    public override void activate(bool withoutEvents = false)
    {
      onActivate(withoutEvents);
      evaluate();
    }

    public override void deactivate(bool withoutEvents = false)
    {
      onDeactivate(withoutEvents);
    }
  }
}
