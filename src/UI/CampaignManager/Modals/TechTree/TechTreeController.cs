/*
 * Owns the tech tree modal. On its first init it sorts the campaign's tech trees by their order
 * value, creates a click handler if none is assigned, and builds one tab button per tree when
 * there is more than one tree. selectTechTree shows one tree through TechTreeUI and marks its tab;
 * later init calls only reselect the last tab. TechTreeClickHandler fills the confirm dialog
 * fields, and the dialog's confirm routes through TechTreeItemConfirm.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Campaign;
using JALNERO.Core.Data;
using JALNERO.Core.GameState;
using JALNERO.Core.Database.Localization;
using JALNERO.UI.CampaignManager.TechTree;
using JALNERO.UI.CampaignManager.Fitting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Modals.TechTree
{
    public class TechTreeController : MonoBehaviour {

        public TechTreeUI techTreeUi;
        public TechTreeClickHandler techTreeDataClickHandler;
        public StrategicUIAudio strategicUIAudio;
        public GameObject tabsContainer;
        public TechTreeTabButton button;
        private List<TechTreeTabButton> buttons = new List<TechTreeTabButton>();
        public ManagerController managerController;

        [Header("Confirm dialog")]
        public GameObject confirmDialogContainer;
        public TextMeshProUGUI confirmName;
        public TextMeshProUGUI confirmDescription;
        public Image confirmImage;
        public GameObject researchCostContainer;
        public TextMeshProUGUI researchCostText;
        public GameObject resourceCostContainer;
        public TextMeshProUGUI resourceCostText;
        public GameObject protomatterCostContainer;
        public TextMeshProUGUI protomatterCostText;

        State state;

        private List<TechTreeData> techTreesInOrder;

        /// <summary>
        /// Makes tab building and handler creation run once; later init calls ignore their state
        /// argument and keep the first one.
        /// </summary>
        private bool firstInitComplete = false;
        /// <summary>
        /// Index into techTreesInOrder, kept so that reopening the modal returns to the same tree.
        /// </summary>
        private int lastSelectedTechTree = 0;

        public void init(State state) {
            if (!firstInitComplete) {
                firstInit(state);
                firstInitComplete = true;
            }
            else {
                selectTechTree(lastSelectedTechTree);
            }
         }

        public void selectTechTree(int index) {
            // Every tab except the chosen one is switched off before the chosen one is switched
            // on.
            for (int i = 0; i < buttons.Count; i++) {
                if (i != index) {
                  buttons[i].setActiveMode(false);
                }
            }
            // index must lie within techTreesInOrder, or this lookup throws.
            techTreeUi.init(state, techTreesInOrder[index], this.techTreeDataClickHandler, state.factionStates.localPlayerFaction, state.factionStates);
            // With a single tree no tabs exist, so only the tree itself is shown.
            if (buttons.Count > 0) {
              buttons[index].setActiveMode(true);
            }
            lastSelectedTechTree = index;
        }

        public void TechTreeItemConfirm() {
            techTreeDataClickHandler.techTreeItemClickConfirm();
        }

        public void firstInit(State state) {            
            confirmDialogContainer.SetActive(false);
            this.state = state;
            techTreesInOrder = state.campaignPackage.techTreeData.OrderBy(x => x.order).ToList();
            // A handler assigned beforehand is kept and is not initialised here.
            if (techTreeDataClickHandler == null) {
                techTreeDataClickHandler = new TechTreeClickHandler();
                techTreeDataClickHandler.init(state, this.strategicUIAudio, this);
            }
            this.button.gameObject.SetActive(false);
            // Tabs appear only when there are two or more trees.
            if (techTreesInOrder.Count > 1) {
                    tabsContainer.SetActive(true);
                    for (int i = 0; i < techTreesInOrder.Count; i++) {
                        TechTreeTabButton techTreeButton =
                            UIController.createFromTemplate<TechTreeTabButton>(button.gameObject, true, true);
           
                        techTreeButton.tabText.text = Localize.GetText(techTreesInOrder[i].getTranslationKey("displayName"), techTreesInOrder[i].displayName);
                        // The tab passes this index back to selectTechTree when clicked.
                        techTreeButton.tabIndex = i;
                        techTreeButton.techTreeController = this;
                        techTreeButton.setActiveMode(false);
                        buttons.Add(techTreeButton);
                    }
            } else {                
                tabsContainer.SetActive(false);
            }
            selectTechTree(lastSelectedTechTree);            
        }
    } 
}
