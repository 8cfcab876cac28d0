/*
 * Shows one input's translated name and its two bindings as text, and passes a click on either
 * binding to the OptionsController, which opens the key capture window.
 */
using UnityEngine;
using JALNERO.Core.GBInput;
using UnityEngine.UI;
using UnityEngine.Localization;

namespace JALNERO.UI.SystemMenus
{
    public class BindingItem : MonoBehaviour
    {
        public OptionsController optionsController;
        public Text bindingName;
        public Text binding1;
        public Text binding2;
        public string inputType;

        public void init(string inputType, GBInput input, LocalizedStringTable controlTranslations)
        {
            // Looks up "control" plus the input type; a missing entry shows "NO TRANSLATION: " and
            // the raw type instead.
            var translatedBindingControl = controlTranslations.GetTable().GetEntry("control" + inputType);
            if (translatedBindingControl != null)
            {
                bindingName.text = translatedBindingControl.LocalizedValue;
            }
            else
            {
                bindingName.text = "NO TRANSLATION: " + inputType;
            }
            // getInputAsString takes indices 0 and 1 for the two bindings.
            binding1.text = input.getInputAsString(0, controlTranslations);
            binding2.text = input.getInputAsString(1, controlTranslations);
            this.inputType = inputType;
        }

        public void bindClick(int bindSlot)
        {
            optionsController.showKeyBindWindow(inputType, bindSlot);
        }
    }
}
