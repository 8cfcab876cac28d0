/*
 * Marks a piece of UI as a tutorial target under a string tag, announces it on the supervisor's
 * event bus, and draws or removes a highlight overlay on request. The controller hands itself over
 * through init, which has to happen before highlightOn, highlightOff or OnEnable run, since they
 * read its highlighter prefab and guided-mode flag. In guided mode, highlightOn gives the element
 * its own Canvas, plus a GraphicRaycaster, sorted just below the highlighter, and records what it
 * added or overrode so highlightOff can remove or restore exactly that. Pointer clicks, manual
 * triggers and forced clicks all end up as tutorial click events, gated by the optional button's
 * interactable state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events.Args;

namespace JALNERO.Core.Tactical.Tutorial {
    public class TutorialElement : MonoBehaviour, IPointerClickHandler {
        private TutorialElementsController tutorialElementsController;

        /// <summary>
        /// With an empty tag, Awake announces nothing and the controller's scene scan skips the
        /// element, so it stays unregistered until SetTutorialTag gives it a tag.
        /// </summary>
        public string tutorialTag = "";
        /// <summary>
        /// When true, OnPointerClick raises no tutorial click, even when forceClick relays a click
        /// to this component; manualTrigger still raises one.
        /// </summary>
        public bool onlyTriggerExternally;

        [Header("Optional")]
        public Button buttonMustBeInteractable;

        [Header("Optionally auto populated")]
        public RectTransform targetRectTransform;

        [Header("Auto populated")]
        public GameObject highlighter;
        public GameObject forceClickHighlighter;
        [SerializeField]
        private bool highlightIsOn;
        /// <summary>
        /// These flags record whether highlightOn created the Canvas and GraphicRaycaster, so
        /// highlightOff destroys only what it added; the old sort values let it restore a Canvas
        /// that was already there.
        /// </summary>
        private bool addedCanvas;
        private bool addedGrc;
        private bool canvasOldSortOverride;
        private int canvasOldSortOrder;

        public void init(TutorialElementsController tutorialElementsController) {
            this.tutorialElementsController = tutorialElementsController;
        }

        public void Awake() {
            if (tutorialTag != "") {
                Service<SupervisorService>.GetInstance().events.FireNewTutorialElement(this);
            }
        }

        public void OnDestroy() {
        }

        /// <summary>
        /// Announces the element even when the new tag is empty; the controller's handler ignores
        /// empty tags.
        /// </summary>
        public void SetTutorialTag(string newTag) {
            tutorialTag = newTag;
            Service<SupervisorService>.GetInstance().events.FireNewTutorialElement(this);
        }

        public void OnEnable() {
            // Re-asserts overrideSorting when a highlighted element is reactivated in guided mode.
            if (highlightIsOn && tutorialElementsController.guidedModeEnabled) {
                Canvas parentCanvas = gameObject.GetComponent<Canvas>();
                if (parentCanvas != null && !parentCanvas.overrideSorting) {
                    parentCanvas.overrideSorting = true;
                }
            }
        }

        public void highlightOn() {
            if (targetRectTransform == null) {
                targetRectTransform = gameObject.GetComponent<RectTransform>();
            }

            if (!highlightIsOn) {
                //Instantiation of a highlight, sizing it to the object as well as giving it the same transform so changes in the object's movments replicate in the highlight
                highlighter = Instantiate(tutorialElementsController.tutorialHighlighter,
                    targetRectTransform.position, targetRectTransform.rotation, targetRectTransform);
                // Matching the pivot and then resetting the position lines the highlighter's pivot
                // up with the target's pivot; overrideSorting lets it use its own sorting order.
                highlighter.GetComponent<RectTransform>().pivot = targetRectTransform.pivot;
                highlighter.GetComponent<Canvas>().overrideSorting = true;
                highlighter.transform.position = targetRectTransform.position;
                highlightIsOn = true;

                //Add components so this tutorial element can be highlighted
                if (tutorialElementsController.guidedModeEnabled) {
                    Canvas parentCanvas = gameObject.GetComponent<Canvas>();
                    GraphicRaycaster parentCanvasGR = gameObject.GetComponent<GraphicRaycaster>();
                    if (parentCanvas == null) {
                        addedCanvas = true;
                        parentCanvas = gameObject.AddComponent<Canvas>();
                    }
                    else {
                        canvasOldSortOrder = parentCanvas.sortingOrder;
                        canvasOldSortOverride = parentCanvas.overrideSorting;
                        addedCanvas = false;
                    }

                    if (parentCanvasGR == null) {
                        addedGrc = true;
                        gameObject.AddComponent<GraphicRaycaster>();
                    }
                    else {
                        addedGrc = false;
                    }

                    parentCanvas.overrideSorting = true;
                    // Puts the element one step below its highlight, e.g. a highlighter at
                    // sortingOrder 10 puts the element at 9.
                    parentCanvas.sortingOrder = highlighter.GetComponent<Canvas>().sortingOrder - 1;

                    if (addedCanvas) {
                        //re-enable text elements so they render with the added canvas
                        TextMeshProUGUI[] texts = parentCanvas.gameObject.GetComponentsInChildren<TextMeshProUGUI>();
                        for (int i = 0; i < texts.Length; i++) {
                            // Only text that is currently enabled is toggled, so disabled text
                            // stays disabled.
                            if (texts[i].enabled) {
                                texts[i].enabled = false;
                                texts[i].enabled = true;
                            }
                        }
                    }
                }
            }
        }

        public void highlightOff() {
            if (highlighter != null) {
                Destroy(highlighter);
            }

            // Canvas and raycaster cleanup runs only if a highlight was recorded as on, so
            // repeated calls are harmless.
            if (highlightIsOn) {
                highlightIsOn = false;
                if (tutorialElementsController.guidedModeEnabled) {
                    GraphicRaycaster parentCanvasGR = gameObject.GetComponent<GraphicRaycaster>();
                    if (addedGrc && parentCanvasGR != null) {
                        Destroy(parentCanvasGR);
                    }

                    Canvas parentCanvas = gameObject.GetComponent<Canvas>();
                    if (addedCanvas && parentCanvas != null) {
                        Destroy(parentCanvas);
                    }
                    else if (parentCanvas != null) {
                        parentCanvas.sortingOrder = canvasOldSortOrder;
                        parentCanvas.overrideSorting = canvasOldSortOverride;
                    }
                }
            }
        }
        
        public RectTransform getTargetRectTransform() {
            if (targetRectTransform == null) {
                targetRectTransform = gameObject.GetComponent<RectTransform>();
            }

            return targetRectTransform;
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (!onlyTriggerExternally) {
                if (buttonMustBeInteractable == null || buttonMustBeInteractable.interactable) {
                    Service<SupervisorService>.GetInstance().events.FireTutorialClick(this, eventData);
                }
            }
        }

        /// <summary>
        /// Builds a left-button event with no EventSystem and reports it directly; this ignores
        /// onlyTriggerExternally.
        /// </summary>
        public void manualTrigger() {
            if (buttonMustBeInteractable == null || buttonMustBeInteractable.interactable) {
                Service<SupervisorService>.GetInstance()
                    .events.FireTutorialClick(this, new PointerEventData(null) {
                        button = PointerEventData.InputButton.Left
                    });
            }
        }

        /// <summary>
        /// Shows a Confirm effect on the target, then delivers a click with the event's mouse
        /// button to every IPointerClickHandler on this object and its children, this component
        /// included, which then goes through OnPointerClick's own checks.
        /// </summary>
        public void forceClick(GameEventArgsTutorialElement e) {
            Service<SupervisorService>.GetInstance().events.FireUIEffect(getTargetRectTransform().gameObject, GameEventArgsHighlightElement.HighlightType.Confirm);
            PointerEventData eventArgs = new PointerEventData(null) {button = e.mouseButton};
            IPointerClickHandler[] arr = GetComponentsInChildren<IPointerClickHandler>();
            foreach (IPointerClickHandler pointerClickHandler in arr){
                pointerClickHandler.OnPointerClick(eventArgs);
            }
        }
    }
}
