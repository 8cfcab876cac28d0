/*
 * Switches between the loadout selector and the loadout editor so only one is active at a time.
 * Enabling this component always returns to the selector.
 */
using UnityEngine;
using JALNERO.UI.CampaignManager.LoadoutEditor;

namespace JALNERO.UI.CampaignManager.Fitting
{
    public class ModeSwitch : MonoBehaviour
    {
        public LoadoutSelectorController loadoutSelector;

        public LoadoutEditorController loadoutEditor;

        public void OnEnable()
        {
            switchToLoadoutSelector();
        }

        public void switchToLoadoutEditor()
        {
            loadoutSelector.gameObject.SetActive(false);
            loadoutEditor.gameObject.SetActive(true);
            // The editor receives the ship and loadout chosen in the selector after the editor is
            // activated.
            loadoutEditor.setSelectedShip(loadoutSelector.getSelectedShip());
            loadoutEditor.setSelectedLoadout(loadoutSelector.getSelectedLoadout());
        }

        public void switchToLoadoutSelector()
        {
            loadoutSelector.gameObject.SetActive(true);
            loadoutEditor.gameObject.SetActive(false);
        }

    }
}
