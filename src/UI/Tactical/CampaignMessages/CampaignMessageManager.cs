/*
 * Shows campaign and tutorial messages one at a time from a queue fed by game events. init creates
 * the queue and subscribes the handlers, and OnDestroy removes them; init must run before the
 * first Update, which reads that queue. Each frame, Update shows the next queued message when none
 * is on screen, rechecks the current message against its campaign trigger, and clears it once its
 * display time has passed. Condition changes and button clicks can clear a message early, and
 * exportStateData and importStateData save and restore pending messages as command data.
 */
namespace JALNERO.UI.Tactical.CampaignMessages {
	using DF.Service;
	using JALNERO.Core.Supervisor;
	
	using JALNERO.UI.Animation;
	using UnityEngine;
	using System.Collections.Generic;
	using System.Linq;
	using JALNERO.Core.Events.Args;
	using UnityEngine.UI;
	using JALNERO.Core.Tactical.Ship;
	using System;
	using JALNERO.Core.Data.DFScript;
	using JALNERO.Core.DFScript.Campaigns;
	
	public class CampaignMessageManager : MonoBehaviour {
		public GameObject messageBox;
		public GameObject tutorialMessageBox;
		public TextPrinter title;
		public TextPrinter description;
		public Image icon;
		public GameObject messageButtonContainer;
		public TextPrinter messageButtonText;
		public TextPrinter tutorialDescription;
		public GameObject tutorialButtonContainer;
		public TextPrinter tutorialButtonText;

		/// <summary>
		/// Pending messages. The one on screen is held separately in currentCampaignMessage, which
		/// is null when nothing is shown.
		/// </summary>
		Queue<CampaignMessageForUI> campaignMessages;
		float campaignMessageStartTime;
		CampaignMessageForUI currentCampaignMessage;
		string lastTitle = "@";
		Campaign campaign;
		/// <summary>
		/// Default display time in seconds, used when a message's showDuration is 0.
		/// </summary>
		float campaignMessageShowTime = 6;

		public void init(Campaign campaign) {
			this.campaign = campaign;
			campaignMessages = new Queue<CampaignMessageForUI>();
			clearMessage();
			SERVICE.events.CampaignMessage += add;
			SERVICE.events.CampaignTutorialMessage += add;

			SERVICE.events.TutorialClick += checkButton;
			SERVICE.events.CampaignConditionStateChange += conditionStateChangeHandler;
		}

		private void OnDestroy() {
			SERVICE.events.CampaignMessage -= add;
			SERVICE.events.CampaignTutorialMessage -= add;
			SERVICE.events.TutorialClick -= checkButton;
			SERVICE.events.CampaignConditionStateChange -= conditionStateChangeHandler;
		}

		void conditionStateChangeHandler(object sender, CampaignConditionArgs e) {
			// Reacts only when the changed condition's ref name matches the current message's
			// trigger. cm is checked first, and tm only when cm is null.
			if (currentCampaignMessage != null) {
				if (currentCampaignMessage.cm != null) {
					if (currentCampaignMessage.cm.relatesToTrigger != null) {
						if (e.campaignCondition.getRefName() ==
							currentCampaignMessage.cm.relatesToTrigger.refName) {
							
							checkCurrentMessageTrigger();
						}
					}
				} else if (currentCampaignMessage.tm != null) {
					if (currentCampaignMessage.tm.relatesToTrigger != null) {
						if (e.campaignCondition.getRefName() ==
							currentCampaignMessage.tm.relatesToTrigger.refName) {

							checkCurrentMessageTrigger();
						}
					}
				}
			}
		}
		/// <summary>
		/// Needs a current message. A trigger-linked message is cleared, and the next one shown, as
		/// soon as its trigger is no longer Incomplete, or was active and no longer is. While the
		/// trigger stays Incomplete, or the message closes on its button, every check resets the
		/// start time, so the timeout in Update never fires.
		/// </summary>
		void checkCurrentMessageTrigger() {
			if (currentCampaignMessage.cm != null) {
				if (currentCampaignMessage.cm.relatesToTrigger != null) {
					if (campaign.triggers[currentCampaignMessage.cm.relatesToTrigger.refName]
						.getConditionCompletionState() != JALNERO.Core.DFScript.ConditionCompletionState.Incomplete ||
						(!campaign.triggers[currentCampaignMessage.cm.relatesToTrigger.refName]
							.isActive() &&
							campaign.triggers[currentCampaignMessage.cm.relatesToTrigger.refName]
								.wasActive())) {
						clearMessage();
						showNextMessageIfAny();
						return;
					}
				}
				// Example: a 6 second message tied to an Incomplete trigger is re-stamped each
				// frame and stays visible; once the trigger completes, the check above clears it.
				if ((currentCampaignMessage.cm.relatesToTrigger != null &&
					campaign.triggers[currentCampaignMessage.cm.relatesToTrigger.refName]
						.getConditionCompletionState() ==
					JALNERO.Core.DFScript.ConditionCompletionState.Incomplete) ||
						(currentCampaignMessage.cm.showButton &&
						currentCampaignMessage.cm.closeOnButtonPress)) {

					campaignMessageStartTime = Time.unscaledTime;
				}
			} else if (currentCampaignMessage.tm != null) {
				if (currentCampaignMessage.tm.relatesToTrigger != null) {
					if (campaign.triggers[currentCampaignMessage.tm.relatesToTrigger.refName]
						.getConditionCompletionState() != JALNERO.Core.DFScript.ConditionCompletionState.Incomplete ||
						(!campaign.triggers[currentCampaignMessage.tm.relatesToTrigger.refName]
							.isActive() &&
							campaign.triggers[currentCampaignMessage.tm.relatesToTrigger.refName]
								.wasActive())) {
						clearMessage();
						showNextMessageIfAny();
						return;
					}
				}
				if ((currentCampaignMessage.tm.relatesToTrigger != null &&
					campaign.triggers[currentCampaignMessage.tm.relatesToTrigger.refName]
						.getConditionCompletionState() ==
					JALNERO.Core.DFScript.ConditionCompletionState.Incomplete) ||
						(currentCampaignMessage.tm.showButton &&
						currentCampaignMessage.tm.closeOnButtonPress)) {

					campaignMessageStartTime = Time.unscaledTime;
				}
			}
		}

		/// <summary>
		/// Both overloads only enqueue; the next Update displays the message.
		/// </summary>
		public void add(System.Object sender, CampaignMessageArgs e) {
			campaignMessages.Enqueue(new CampaignMessageForUI(e.campaign, e.campaignMessageData));
		}

		public void add(System.Object sender, CampaignTutorialMessageArgs e) {
			campaignMessages.Enqueue(new CampaignMessageForUI(e.campaign, e.campaignMessageData));
		}

		void Update() {
			// The order is idle check, trigger check, then timeout, so a message shown this frame
			// is also checked against its trigger before the time comparison.
			showNextMessageIfAny();
			if (currentCampaignMessage != null) {
				checkCurrentMessageTrigger();
			}
			if (currentCampaignMessage != null) {
				// Unscaled time keeps the timer running while the game is paused or slowed. With
				// showDuration 10 and a start at 100 seconds, the message clears on the first
				// frame after 110. A showDuration of 0 falls back to campaignMessageShowTime.
				if ((currentCampaignMessage.showDuration != 0 &&
					(campaignMessageStartTime + currentCampaignMessage.showDuration <
					Time.unscaledTime)) ||
					(currentCampaignMessage.showDuration == 0 &&
					(campaignMessageStartTime + campaignMessageShowTime < Time.unscaledTime))) {

					clearMessage();
					showNextMessageIfAny();
				}
			}
		}

		void showNextMessageIfAny() {
			if (campaignMessages.Count > 0 && currentCampaignMessage == null) {
				showNextNotification();
			}
		}

		void showNextNotification() {
			currentCampaignMessage = campaignMessages.Dequeue();

			// The command name picks the layout. "TutorialMessage" uses the tutorial box with text
			// and an optional button only. Anything else uses the full box with title, text, icon,
			// an optional button and optional audio.
			if (currentCampaignMessage.cd.command != "TutorialMessage") {
				messageBox.SetActive(true);
				lastTitle = title.text;
				title.setText(currentCampaignMessage.getTitle());
				description.setText(currentCampaignMessage.cm.messageText);
				icon.sprite = currentCampaignMessage.getSprite();
				if (currentCampaignMessage.cm.showButton) {
					messageButtonContainer.SetActive(true);
					messageButtonText.text = currentCampaignMessage.cm.buttonText;
				} else {
					messageButtonContainer.SetActive(false);
				}
				if (currentCampaignMessage.cm.messageAudioFile != null) {
					SERVICE.events.FireMissionMessageAudio(currentCampaignMessage.getTitle(), currentCampaignMessage.cm.messageAudioFile);
				}
			} else {
				tutorialMessageBox.SetActive(true);
				lastTitle = "";
				tutorialDescription.setText(currentCampaignMessage.tm.messageText);
				if (currentCampaignMessage.tm.showButton) {
					tutorialButtonContainer.SetActive(true);
					tutorialButtonText.text = currentCampaignMessage.tm.buttonText;
				} else {
					tutorialButtonContainer.SetActive(false);
				}
			}
			// Stamped after the content is set, so each message's timer starts when it is shown.
			campaignMessageStartTime = Time.unscaledTime;
		}

		void clearMessage() {
			// Both boxes are hidden whatever kind was shown. showNextMessageIfAny picks up the
			// next message, either right away or on the next Update.
			messageBox.SetActive(false);
			tutorialMessageBox.SetActive(false);
			currentCampaignMessage = null;
		}

		void checkButton(System.Object sender, GameEventTutorialArgs e) {
			if (currentCampaignMessage != null) {
				// A click closes the message only when it allows closing by button and the clicked
				// tag is one of the two message button tags. The next message follows on the next
				// Update.
				if ((currentCampaignMessage.cm != null &&
					currentCampaignMessage.cm.showButton &&
					currentCampaignMessage.cm.closeOnButtonPress) ||
					(currentCampaignMessage.tm != null &&
					currentCampaignMessage.tm.showButton &&
					currentCampaignMessage.tm.closeOnButtonPress)) {
					if (e.tutorialItemTag == "tutorialMessage/button" || e.tutorialItemTag == "campaignMessage/button") {
						clearMessage();
					}
				}
			}
		}

		public List<DFScriptController.CommandData> exportStateData() {
			List<DFScriptController.CommandData> toExport = new List<DFScriptController.CommandData>();
			// The shown message comes first, then the queue front to back, so an import puts the
			// shown message back at the head of the queue.
			if (currentCampaignMessage != null) {
				toExport.Add(currentCampaignMessage.cd);
			}
			List<CampaignMessageForUI> convertedQueue = campaignMessages.ToList();
			for (int i = 0; i < convertedQueue.Count; i++) {
				toExport.Add(convertedQueue[i].cd);
			}
			return toExport;
		}

		public void importStateData(List<DFScriptController.CommandData> importedMessages) {
			for (int i = 0; i < importedMessages.Count; i++) {
				// Entries are routed by command name to the matching add overload, mirroring the
				// layout choice in showNextNotification. Imported messages are appended after
				// anything already queued.
				if (importedMessages[i].command == "TutorialMessage") {
					add(null, new CampaignTutorialMessageArgs {
						campaign = campaign,
						campaignMessageData = importedMessages[i]
					});
				} else {
					add(null, new CampaignMessageArgs {
						campaign = campaign,
						campaignMessageData = importedMessages[i]
					});
				}
			}
		}
	}
}
