/*
 * Draws transient highlight effects over UI elements in response to the event bus's UIEffect
 * event. Each effect is instantiated under the target element and given the target's pivot,
 * position and its own sorting. Confirm and MovingAttention instances are created per event and
 * not tracked here. Attention highlights are kept one per element in a dictionary, so a repeated
 * show for the same element is ignored and a hide event can destroy the tracked instance.
 */
using System.Collections.Generic;
using JALNERO.Core.Events.Args;
using JALNERO.UI.Animation;
using UnityEngine;
using JALNERO.Core.Supervisor;

namespace JALNERO.Core.Tactical.Tutorial {

    public class UIEffectController : MonoBehaviour {

        public GameObject confirmHighlighter;
        public GameObject attentionHighlighter;
        public GameObject movingAttentionHighlighter;

        /// <summary>
        /// Holds only the most recently created instance and is overwritten by each show event.
        /// </summary>
        private GameObject highlighter;

        /// <summary>
        /// Element to its Attention highlight instance; the only effects this component can later
        /// remove.
        /// </summary>
        private Dictionary<GameObject, GameObject> elementsAndattentionHighlights =
            new Dictionary<GameObject, GameObject>();

        public void Awake() {
            Service<SupervisorService>.GetInstance().events.UIEffect += highlightHandler;
        }

        private void OnDestroy() {
            Service<SupervisorService>.GetInstance().events.UIEffect -= highlightHandler;
        }

        private void highlightHandler(object sender, GameEventArgsHighlightElement e) {
            if (e.show) {
                if (e.highlightType == GameEventArgsHighlightElement.HighlightType.Confirm) {
                    RectTransform target = e.targetElement.GetComponent<RectTransform>();

                    // Confirm effects are parented to the target, so they are destroyed together
                    // with it.
                    highlighter = Instantiate(confirmHighlighter, target.position, target.rotation, target);
                    placeHighlight(target, highlighter);
                }else if (e.highlightType == GameEventArgsHighlightElement.HighlightType.Attention) {
                    if (!elementsAndattentionHighlights.ContainsKey(e.targetElement)) {
                        RectTransform target = e.targetElement.GetComponent<RectTransform>();
                        
                        highlighter = Instantiate(attentionHighlighter, target.position, target.rotation, target);
                        placeHighlight(target, highlighter);
                        
                        elementsAndattentionHighlights.Add(e.targetElement, highlighter);
                    }
                } else if (e.highlightType == GameEventArgsHighlightElement.HighlightType.MovingAttention) {
                    // The instance is parented under targetElement but placed on and sized to
                    // startElement's rect (held in destinationTarget), then given targetElement as
                    // its destination.
                    RectTransform target = e.targetElement.GetComponent<RectTransform>();
                    RectTransform destinationTarget = e.startElement.GetComponent<RectTransform>();
                    
                    highlighter = Instantiate(movingAttentionHighlighter, target.position, target.rotation, target);
                    placeHighlight(destinationTarget, highlighter);
                    
                    ((RectTransform)highlighter.transform).sizeDelta = destinationTarget.sizeDelta;
                    
                    highlighter.GetComponent<MovingAttention>().SetDestination(e.targetElement);
                }
            } else {
                // Hide events are handled only for Attention; other types have no tracked instance
                // to remove.
                if (e.highlightType == GameEventArgsHighlightElement.HighlightType.Attention) {
                    if (elementsAndattentionHighlights.ContainsKey(e.targetElement)) {
                        Destroy(elementsAndattentionHighlights[e.targetElement]);
                        elementsAndattentionHighlights.Remove(e.targetElement);
                    }
                }
            }
        }
        
        private void placeHighlight(RectTransform target, GameObject highlight){
            highlight.GetComponent<RectTransform>().pivot = target.pivot;
            highlight.GetComponent<Canvas>().overrideSorting = true;
            // The position is set after the pivot so the highlight's pivot sits exactly on the
            // target's pivot point.
            highlight.transform.position = target.position;
        }

    }
}
