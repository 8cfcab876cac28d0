/*
 * Keeps a tag-to-element registry of tutorial UI elements and applies tutorial events from the
 * supervisor's event bus to them: visibility, highlighting, forced clicks and guided-mode
 * switching. Awake collects every TutorialElement in the scene, inactive ones included, and
 * subscribes the handlers; OnDestroy unsubscribes the same set. highlightedTutorialElements
 * records which tags should be highlighted, with a null value for a tag whose element has not
 * registered yet, so newTutorialElementHandler can apply the highlight when it arrives. A
 * highlight can be tied to a campaign condition ref and is cleared when that condition leaves
 * Incomplete. The number of highlighted tags drives a colour tween on the guided-mode screen
 * image.
 */
using System.Collections.Generic;
using JALNERO.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using JALNERO.Core.Events;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events.Args;

namespace JALNERO.Core.Tactical.Tutorial {
    public class TutorialElementsController : MonoBehaviour {
        /// <summary>
        /// One element per tag; a later registration through newTutorialElementHandler replaces the
        /// earlier element under the same tag.
        /// </summary>
        public Dictionary<string, TutorialElement> tutorialElements = new Dictionary<string, TutorialElement>();
        /// <summary>
        /// A null value means a highlight was requested for a tag whose element is not registered
        /// yet.
        /// </summary>
        public Dictionary<string, TutorialElement> highlightedTutorialElements =
            new Dictionary<string, TutorialElement>();
        /// <summary>
        /// Maps a campaign condition ref to the elements to un-highlight when it completes; the
        /// same element can appear more than once if it was added twice.
        /// </summary>
        public Dictionary<string, List<TutorialElement>> highlightsToClearOnTriggerComplete =
            new Dictionary<string, List<TutorialElement>>();
        public GameObject tutorialHighlighter;


        /// <summary>
        /// Read by each element when highlighting, to decide whether to add and sort its own
        /// Canvas.
        /// </summary>
        public bool guidedModeEnabled = false;
        public GameObject guidedModeScreen;

        private Image guidedModeImage;
        /// <summary>
        /// Tween targets for the guided-mode screen: used when the highlighted count reaches one
        /// and when it drops to zero.
        /// </summary>
        private Color guidedModeVisible = new Color(0, 0, 0, 0);
        private Color guidedModeHidden = new Color(0, 0, 0, 0);

        public void Awake() {
            // Passing true includes inactive objects. Elements whose own Awake fired before this
            // handler subscribed are picked up here rather than by the event.
            TutorialElement[] tes = FindObjectsOfType<TutorialElement>(true);

            for (int i = 0; i < tes.Length; i++) {
                // When two elements share a tag, the first one found keeps it and only that one
                // receives init.
                if (tutorialElements.ContainsKey(tes[i].tutorialTag)) {
                    Debug.LogWarning("Tutorial element cannot be added twice: " + tes[i].tutorialTag);
                }
                else {
                    if (tes[i].tutorialTag != "") {
                        tutorialElements.Add(tes[i].tutorialTag, tes[i]);
                        tes[i].init(this);
                    }
                }
            }

            // guidedModeScreen needs an Image component, because the highlight tween colours it.
            guidedModeImage = guidedModeScreen.GetComponent<Image>();

            Service<SupervisorService>.GetInstance().events.TutorialElementVisiblity += visibilityHandler;
            Service<SupervisorService>.GetInstance().events.TutorialElementHighlight += highlightHandler;
            Service<SupervisorService>.GetInstance().events.TutorialElementForceClick += forceClickHandler;
            Service<SupervisorService>.GetInstance().events.NewTutorialElement += newTutorialElementHandler;
            Service<SupervisorService>.GetInstance().events.DestroyedTutorialElement += destroyedTutorialElementHandler;
            Service<SupervisorService>.GetInstance().events.CampaignConditionStateChange +=
                triggerChangeHandler;
            Service<SupervisorService>.GetInstance().events.TutorialSetGuidedMode += guidedModeChangeHandler;
        }

        private void OnDestroy() {
            Service<SupervisorService>.GetInstance().events.TutorialElementVisiblity -= visibilityHandler;
            Service<SupervisorService>.GetInstance().events.TutorialElementHighlight -= highlightHandler;
            Service<SupervisorService>.GetInstance().events.TutorialElementForceClick -= forceClickHandler;
            Service<SupervisorService>.GetInstance().events.NewTutorialElement -= newTutorialElementHandler;
            Service<SupervisorService>.GetInstance().events.DestroyedTutorialElement -=
                destroyedTutorialElementHandler;
            Service<SupervisorService>.GetInstance().events.CampaignConditionStateChange -=
                triggerChangeHandler;
            Service<SupervisorService>.GetInstance().events.TutorialSetGuidedMode -= guidedModeChangeHandler;
        }

        /// <summary>
        /// Shows or hides the guided-mode screen only; highlights that are already on keep their
        /// current Canvas setup.
        /// </summary>
        private void guidedModeChangeHandler(object sender, GameEventArgsBool e) {
            guidedModeEnabled = e.setting;
            guidedModeScreen.SetActive(guidedModeEnabled);
        }

        /// <summary>
        /// Any state other than Incomplete clears every highlight tied to that condition, and the
        /// entry is dropped so it fires once.
        /// </summary>
        private void triggerChangeHandler(object sender, CampaignConditionArgs e) {
            // The key is the condition's ref name, which has to match the triggerRef given to
            // addHighlightClearTrigger.
            if (highlightsToClearOnTriggerComplete.ContainsKey(e.campaignCondition.getRefName()) &&
                e.campaignCondition.getConditionCompletionState() !=
                DFScript.ConditionCompletionState.Incomplete) {
                foreach (TutorialElement te in highlightsToClearOnTriggerComplete[e.campaignCondition.getRefName()]) {
                    te.highlightOff();
                }

                highlightsToClearOnTriggerComplete.Remove(e.campaignCondition.getRefName());
            }
        }

        /// <summary>
        /// Forced clicks for unregistered tags are dropped, not queued.
        /// </summary>
        private void forceClickHandler(object sender, GameEventArgsTutorialElement e) {
            if (tutorialElements.ContainsKey(e.elementName)) {
                tutorialElements[e.elementName].forceClick(e);
            }
        }

        private void newTutorialElementHandler(object sender, GameEventTutorialArgs e) {
            if (e.tutorialItemTag != "") {
                if (tutorialElements.ContainsKey(e.tutorialItemTag)) {
                    //We have a new (or updated) tutorial element that has the same tag
                    e.tutorialElement.init(this);
                    tutorialElements[e.tutorialItemTag] = e.tutorialElement;

                    // Re-highlights only when the tag was highlighted by a different object; the
                    // same object announcing again is left alone. The replayed request has no
                    // triggerRef, so no new clear trigger is added.
                    if (highlightedTutorialElements.ContainsKey(e.tutorialItemTag) &&
                        highlightedTutorialElements[e.tutorialItemTag] != e.tutorialElement) {
                        //The updated element was highlighted
                        if (highlightedTutorialElements[e.tutorialItemTag] != null) {
                            highlightedTutorialElements[e.tutorialItemTag].highlightOff();
                        }

                        highlightHandler(null, new GameEventArgsTutorialElement() {
                            elementName = e.tutorialItemTag,
                            setting = true
                        });
                    }
                }
                else {
                    tutorialElements.Add(e.tutorialItemTag, e.tutorialElement);
                    e.tutorialElement.init(this);
                    // A pending null entry left by highlightHandler is fulfilled now that an
                    // object exists for the tag.
                    if (highlightedTutorialElements.ContainsKey(e.tutorialItemTag) &&
                        highlightedTutorialElements[e.tutorialItemTag] == null) {
                        //We wanted this element highlighted, but we didn't have an object yet
                        highlightHandler(null, new GameEventArgsTutorialElement() {
                            elementName = e.tutorialItemTag,
                            setting = true
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Drops the registry and highlight entries without calling highlightOff.
        /// </summary>
        private void destroyedTutorialElementHandler(object sender, GameEventTutorialArgs e) {
            if (e.tutorialItemTag != "" && tutorialElements.ContainsKey(e.tutorialItemTag)) {
                tutorialElements.Remove(e.tutorialItemTag);
                if (highlightedTutorialElements.ContainsKey(e.tutorialItemTag)) {
                    highlightedTutorialElements.Remove(e.tutorialItemTag);
                }
            }
        }

        private void visibilityHandler(object sender, GameEventArgsTutorialElement e) {
            if (tutorialElements.ContainsKey(e.elementName)) {
                // Reactivating an object runs the element's OnEnable, which restores its canvas
                // override if it is highlighted.
                tutorialElements[e.elementName].gameObject.SetActive(e.setting);
            }
        }

        private void highlightHandler(object sender, GameEventArgsTutorialElement e) {
            if (tutorialElements.ContainsKey(e.elementName)) {
                if (e.setting) {
                    tutorialElements[e.elementName].highlightOn();
                    highlightedTutorialElements[e.elementName] = tutorialElements[e.elementName];

                    // Ties this highlight to a campaign condition so triggerChangeHandler can
                    // clear it later.
                    if (e.triggerRef != null && e.triggerRef != "") {
                        addHighlightClearTrigger(e.triggerRef, tutorialElements[e.elementName]);
                    }
                }
                else {
                    // The stored element may be a destroyed Unity object, which compares equal to
                    // null.
                    if (tutorialElements[e.elementName] != null) {
                        tutorialElements[e.elementName].highlightOff();
                    }

                    highlightedTutorialElements.Remove(e.elementName);
                }
            }
            else {
                if (e.setting) {
                    //We want the highlight on, add it to the tally, once he spawns in we'll turn it on
                    highlightedTutorialElements[e.elementName] = null;
                }
                else {
                    //The element was removed before it was spawned, remove it from the highlight stack
                    highlightedTutorialElements.Remove(e.elementName);
                }
            }

            //guided mode visiblity
            if (highlightedTutorialElements.Count == 1) {
                if (guidedModeImage.rectTransform != null) {
                    LeanTween.cancel(guidedModeImage.rectTransform);
                    LeanTween.color(guidedModeImage.rectTransform, guidedModeVisible, 0.3f);
                }
            }
            else {
                if (highlightedTutorialElements.Count == 0) {
                    if (guidedModeImage.rectTransform != null) {
                        LeanTween.cancel(guidedModeImage.rectTransform);
                        LeanTween.color(guidedModeImage.rectTransform, guidedModeHidden, 0.3f);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the list on first use for a ref; duplicates are not filtered.
        /// </summary>
        public void addHighlightClearTrigger(string triggerRef, TutorialElement te) {
            if (!highlightsToClearOnTriggerComplete.ContainsKey(triggerRef)) {
                highlightsToClearOnTriggerComplete.Add(triggerRef, new List<TutorialElement>());
            }

            highlightsToClearOnTriggerComplete[triggerRef].Add(te);
        }
    }
}
