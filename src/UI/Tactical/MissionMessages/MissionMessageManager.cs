/*
 * Queues mission and tutorial messages raised through supervisor events and shows them one at a
 * time. Each message appears either in the main message box, with title, icon, button and control
 * hint, or in the tutorial box. Each frame, Update shows the next queued message when nothing is
 * on screen, rechecks the trigger the current message depends on, and clears the message once its
 * time is up. Messages tied to an incomplete trigger, or closed by a button press, keep resetting
 * their start time, so they stay until the trigger resolves or the button is clicked. The shown
 * and queued messages can be exported as CommandData and re-queued on import.
 */
using JALNERO.Core.Data.DFScript;
using static JALNERO.Core.Data.DFScript.DFScriptController;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Animation;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical.MissionMessages
{
    public class MissionMessageManager : MonoBehaviour
    {
        public GameObject messageBox;

        public GameObject tutorialMessageBox;

        public TextPrinter title;

        public TextPrinter description;

        public Image icon;

        public GameObject messageButtonContainer;
        public TextPrinter messageButtonText;

        public JALNERO.Core.GBInput.ControlDisplayBetter controlDisplay;

        public TextPrinter tutorialDescription;

        public GameObject tutorialButtonContainer;
        public TextPrinter tutorialButtonText;

        string lastTitle = "@";

        /// <summary>
        /// FIFO of messages waiting to be shown. It is created in init, so init must run before the
        /// first Update.
        /// </summary>
        Queue<MissionMessageForUI> missionMessages;

        /// <summary>
        /// Time.unscaledTime when the current message appeared or was last extended, so slowing or
        /// pausing timeScale does not shorten the display.
        /// </summary>
        float missionMessageStartTime;

        /// <summary>
        /// Default lifetime in seconds for messages whose showDuration is zero.
        /// </summary>
        float missionMessageShowTime = 6f;

        /// <summary>
        /// Null whenever no message is on screen, which is what lets showNextMessageIfAny pull the
        /// next one.
        /// </summary>
        MissionMessageForUI currentMissionMessage;

        Mission mission;

        /// <summary>
        /// Binds to the mission whose triggers are looked up by name, starts with an empty queue
        /// and hidden boxes, then subscribes both message events to add and wires up button clicks
        /// and condition changes.
        /// </summary>
        public void init(Mission mission)
        {
            this.mission = mission;

            missionMessages = new Queue<MissionMessageForUI>();
            clearMessage();

            Service<SupervisorService>.GetInstance().events.MissionMessage += add;
            Service<SupervisorService>.GetInstance().events.TutorialMessage += add;

            Service<SupervisorService>.GetInstance().events.TutorialClick += checkButton;
            Service<SupervisorService>.GetInstance().events.MissionConditionStateChange += conditionStateChangeHandler;
        }

        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.MissionMessage -= add;
            Service<SupervisorService>.GetInstance().events.TutorialMessage -= add;
            Service<SupervisorService>.GetInstance().events.TutorialClick -= checkButton;
            Service<SupervisorService>.GetInstance().events.MissionConditionStateChange -= conditionStateChangeHandler;
        }

        void conditionStateChangeHandler(System.Object sender, MissionConditionArgs e)
        {
            // Rechecks only when the changed condition is the one the displayed message refers to
            // by refName.
            if(currentMissionMessage != null && currentMissionMessage.mm.relatesToTrigger != null && e.missionCondition.getRefName() == currentMissionMessage.mm.relatesToTrigger.refName)
            {
                checkCurrentMessageTrigger();
            }
        }

        /// <summary>
        /// Requires a current message. The message resolves, and the next one is shown, when its
        /// trigger is no longer Incomplete or has gone from active to inactive.
        /// </summary>
        void checkCurrentMessageTrigger()
        {
            if (currentMissionMessage.mm.relatesToTrigger != null)
            {
                //clear and load next if current trigger has resolved.
                if (mission.triggers[currentMissionMessage.mm.relatesToTrigger.refName].getConditionCompletionState() != JALNERO.Core.DFScript.ConditionCompletionState.Incomplete
                    || (!mission.triggers[currentMissionMessage.mm.relatesToTrigger.refName].isActive() && mission.triggers[currentMissionMessage.mm.relatesToTrigger.refName].wasActive()))    //was active, but is now inactive
                {
                    clearMessage();
                    showNextMessageIfAny();
                    return;
                }
            }

            // Otherwise the timer restarts while the trigger is still Incomplete or the message
            // waits for a button press. Because Update calls this every frame, the timeout never
            // fires for such messages.
            if ((currentMissionMessage.mm.relatesToTrigger != null && mission.triggers[currentMissionMessage.mm.relatesToTrigger.refName].getConditionCompletionState() == JALNERO.Core.DFScript.ConditionCompletionState.Incomplete)
                || (currentMissionMessage.mm.showButton && currentMissionMessage.mm.closeOnButtonPress))    //extend life off show time if causal trigger is not complete
            {
                missionMessageStartTime = Time.unscaledTime;
            }
        }

        /// <summary>
        /// Both add overloads only enqueue; the message is displayed on a later Update.
        /// </summary>
        public void add(System.Object sender, MissionMessageArgs e)
        {
            missionMessages.Enqueue(new MissionMessageForUI(e.mission, e.missionMessageData));
        }

        public void add(System.Object sender, TutorialMessageArgs e)
        {
            missionMessages.Enqueue(new MissionMessageForUI(e.mission, e.missionMessageData));
        }

        void Update()
        {
            // The order matters: fill the screen first, then let a trigger resolve the message,
            // then apply the timeout.
            showNextMessageIfAny();

            if (currentMissionMessage != null)
            {
                checkCurrentMessageTrigger();
            }

            if (currentMissionMessage != null)
            {
                // A nonzero showDuration overrides the default. For example, a message shown at 10
                // s clears once unscaled time passes 16 s when showDuration is 0, or once it
                // passes 13 s when showDuration is 3.
                if ((currentMissionMessage.showDuration != 0 && missionMessageStartTime + currentMissionMessage.showDuration < Time.unscaledTime)
                    || (currentMissionMessage.showDuration == 0 && missionMessageStartTime + missionMessageShowTime < Time.unscaledTime))    //if message is up and sonner or later than show time, clear it and do next, if any messages are left
                {
                    clearMessage();
                    showNextMessageIfAny();
                }
            }
        }

        void showNextMessageIfAny()
        {
            if (missionMessages.Count > 0 && currentMissionMessage == null)     //no messages on screen, send another into the message box, if any are left in the que
            {
                showNextNotification();
            }
        }

        //gets the top item from the que and puts it on screen, setting the infornmation about it in the UI
        void showNextNotification()
        {
            currentMissionMessage = missionMessages.Dequeue();
            // A sourceFilter of tutorialmessage, in any letter case, goes to the tutorial box;
            // everything else uses the main box.
            if (currentMissionMessage.mm.sourceFilter.ToLower() != "tutorialmessage")
            {
                messageBox.SetActive(true);

                lastTitle = title.text;
                title.setText(currentMissionMessage.getTitle());
                description.setText(currentMissionMessage.mm.messageText);
                icon.sprite = currentMissionMessage.getSprite();

                if (currentMissionMessage.mm.showButton)
                {
                    messageButtonContainer.SetActive(true);
                    messageButtonText.text = currentMissionMessage.mm.buttonText;
                }
                else
                {
                    messageButtonContainer.SetActive(false);
                }

                // The display is switched off before its input names change and back on
                // afterwards, which puts it through a disable/enable cycle with the new hint.
                if (currentMissionMessage.mm.controlHint != "")
                {
                    controlDisplay.gameObject.SetActive(false);
                    controlDisplay.GBInputNames = new string[1] { currentMissionMessage.mm.controlHint };
                    controlDisplay.gameObject.SetActive(true);
                }
                else
                {
                    controlDisplay.gameObject.SetActive(false);
                }
            }
            else
            {
                tutorialMessageBox.SetActive(true);

                lastTitle = "";
                tutorialDescription.setText(currentMissionMessage.mm.messageText);

                if (currentMissionMessage.mm.showButton)
                {
                    tutorialButtonContainer.SetActive(true);
                    tutorialButtonText.text = currentMissionMessage.mm.buttonText;
                }
                else
                {
                    tutorialButtonContainer.SetActive(false);
                }
            }

            // The audio is announced through an event, together with the source filter, rather
            // than played here.
            if (currentMissionMessage.mm.messageAudioFile != null)
            {
                Service<SupervisorService>.GetInstance().events.FireMissionMessageAudio(currentMissionMessage.mm.sourceFilter, currentMissionMessage.mm.messageAudioFile);
            }

            missionMessageStartTime = Time.unscaledTime;
        }

        void checkButton(System.Object sender, GameEventTutorialArgs e)
        {
            // Only messages that show a button and close on press react to the tutorial or mission
            // message button tags. The next queued message then appears on the following Update.
            if (currentMissionMessage != null && currentMissionMessage.mm.showButton && currentMissionMessage.mm.closeOnButtonPress)
            {
                if (e.tutorialItemTag == "tutorialMessage/button" || e.tutorialItemTag == "missionMessage/button")
                {
                    clearMessage();
                }
            }
        }

        /// <summary>
        /// Hides both boxes, whichever one was used.
        /// </summary>
        void clearMessage()
        {
            messageBox.SetActive(false);
            tutorialMessageBox.SetActive(false);
            currentMissionMessage = null;
        }

        /// <summary>
        /// Exports the displayed message first and then the queue in order. Importing therefore
        /// recreates the same order, with the formerly displayed message at the head of the queue.
        /// </summary>
        public List<CommandData> exportStateData()
        {
            List<CommandData> exportedMessages = new List<CommandData>();

            if (currentMissionMessage != null)
            {
                exportedMessages.Add(currentMissionMessage.cd);
            }

            List<MissionMessageForUI> rs = missionMessages.ToList();
            for (int i = 0; i < rs.Count; ++i)
            {
                exportedMessages.Add(rs[i].cd);
            }

            return exportedMessages;
        }

        public void importStateData(List<CommandData> importedMessages)
        {
            // Appends to the existing queue. A command of exactly TutorialMessage is routed as a
            // tutorial message and any other as a mission message, both tied to the current
            // mission.
            for (int i = 0; i < importedMessages.Count; i++)
            {
                if (importedMessages[i].command == "TutorialMessage")
                {
                    add(null, new TutorialMessageArgs() { mission = mission, missionMessageData = importedMessages[i] });
                }
                else
                {
                    add(null, new MissionMessageArgs() { mission = mission, missionMessageData = importedMessages[i] });
                }
            }
        }
    }
}
