/*
 * A condition that completes when a tutorial click reports one of the two message-button tags.
 * Activation subscribes to TutorialClick and highlights the element named by getOurTag;
 * deactivation unsubscribes and removes that highlight. Each click stores its tag and
 * re-evaluates.
 */
using System;
using System.Collections.Generic;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using UnityEngine;
using Random = UnityEngine.Random;
using JALNERO.Core.DFScript.Missions;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    /// <summary>
    /// These three base editor fields are hidden for this condition.
    /// </summary>
    [HideEditorFields("persistant,activeAtStart,onFail")]
    public class MessageButtonClickedCondition : BaseMissionCondition, IMissionCondition
    {
        /// <summary>
        /// Holds the last clicked tag, which is null until the first click, so evaluate does
        /// nothing before then.
        /// </summary>
        private string clickedTag;
        private string tagWeAreAttachedTo;

        public MessageButtonClickedCondition(Mission mission, DFScriptController.ConditionData missionConditionData) : base(mission, missionConditionData) { }

        public override void evaluate()
        {
            if (clickedTag != null)
            {
                // Either tag completes the condition, whatever getOurTag returns; clicks with any
                // other tag leave the state unchanged.
                if (clickedTag == "tutorialMessage/button" || clickedTag == "missionMessage/button")
                {
                    this.setConditionCompletionState(ConditionCompletionState.Complete);
                    
                    Debug.Log("Message button click condition complete");
                }
            }
        }

        private void tutorialItemClickedEventHandler(object sender, GameEventTutorialArgs e)
        {
            Debug.Log("Click detected: " + e.tutorialItemTag);
            this.clickedTag = e.tutorialItemTag;
            evaluate();
        }

        public override void activate(bool withoutEvents = false)
        {
            onActivate(withoutEvents);
            Service<SupervisorService>.GetInstance().events.TutorialClick += tutorialItemClickedEventHandler;
            Service<SupervisorService>.GetInstance().events.FireTutorialElementHighlight(getOurTag(), true, null);
        }

        public override void deactivate()
        {
            onDeactivate();
            Service<SupervisorService>.GetInstance().events.TutorialClick -= tutorialItemClickedEventHandler;
            Service<SupervisorService>.GetInstance().events.FireTutorialElementHighlight(getOurTag(), false, null);
        }

        public override IList<ShipStock> getTargetShips() { return new List<ShipStock>();}

        /// <summary>
        /// Falls back to "missionMessage/button" on first use, because the code shown never assigns
        /// the field another value.
        /// </summary>
        public string getOurTag()
        {
            if(tagWeAreAttachedTo == null) { tagWeAreAttachedTo = "missionMessage/button"; }
            return tagWeAreAttachedTo;
        }
    }
}
