/*
 * Drives a configurable UI button: callers register primary, secondary, callback and hover actions
 * with payloads, and pointer clicks or a keyboard shortcut run them. A shortcut is the name of an
 * input binding in GBInputManager, and its label text comes from the localized Controls table. The
 * label shows only while the binding is enabled and no edit field is active, which is tracked
 * through supervisor events subscribed in Awake and removed in OnDestroy. Update turns a release
 * of the shortcut into forceClick. Hovering shows a delayed tooltip, and LeanTween fades a
 * highlight image for hover and click feedback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using JALNERO.Core.GBInput;
using JALNERO.UI.Animation;
using System;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Database;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using JALNERO.Core.Tactical.Tutorial;

namespace JALNERO.UI.Buttons
{
    public class ConfigurableButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Main elements")]
        public GameObject textContainer;
        public GameObject iconContainer;
        public GameObject shortcutContainer;
        public Button button;
        public ConfigurableTooltip toolTip;

        [Header("Configurables")]
        public Image buttonIcon;
        public Image buttonIconOverlay;
        public TextSetter text;

        public TextMeshProUGUI shortcutTextTM;
        public Text shortcutText;
        public string shortcut = "";
        public bool useToolTip;
        public bool useToolTipEvenWhenDisabled;
        public LocalizedStringTable controlsStringTable;

        [Header("Other")]
        public GameObject selectedOverlay;
        public GameObject halfSelectedOverlay;
        /// <summary>
        /// Actions and payloads are stored in pairs; each action is called with its own payload,
        /// which may be null.
        /// </summary>
        Action<object> primaryAction;
        Action<object> secondaryAction;
        Action<object> callbackAction;
        object primaryPayload;
        object secondaryPayload;
        object callbackPayload;
        Action<object> mouseEnterAction;
        Action<object> mouseExitAction;
        object mouseEnterPayload;
        object mouseExitPayload;
        /// <summary>
        /// Defaults to true and is recomputed only for a non-empty shortcut with a bound key.
        /// </summary>
        bool shortcutEnabled = true;

        public TutorialElement tutorialElement;

        /// <summary>
        /// Set when the shortcut label reappears, so that Update ignores the shortcut for that one
        /// frame.
        /// </summary>
        private bool shortcutWasEnabledThisFrame;
        private bool inputFieldIsActive;

        [Header("Animation")]
        public Image highlight;

        /// <summary>
        /// setKeyShortcut runs before the event subscriptions and sets up the label from the
        /// inspector value. The icon overlay starts fully filled and the highlight fully
        /// transparent.
        /// </summary>
        public void Awake()
        {
            setKeyShortcut(shortcut);

            setTimerFill(1f);
            highlight.color = new Color(highlight.color.r, highlight.color.g, highlight.color.b, 0);
            toolTip.gameObject.SetActive(false);

            Service<SupervisorService>.GetInstance().events.InputEnableChange += inputCategoryChange;
            Service<SupervisorService>.GetInstance().events.EditFieldActive += inputFieldChange;
        }

        /// <summary>
        /// Only when no table is assigned: blocks until localization has initialized, then falls
        /// back to the table named Controls.
        /// </summary>
        private void attemptLocalizationSetup()
        {
            if (controlsStringTable == null || controlsStringTable.TableReference == null)
            {
                if (LocalizationSettings.InitializationOperation.IsDone == false)
                {
                    Debug.Log("Waiting for localization setup completion");
                    LocalizationSettings.InitializationOperation.WaitForCompletion();
                }

                controlsStringTable = new LocalizedStringTable("Controls");
            }
        }

        /// <summary>
        /// Removes the same handlers added in Awake, so the supervisor's events keep no reference
        /// to a destroyed button.
        /// </summary>
        public void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.InputEnableChange -= inputCategoryChange;
            Service<SupervisorService>.GetInstance().events.EditFieldActive -= inputFieldChange;
        }

        /// <summary>
        /// While an edit field is active the shortcut counts as disabled, so keys typed into the
        /// field do not press the button.
        /// </summary>
        private void inputFieldChange(object sender, GameEventArgsBool e)
        {
            inputFieldIsActive = e.setting;
            updateKeyShortcutEnabledState();
        }


        public void setPrimaryAction(Action<object> newPrimary, object payload = null)
        {
            primaryAction = newPrimary;
            primaryPayload = payload;
        }

        public void setSecondaryAction(Action<object> newSecondary, object payload = null)
        {
            secondaryAction = newSecondary;
            secondaryPayload = payload;
        }

        public void setCallbackAction(Action<object> newCallback, object payload = null)
        {
            callbackAction = newCallback;
            callbackPayload = payload;
        }

        public void setMouseEnterAction(Action<object> mouseEnter, object payload = null)
        {
            mouseEnterAction = mouseEnter;
            mouseEnterPayload = payload;
        }

        public void setMouseExitAction(Action<object> mouseExit, object payload = null)
        {
            mouseExitAction = mouseExit;
            mouseExitPayload = payload;
        }


        public void setIcon(Sprite icon)
        {
            if (icon != null)
            {
                iconContainer.SetActive(true);
                buttonIcon.sprite = icon;
                buttonIconOverlay.sprite = icon;
            }
            else
            {
                iconContainer.SetActive(false);
            }
        }

        public void setIconColor(Color c)
        {
            buttonIcon.color = c;
            buttonIconOverlay.color = c;
        }


        /// <summary>
        /// An empty string turns the tooltip off entirely and leaves the old label text in place.
        /// </summary>
        public void setTooltip(string newText, bool alsoUseWhenDisabled = false)
        {
            if (newText != "")
            {
                toolTip.setLabel(newText);
                useToolTip = true;
                useToolTipEvenWhenDisabled = alsoUseWhenDisabled;
            }
            else
            {
                useToolTip = false;
                useToolTipEvenWhenDisabled = false;
            }
        }

        /// <summary>
        /// Empty text hides the container without clearing the previous text.
        /// </summary>
        public void setText(string newText)
        {
            if (newText != "")
            {
                text.setText(newText);
                textContainer.SetActive(true);
            }
            else
            {
                textContainer.SetActive(false);
            }
        }

        /// <summary>
        /// An empty name or a binding with KeyCode.None hides the label. The TextMeshPro label
        /// takes precedence over the legacy Text, which is hidden when both exist. The
        /// enabled-state check at the end can hide the label again.
        /// </summary>
        public void setKeyShortcut(string inputType)
        {
            attemptLocalizationSetup();


            shortcut = inputType;
            if (inputType == "" || GBInputManager.getBindings()[inputType].keyCode == KeyCode.None)
            {
                shortcutContainer.SetActive(false);
            }
            else
            {
                shortcutContainer.SetActive(true);
                if (shortcutTextTM != null)
                {
                    shortcutTextTM.text = GBInputManager.getBindings()[inputType].getInputAsString(-1, controlsStringTable);

                    if (shortcutText != null)
                    {
                        shortcutText.gameObject.SetActive(false);
                    }

                }
                else
                {
                    if (shortcutText != null)
                    {
                        shortcutText.gameObject.SetActive(true);
                        shortcutText.text = GBInputManager.getBindings()[inputType].getInputAsString(-1, controlsStringTable);
                    }

                }



            }



            updateKeyShortcutEnabledState();

        }

        /// <summary>
        /// Skipped for empty or unbound shortcuts. The label's activeSelf serves as the previous
        /// enabled state, so the frame flag is set only on a change from hidden to shown.
        /// </summary>
        public void updateKeyShortcutEnabledState()
        {
            if (shortcut != "" && GBInputManager.getBindings()[shortcut].keyCode != KeyCode.None)
            {
                Debug.Log(shortcut + " " + GBInputManager.IsEnabled(shortcut));

                shortcutEnabled = GBInputManager.IsEnabled(shortcut) && !inputFieldIsActive;

                if (shortcutContainer.activeSelf != shortcutEnabled)
                {
                    shortcutContainer.SetActive(shortcutEnabled);

                    if (shortcutEnabled == true)
                    {
                        shortcutWasEnabledThisFrame = true;
                    }
                }
            }
        }


        private void inputCategoryChange(object sender, GameEventArgsInputCategory e)
        {
            updateKeyShortcutEnabledState();
        }

        public void setTimerFill(float amount)
        {
            buttonIconOverlay.fillAmount = amount;
        }

        /// <summary>
        /// Left click requires an interactable button. Persistent onClick listeners only trigger
        /// the flash here, and the listeners themselves are not invoked. primaryAction then runs,
        /// followed by callbackAction. Right click runs secondaryAction and then callbackAction.
        /// The callback runs only when the primary or secondary action is set, and other mouse
        /// buttons are ignored.
        /// </summary>
        public void OnPointerClick(PointerEventData data)
        {
            if (data.button == PointerEventData.InputButton.Left)
            {
                if (button.interactable == true)
                {
                    if (button.onClick.GetPersistentEventCount() > 0)
                    {
                        animationSelect();
                    }
                    if (primaryAction != null)
                    {
                        animationSelect();
                        primaryAction(primaryPayload);

                        if (callbackAction != null)
                        {
                            callbackAction(callbackPayload);
                        }
                    }
                }
            }
            else if (data.button == PointerEventData.InputButton.Right)
            {
                if (button.interactable == true)
                {
                    if (secondaryAction != null)
                    {
                        animationSelect();
                        secondaryAction(secondaryPayload);

                        if (callbackAction != null)
                        {
                            callbackAction(callbackPayload);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A release of the shortcut key clicks the button only when the shortcut is enabled and
        /// the button is interactable. The frame flag is cleared after the check, so a release in
        /// the same frame that re-enabled the shortcut is ignored.
        /// </summary>
        private void Update()
        {
            if (shortcut != "" && !shortcutWasEnabledThisFrame)
            {
                if (shortcutEnabled == true && GBInputManager.getUp(shortcut))
                {
                    if (button.interactable == true)
                    {
                        forceClick();
                    }
                }
            }
            if (shortcutWasEnabledThisFrame == true)
            {
                shortcutWasEnabledThisFrame = false;
            }
        }

        /// <summary>
        /// Unlike a pointer click, this invokes the persistent onClick listeners itself and does
        /// not check interactable; Update checks that before calling. With both listeners and a
        /// primary action, both run and the flash restarts.
        /// </summary>
        public void forceClick()
        {
            
            {
                if (button.onClick.GetPersistentEventCount() > 0)
                {
                    animationSelect();
                    button.onClick.Invoke();
                }
                if (primaryAction != null)
                {
                    animationSelect();
                    primaryAction(primaryPayload);

                    if (callbackAction != null)
                    {
                        callbackAction(callbackPayload);
                    }
                }
            }

            // Hides the tooltip object directly rather than through cancelShow.
            if (useToolTip == true)
            {
                toolTip.gameObject.SetActive(false);
                
            }

            //just to make sure the tutorial tutorial system works with this regardless of whether whether
            //it ran through the tutorial system in the first place
            if (tutorialElement != null)
            {
                // Passes a synthetic left-click event with no EventSystem, so the tutorial element
                // registers the press.
                tutorialElement.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left});
            }
        }

        /// <summary>
        /// The highlight turns on only when the button is interactable. The tooltip also appears on
        /// a disabled button when useToolTipEvenWhenDisabled is set, and the enter action runs
        /// either way.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {




            if (button.interactable == true)
            {
                animationHighlightOn();

                if (useToolTip)
                {
                    toolTip.showWithDelay();
                }
            }
            else
            {
                if (useToolTipEvenWhenDisabled == true)
                {
                    if (useToolTip)
                    {
                        toolTip.showWithDelay();
                    }
                }
            }


            if (mouseEnterAction != null)
            {
                mouseEnterAction(mouseEnterPayload);
            }





        }

        /// <summary>
        /// Fades the highlight out and cancels a pending tooltip whatever the interactable state,
        /// so a tooltip shown on a disabled button also closes.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            animationHighlightOff();

            if (useToolTip)
            {
                toolTip.cancelShow();
            }

            if (mouseExitAction != null)
            {
                mouseExitAction(mouseExitPayload);
            }


        }

        /// <summary>
        /// Cancelling running tweens first keeps a fade-in and a fade-out from overlapping.
        /// Ignoring time scale keeps the fade running while Time.timeScale is zero.
        /// </summary>
        public void animationHighlightOn()
        {
            LeanTween.cancel(highlight.rectTransform);
            LeanTween.alpha(highlight.rectTransform, 0.35f, 0.2f).setIgnoreTimeScale(true);
        }

        public void animationHighlightOff()
        {
            LeanTween.cancel(highlight.rectTransform);
            LeanTween.alpha(highlight.rectTransform, 0f, 0.2f).setIgnoreTimeScale(true);
        }

        /// <summary>
        /// Jumps the highlight to full opacity and fades it to zero over 0.3 seconds as a click
        /// flash.
        /// </summary>
        public void animationSelect()
        {
            LeanTween.cancel(highlight.rectTransform);
            highlight.color = new Color(highlight.color.r, highlight.color.g, highlight.color.b, 1);
            LeanTween.alpha(highlight.rectTransform, 0f, 0.3f).setIgnoreTimeScale(true);
        }






    }
}
