/*
 * Shows the localized key bound to a named input shortcut. When GBInputManager.getUp reports that
 * shortcut, it invokes onInputDetected and sends a synthetic left click to every pointer-click
 * handler on elementToForceClick. The object hides itself while the shortcut is unset, unbound,
 * disabled by its input category or blocked by an active edit field. The supervisor's events keep
 * that state current.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events.Args;
using UnityEngine.EventSystems;
using JALNERO.Core.GBInput;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;

namespace JALNERO.UI.Buttons
{
	public class ShortcutDisplayer : MonoBehaviour
	{
		public string shortcut = "";
		public TextMeshProUGUI shortcutTextTM;

		LocalizedStringTable controlsStringTable;
		private bool shortcutEnabled = true;

		public UnityEvent onInputDetected;
		public GameObject elementToForceClick;
		private IPointerClickHandler[] elementPointerClickHandler;

		private bool inputFieldIsActive = false;

		public void Awake()
		{
			setKeyShortcut(shortcut);
			// Subscribing in Awake rather than OnEnable keeps these handlers attached while the
			// object is inactive, so they can show it again. OnDestroy removes them.
			Service<SupervisorService>.GetInstance().events.InputEnableChange += inputCategoryChange;
			Service<SupervisorService>.GetInstance().events.EditFieldActive += inputFieldChange;

			if(elementToForceClick != null)
			{
				// The handlers are collected once here, so components added to elementToForceClick
				// later are not clicked.
				elementPointerClickHandler = elementToForceClick.GetComponents<IPointerClickHandler>();
			}
		}

		public void OnDestroy()
		{
			Service<SupervisorService>.GetInstance().events.InputEnableChange -= inputCategoryChange;
			Service<SupervisorService>.GetInstance().events.EditFieldActive -= inputFieldChange;
		}

		public void Update()
		{
			if(shortcut != "" && GBInputManager.getUp(shortcut) && shortcutEnabled)
			{
				onInputDetected?.Invoke();
				forceClick();
			}
		}

		private void inputFieldChange(object sender, GameEventArgsBool e)
		{
			inputFieldIsActive = e.setting;
			updateKeyShortcutEnabledState();
		}

		void attemptLocalizationSetup()
		{
			if (controlsStringTable == null || controlsStringTable.TableReference==null ) 
			{
				// WaitForCompletion blocks until Unity Localization has initialized, so the
				// Controls table can be built and used straight away. Later calls reuse the table
				// once it exists.
				if(!LocalizationSettings.InitializationOperation.IsDone)
				{
					Debug.Log("Waiting for localization setup completion");
					LocalizationSettings.InitializationOperation.WaitForCompletion();
				}

				controlsStringTable = new LocalizedStringTable("Controls");
			}
		}

		public void setKeyShortcut(string inputType)
		{
			attemptLocalizationSetup();
			
			shortcut = inputType;

			// An empty name or a binding with KeyCode.None hides the object. The label text is
			// refreshed only for bound keys.
			if(inputType == "" || GBInputManager.getBindings()[inputType].keyCode == KeyCode.None)
			{
				gameObject.SetActive(false);
			}
			else
			{
				gameObject.SetActive(true);
				if(shortcutTextTM != null)
				{
					shortcutTextTM.text = GBInputManager.getBindings()[inputType].getInputAsString(-1, controlsStringTable);
                }
			}

			updateKeyShortcutEnabledState();
        }

        public void updateKeyShortcutEnabledState()
        {
            if (shortcut != "" && GBInputManager.getBindings()[shortcut].keyCode != KeyCode.None)
            {
                // The active state mirrors the enabled state. An empty or unbound shortcut leaves
                // both as they are.
                shortcutEnabled = GBInputManager.IsEnabled(shortcut) && !inputFieldIsActive;
                if (gameObject.activeSelf != shortcutEnabled)
                {
                    gameObject.SetActive(shortcutEnabled);
                }
            }
        }

        private void inputCategoryChange(object sender, GameEventArgsInputCategory e)
        {
            updateKeyShortcutEnabledState();
        }

		public void forceClick()
		{
			if(elementPointerClickHandler != null)
			{
				for(int x = 0; x < elementPointerClickHandler.Length; x++)
				{
					elementPointerClickHandler[x].OnPointerClick(new PointerEventData(null) {button = PointerEventData.InputButton.Left});
				}
			}
		}
	}
}
