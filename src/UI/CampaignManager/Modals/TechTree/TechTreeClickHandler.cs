/*
 * Handles clicks on tech tree items for the local player. A click records the item. If the item
 * can be researched, is not yet unlocked and all three costs are covered, the click either
 * confirms at once in guided mode or fills the controller's confirm dialog.
 * techTreeItemClickConfirm then unlocks the tech, deducts the costs and marks the item researched.
 * init must be called first, because every method reads the state and controller it stores.
 */
using JALNERO.UI.CampaignManager.TechTree;
using UnityEngine;
using JALNERO.Core.GameState;
using JALNERO.Core.Data;
using JALNERO.Core.Supervisor;

namespace JALNERO.UI.CampaignManager.Modals.TechTree
{
    public class TechTreeClickHandler : ITechTreeDataDisplayer {

        /// <summary>
        /// Both selection fields hold the last clicked item even when the click was rejected, and
        /// techTreeItemClickConfirm acts on them.
        /// </summary>
        TechTreeUIItem selectedTechTreeUiItem;
        TechTreeItemData selectedTechTreeItemData;
        State state;
        public StrategicUIAudio strategicUIAudio;
        private TechTreeController techTreeController;

        public TechTreeItemData getSelectedItemData() {
            return selectedTechTreeItemData;
        }

        public void techTreeItemClick(TechTreeUIItem selectedUiItem) {
            selectedTechTreeUiItem = selectedUiItem;
            selectedTechTreeItemData = selectedUiItem.techTreeItemData;
            // Each resource must be at least its cost: research 50 against a cost of 50 passes,
            // while 49 fails. If any condition fails, the dialog is left untouched.
            if (state.factionStates.getResearch(state.factionStates.localPlayerFaction.factionId) >= selectedTechTreeItemData.researchCost &&
                state.factionStates.getFunds(state.factionStates.localPlayerFaction.factionId) >= selectedTechTreeItemData.resourceCost &&
                state.factionStates.getProtomatter(state.factionStates.localPlayerFaction.factionId) >= selectedTechTreeItemData.protomatterCost &&
                selectedUiItem.isResearchable &&            
                !state.tech.isUnlocked(state.factionStates.localPlayerFaction, GameDataGlobal.findTech(selectedTechTreeItemData.techReference.gameDataPrefabName))) {

                if (techTreeController.managerController.InGuidedMode()) {
                    techTreeItemClickConfirm();
                }
                else {
                    // The dialog's text and icon come from the global tech entry keyed by the same
                    // prefab name used in the unlock check.
                    IGameDataTechUnlock unlock = GameData.globalTechList[selectedTechTreeItemData.techReference.gameDataPrefabName];

                    techTreeController.confirmDialogContainer.SetActive(true);
                    techTreeController.confirmName.text = unlock.getDisplayName();
                    techTreeController.confirmDescription.text = unlock.getDescription();
                    techTreeController.confirmImage.sprite = unlock.getIcon();

                    // Cost rows whose cost is zero are hidden, though their text is still set.
                    techTreeController.researchCostContainer.SetActive(selectedTechTreeItemData.researchCost > 0);
                    techTreeController.researchCostText.text = selectedTechTreeItemData.researchCost.ToString();
                    techTreeController.resourceCostContainer.SetActive(selectedTechTreeItemData.resourceCost > 0);
                    techTreeController.resourceCostText.text = selectedTechTreeItemData.resourceCost.ToString();
                    techTreeController.protomatterCostContainer.SetActive(selectedTechTreeItemData.protomatterCost > 0);
                    techTreeController.protomatterCostText.text = selectedTechTreeItemData.protomatterCost.ToString();

                }
            }
        }

        /// <summary>
        /// Costs are not checked again here; this relies on the preceding click having passed the
        /// checks. For example, funds of 400 and a resourceCost of 150 leave funds at 250.
        /// </summary>
        public void techTreeItemClickConfirm() {
            state.tech.Unlock(state.factionStates.localPlayerFaction, GameDataGlobal.findTech(selectedTechTreeItemData.techReference.gameDataPrefabName));
            state.factionStates.setResearch(state.factionStates.localPlayerFaction.factionId, state.factionStates.getResearch(state.factionStates.localPlayerFaction.factionId) - selectedTechTreeItemData.researchCost, false);
            state.factionStates.setFunds(state.factionStates.localPlayerFaction.factionId, state.factionStates.getFunds(state.factionStates.localPlayerFaction.factionId) - selectedTechTreeItemData.resourceCost, false);
            state.factionStates.setProtomatter(state.factionStates.localPlayerFaction.factionId, state.factionStates.getProtomatter(state.factionStates.localPlayerFaction.factionId) - selectedTechTreeItemData.protomatterCost, false);
            selectedTechTreeUiItem.setResearchedState(true);

            // Audio is optional and is skipped when init was given none.
            if (this.strategicUIAudio != null) {
                strategicUIAudio.playResearchSelect();
            }

            JALNERO.Service<SupervisorService>.GetInstance().events.FireUIEffect(selectedTechTreeUiItem.gameObject, JALNERO.Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Confirm, true, null);
        }


        public void init(State state, StrategicUIAudio strategicUIAudio, TechTreeController ttc) {
            this.state = state;
            this.strategicUIAudio = strategicUIAudio;
            this.techTreeController = ttc;
        }

        /// <summary>
        /// Hover and right-click need no action from this handler.
        /// </summary>
        public void techTreeItemMouseEnter(TechTreeUIItem techTreeItemData) {}

        public void techTreeItemMouseExit(TechTreeUIItem techTreeItemData) {}

        public void techTreeItemRightClick(TechTreeUIItem techTreeItemData) {}
    }
}
