/*
 * Completes when a tutorial or campaign message button is clicked. activate subscribes to tutorial
 * click events and asks for the tag from getOurTag to be highlighted. Each click stores the
 * clicked tag and evaluates. deactivate unsubscribes and removes the highlight.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.DFScript.Campaigns.Conditions
{
  [HideEditorFields("persistant,activeAtStart,onFail")]
  public class MessageButtonClickedCondition : BaseCampaignCondition, ICampaignCondition
  {
    string clickedTag;
    string tagWeAreAttachedTo;

    public MessageButtonClickedCondition(Campaign campaign, DFScriptController.ConditionData campaignConditionData) : base(campaign, campaignConditionData)
    {
    }

    public override void evaluate()
    {
      if(clickedTag != null)
      {
        // Either of the two button tags completes the condition, whichever tag it highlighted.
        if(clickedTag == "tutorialMessage/button" || clickedTag == "campaignMessage/button")
        {
          setConditionCompletionState(ConditionCompletionState.Complete);
          Debug.Log("Message button click condition complete");
        }
      }
    }

    private void tutorialItemClickedEventHandler(object sender, GameEventTutorialArgs e)
    {
      Debug.Log("Click detected: " + e.tutorialItemTag);
      // The last clicked tag is kept across deactivation, but it is only checked again when
      // evaluate next runs.
      clickedTag = e.tutorialItemTag;
      evaluate();
    }

    public override void activate(bool withoutEvents = false)
    {
      onActivate(withoutEvents);
      Service<SupervisorService>.GetInstance().events.TutorialClick += tutorialItemClickedEventHandler;
      Service<SupervisorService>.GetInstance().events.FireTutorialElementHighlight(getOurTag(), true, null);
    }

    public override void deactivate(bool withoutEvents = false)
    {
      
      onDeactivate(withoutEvents);
      Service<SupervisorService>.GetInstance().events.TutorialClick -= tutorialItemClickedEventHandler;
      Service<SupervisorService>.GetInstance().events.FireTutorialElementHighlight(getOurTag(), false, null);
    }

    public override bool isTutorialCondition()
    {
      return true;
    }

    public string getOurTag()
    {
      // The tag defaults on first use to the campaign message button and stays fixed from then on.
      if(tagWeAreAttachedTo == null)
      {
        tagWeAreAttachedTo = "campaignMessage/button";
      }
      return tagWeAreAttachedTo;
    }
  }
}
