/*
 * Wraps a ConfigurableButton on the same GameObject for command palette pages. It binds the
 * button's key shortcut from inputType and switches it between three looks: selected,
 * half-selected and off. The component is looked up lazily and cached, so the visual methods work
 * even before init runs.
 */
using JALNERO.UI.Buttons;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALNERO.UI.Tactical.CommandPalette
{
    class CommandPaletteButton : MonoBehaviour
    {
        ConfigurableButton configurableButton;

        public string inputType;

        public Orders orders;

        //-----------------------------INITIALIZATION

        public void init()
        {
            // The lookup is lazy, so init works whether or not getConfigurableButton has already
            // cached the component.
            if (configurableButton == null)
                configurableButton = gameObject.GetComponent<ConfigurableButton>();

            configurableButton.setKeyShortcut(inputType);
        }

        //-------------------------------VISUAL STATES

        public void turnOn()
        {
            // Each state sets both overlays so the previous look never lingers: on and half each
            // show one overlay, and off shows neither.
            getConfigurableButton().selectedOverlay.SetActive(true);
            getConfigurableButton().halfSelectedOverlay.SetActive(false);
        }

        public void turnOnHalf()
        {
            getConfigurableButton().selectedOverlay.SetActive(false);
            getConfigurableButton().halfSelectedOverlay.SetActive(true);
        }

        public void turnOff()
        {
            getConfigurableButton().selectedOverlay.SetActive(false);
            getConfigurableButton().halfSelectedOverlay.SetActive(false);
        }

        //----------------------------DATA MANAGEMENT
        public ConfigurableButton getConfigurableButton()
        {
            if (configurableButton == null)
                configurableButton = gameObject.GetComponent<ConfigurableButton>();

            return configurableButton;
        }
    }
}
