/*
 * On every enable, rebuilds a list of the local player's techs that are partway through reverse
 * engineering, or were completed by it. Each entry is sorted into an "unknown" container when its
 * prefab is reverse-engineerable but not on the current tech tree, and into a "known" container
 * otherwise. Rows are cloned from a hidden TechTreeUIItem template and tracked by prefab name, so
 * the next enable can destroy them. Empty containers are hidden, and a note appears when neither
 * holds anything.
 */
using System.Collections.Generic;
using JALNERO.Core;
using UnityEngine;
using JALNERO.Core.Data;
using static JALNERO.Core.Data.GameState.StateData;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager.TechTree;

namespace JALNERO.UI.CampaignManager.Modals.FleetSettings
{
    public class ReverseEngineeringController : MonoBehaviour
    {
        public GameObject unknownList;

        public GameObject knownList;

        public Transform unknownListContainer;

        public Transform knownListContainer;

        public TechTreeUIItem techTreeItemTemplate;

        public StrategicUIAudio strategicUIAudio;

        public GameObject noItems;

        State state;

        /// <summary>
        /// Rows from the last enable, keyed by prefab name. Dictionary.Add throws if two listed
        /// techs share a prefab name.
        /// </summary>
        Dictionary<string, TechTreeUIItem> listedTechTreeItems = new Dictionary<string, TechTreeUIItem>();

        public void OnEnable()
        {
            techTreeItemTemplate.gameObject.SetActive(false);

            state = Service<SupervisorService>.GetInstance().match.state;

            bool unknownListItems = false;
            bool knownListItems = false;

            var items = new List<IGameDataTechUnlock>();

            var unknownItemsPrefabNames = new List<string>();
            var currentTechTreePrefabNames = new List<string>();

            var techTechData = state.tech.GetAllTech();
            var treeItemsTechData = state.tech.GetAllTechTreeItems();
            var reverseEngineerableItems = state.tech.GetReverseEngineerableItems();
            for(int i = 0; i < treeItemsTechData.Count; i++)
            {
                currentTechTreePrefabNames.Add(treeItemsTechData[i].techReference.gameDataPrefabName);
            }
            // A reverse-engineerable item counts as unknown when no tech tree item references its
            // prefab name.
            for (int i = 0; i < reverseEngineerableItems.Count; i++)
            {
                if (!currentTechTreePrefabNames.Contains(reverseEngineerableItems[i].gameDataPrefabName))
                {
                    unknownItemsPrefabNames.Add(reverseEngineerableItems[i].gameDataPrefabName);
                }
            }
            for (int i = 0; i < techTechData.Count; i++)
            {
                var techLevelData = state.tech.GetForFaction(state.factionStates.localPlayerFaction, techTechData[i].getPrefabName());
                // A tech is listed if it is unresearched with some progress, or researched with
                // progress exactly equal to its requirement. With a requirement of 3, level 0 at
                // progress 2 is listed and level 1 at progress 3 is listed. Level 1 at progress 0
                // is not listed, nor is level 0 at progress 0.
                if ((techLevelData.level == 0 && techLevelData.reverseEngineeringProgress > 0)
                    || (techLevelData.level == 1 && techLevelData.reverseEngineeringProgress > 0 && techLevelData.reverseEngineeringProgress == techTechData[i].GetReverseEngineeringRequired()))
                {
                    items.Add(techTechData[i]);
                }
            }

            // Remove existing list items

            foreach(var techTreeItem in listedTechTreeItems)
            {
                Destroy(techTreeItem.Value.gameObject);
            }
            listedTechTreeItems.Clear();

            // Create new list items
            TechTreeUIItem uiItem;
            TechLevelData techLevel;
            // Each row is parented by membership in the unknown list and shows its
            // reverse-engineering progress. It is marked researched at level 1, and its cost
            // display is hidden.
            for (int i = 0; i < items.Count; i++)
            {
                uiItem = UIController.createFromTemplate<TechTreeUIItem>(techTreeItemTemplate.gameObject);
                uiItem.gameObject.SetActive(true);
                if (unknownItemsPrefabNames.Contains(items[i].getPrefabName()))
                {
                    uiItem.transform.SetParent(unknownListContainer);
                    unknownListItems = true;
                }
                else
                {
                    uiItem.transform.SetParent(knownListContainer);
                    knownListItems = true;
                }
                techLevel = state.tech.GetForFaction(state.factionStates.localPlayerFaction, items[i].getPrefabName());
                uiItem.init(techLevel);
                uiItem.SetReverseEngineeringProgress(techLevel.reverseEngineeringProgress);
                uiItem.setResearchedState(techLevel.level == 1);
                uiItem.updateResearchState();
                uiItem.hideCostsContainer();
                listedTechTreeItems.Add(items[i].getPrefabName(), uiItem);
            }

            // Show/hide lists depending on if there are any items

            knownListContainer.gameObject.SetActive(knownListItems);
            // The containers themselves are toggled, not the knownList or unknownList fields.
            unknownListContainer.gameObject.SetActive(unknownListItems);

            noItems.SetActive(listedTechTreeItems.Count == 0);
        }

        /// <summary>
        /// Closes the modal by firing a modal change to None.
        /// </summary>
        public void CloseButton()
        {
            Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.None, null);
        }

    }
}
