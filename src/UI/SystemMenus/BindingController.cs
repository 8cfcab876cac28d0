/*
 * Captures a key or key combination for one binding slot while its panel is active, then reports
 * it to the OptionsController and hides itself. Each frame Update collects held keys, shows them
 * joined with " + ", and finishes when any collected key is released; the last key becomes the
 * main key and the earlier ones its modifiers.
 */
using JALNERO.Core.GBInput;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALNERO.UI.SystemMenus
{
    public class BindingController : MonoBehaviour
    {
        List<KeyCode> keysPressed = new List<KeyCode>();
        string keyFeedbackText = "";
        public string bindingFor;
        public int bindingSlot;
        public OptionsController optionsController;
        public Text bindingName;
        public Text keyFeedback;

        bool keyWasReleased = false;
        /// <summary>
        /// Must run before a capture starts: it resets the previous capture so keys from an earlier
        /// binding do not carry into this one.
        /// </summary>
        public void init(string bindingFor, int bindingSlot)
        {
            this.bindingFor = bindingFor;
            this.bindingSlot = bindingSlot;
            bindingName.text = bindingFor.ToString();
            gameObject.SetActive(true);
            keyFeedback.text = "";
            keyFeedbackText = "";
            keyWasReleased = false;
            keysPressed.Clear();
        }

        void Update()
        {
            foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
            {
                if (!GBInput.ignoredKeys.Contains(keyCode))
                {
                    if (GBInput.getKeySafe(keyCode))
                    {
                        // Escape ends the capture by sending KeyCode.None with no modifiers for
                        // this slot.
                        if (keyCode == KeyCode.Escape)
                        {
                            optionsController.setBinding(bindingFor, bindingSlot, KeyCode.None, new List<KeyCode>());
                            gameObject.SetActive(false);
                        }
                        else if (!keysPressed.Contains(keyCode))
                        {
                            keysPressed.Add(keyCode);
                        }
                    }
                }
            }
            keyFeedbackText = "";
            for (int i = 0; i < keysPressed.Count; i++)
            {
                keyFeedbackText += KeyNames.getName(keysPressed[i]);
                if (i < keysPressed.Count - 1)
                {
                    keyFeedbackText += " + ";
                }
            }
            keyFeedback.text = keyFeedbackText;
            foreach (KeyCode keyCode in keysPressed)
            {
                if (Input.GetKeyUp(keyCode))
                {
                    keyWasReleased = true;
                }
            }

            if (keyWasReleased)
            {
                // With Ctrl held and then S, releasing S gives keysPressed [LeftControl, S], so S
                // is the key and LeftControl the only modifier.
                optionsController.setBinding(bindingFor, bindingSlot, keysPressed.Last(), keysPressed.Count > 1 ? new List<KeyCode>((keysPressed.Take(keysPressed.Count - 1))) : new List<KeyCode>());
                gameObject.SetActive(false);
            }
        }
    }
}
