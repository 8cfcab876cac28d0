/*
 * Builds and maintains a tech tree view from a TechTreeData: one row object per tree level and one
 * TechTreeUIItem per entry, mapped in techTreeUiItems. init rebuilds everything from scratch, and
 * the state overload then marks which techs a faction has researched. Changes only set
 * connectionUpdatePending, and LateUpdate then does the deferred work at most once per frame. That
 * work has the items rebuild their connectors and refresh research state, rebuilds the layout, and
 * positions the connectors. updateIcons syncs the view after entries are added to or removed from
 * the data.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using JALNERO.Core.Database;
using JALNERO.Core.GameState;
using TMPro;
using JALNERO.Core.Data;
using JALNERO.Core.Campaign;
using JALNERO.Core.Database.Localization;
using static JALNERO.Core.Data.GameState.StateData;
using JALNERO.Core.Starmap;
using System.Linq;

namespace JALNERO.UI.CampaignManager.TechTree
{
    public class TechTreeUI : MonoBehaviour
    {
        public GameObject techTreeRowTemplate;
        protected List<GameObject> techTreeRows = new List<GameObject>();
		public TechTreeUIItem itemTemplate;
        /// <summary>
        /// Keyed by the data object itself, so adding the same entry twice makes Dictionary.Add
        /// throw in addItemToRow.
        /// </summary>
        protected Dictionary<TechTreeItemData, TechTreeUIItem> techTreeUiItems = new Dictionary<TechTreeItemData, TechTreeUIItem>();

        public GameObject descriptionContainer;
        public TextMeshProUGUI descriptionText;

        protected TechTreeData techTreeData;
        private ITechTreeDataDisplayer techTreeDataDisplayer;

        public TechTreeConnector techTreeConnectorTemplate;

        /// <summary>
        /// Set by setConnectionUpdatePending and cleared at the end of LateUpdate.
        /// </summary>
        protected bool connectionUpdatePending = false;

        private Faction forFaction;
        private FactionStates factionStates;

        /// <summary>
        /// Scratch list reused by updateIcons and cleared at its start.
        /// </summary>
        private List<TechTreeItemData> itemsThatHaveBeenDeleted = new List<TechTreeItemData>();

        public virtual void Awake()
	    {
            // The templates stay inactive so they never show as tree entries; clones are activated
            // when made.
            techTreeRowTemplate.SetActive(false);
            itemTemplate.gameObject.SetActive(false);
            techTreeConnectorTemplate.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns false here; items read it to decide whether spacers show a label.
        /// </summary>
        public virtual bool isEditor()
        {
            return false;
        }

        public virtual void init(TechTreeData techTreeData, ITechTreeDataDisplayer techTreeDataDisplayer = null)
        {
            // Old rows, items and connectors are removed first, so init can be called again with
            // another tree.
            cleanUp();
            this.techTreeData = techTreeData;
            this.techTreeDataDisplayer = techTreeDataDisplayer;

            if (descriptionContainer != null)
            {
                ManagerController manageController = FindFirstObjectByType<ManagerController>();
                bool isGuided = false;
                if(manageController != null)
                {
                    isGuided = manageController.InGuidedMode();
                }

                // The description shows only when it has visible text and the manager is not in
                // guided mode; with no ManagerController, guided mode counts as off.
                if (techTreeData.description.Trim() != "" && !isGuided)
                {
                    descriptionContainer.SetActive(true);
                    descriptionText.text = Localize.GetText(techTreeData.getTranslationKey("description"), techTreeData.description);
                } else
                {
                    descriptionContainer.SetActive(false);
                }
            }

            int maxLoop = 0;
            List<TechTreeItemData> itemsInRow = new List<TechTreeItemData>();
            GameObject currentRow = null;

            // Each pass handles one tree level: pass n makes a row and fills it with the entries
            // whose treeLevel is n. With levels 0, 0, 1 and 3, it makes rows 0 to 3 (row 2 stays
            // empty) and stops once all four entries have UI items. An entry with a level below 0
            // or above 99 is never placed, so the loop runs to 100 and logs the error.
            while (techTreeData.techTreeItems.Count > techTreeUiItems.Count && maxLoop < 100)
            {
                itemsInRow.Clear();
                currentRow = addRow();

                for (int j = 0; j < techTreeData.techTreeItems.Count; j++)
                {
                    if (techTreeData.techTreeItems[j].treeLevel == maxLoop)
                    {
                        itemsInRow.Add(techTreeData.techTreeItems[j]);
                    }
                }

                for (int k = 0; k < itemsInRow.Count; k++)
                {
                    // Costs stay hidden until updateResearchState, run from LateUpdate, shows them
                    // again for unresearched items.
                    addItemToRow(currentRow, itemsInRow[k]).hideCostsContainer();
                }

                maxLoop++;
            }

            if (maxLoop >= 100)
            {
                Debug.LogError("Stopped building tech tree, max iteration count reached");
            }

            // Layout is rebuilt now so item positions are current; connectors are drawn later in
            // LateUpdate.
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
            setConnectionUpdatePending();
        }

        /// <summary>
        /// Builds the tree, then, for a non-null faction, sets each non-spacer item's researched
        /// flag (level above 0) and its reverse engineering progress. With no faction, items keep
        /// their defaults and skip the affordability checks.
        /// </summary>
        public virtual void init(State state, TechTreeData techTreeData, ITechTreeDataDisplayer techTreeDataDisplayer = null, Faction forFaction = null, FactionStates factionStates = null)
        {
            init(techTreeData, techTreeDataDisplayer);

            if (forFaction != null)
            {
                foreach (KeyValuePair<TechTreeItemData, TechTreeUIItem> item in techTreeUiItems) 
                {
                    // Spacers have no tech reference, so they are skipped.
                    if(!item.Key.isSpacer)
                    {
                        TechLevelData data = state.tech.GetForFaction(forFaction, item.Key.techReference.gameDataPrefabName);

                        item.Value.setResearchedState(data.level > 0);
                        item.Value.SetReverseEngineeringProgress(data.reverseEngineeringProgress);
                    }
                }
            }

            // These are stored after the loop. That still works because setResearchedState only
            // flags an update, and the affordability checks that read these values run later in
            // LateUpdate.
            this.forFaction = forFaction;
            this.factionStates = factionStates;
        }

        public Faction getTechTreeFaction()
        {
            return forFaction;
        }

        public FactionStates getFactionStates()
        {
            return factionStates;
        }

        private void LateUpdate()
        {
            // Order matters: connectors must exist before updateResearchState reads parent states
            // through them, and the layout rebuild must come before updateConnections reads item
            // positions.
            if (connectionUpdatePending == true)
            {
				foreach (KeyValuePair<TechTreeItemData, TechTreeUIItem> item in techTreeUiItems)
				{
					item.Value.createOrRemoveConnections();
				}

				foreach (KeyValuePair<TechTreeItemData, TechTreeUIItem> item in techTreeUiItems)
				{
					item.Value.updateResearchState();
				}

				// Rebuilds the container holding the rows, which is the row template's parent.
				LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform) techTreeRowTemplate.transform.parent);

				foreach (KeyValuePair<TechTreeItemData, TechTreeUIItem> item in techTreeUiItems)
				{
					item.Value.updateConnections();
				}

				connectionUpdatePending = false;
            }
        }

        /// <summary>
        /// Syncs the view with techTreeData after edits in three steps: remove UI items whose entry
        /// is gone, add UI items for new entries in existing rows while refreshing the rest, then
        /// reorder.
        /// </summary>
        public virtual void updateIcons()
        {
            itemsThatHaveBeenDeleted.Clear();

            //Delete Things
            foreach (KeyValuePair<TechTreeItemData, TechTreeUIItem> item in techTreeUiItems)
            {
                // Removals are collected first because the dictionary cannot change while it is
                // being enumerated.
                if (!techTreeData.techTreeItems.Contains(item.Key))
                {
                    itemsThatHaveBeenDeleted.Add(item.Key);
                }
            }

            for (int i = 0; i < itemsThatHaveBeenDeleted.Count; ++i)
            {
                // A removed tech's prefab name is also taken out of every remaining entry's
                // parentItems, so no child keeps a link to it.
                if (!itemsThatHaveBeenDeleted[i].isSpacer)
                {
                    //Remove from Children
                    for (int j = 0; j < techTreeData.techTreeItems.Count; j++)
                    {
                        if (!techTreeData.techTreeItems[j].isSpacer)
                        {
                            if (techTreeData.techTreeItems[j].parentItems.Contains(itemsThatHaveBeenDeleted[i].techReference.gameDataPrefabName))
                            {
                                techTreeData.techTreeItems[j].parentItems.Remove(itemsThatHaveBeenDeleted[i].techReference.gameDataPrefabName);
                            }
                        }
                    }
                }

                // preDelete drops the item's own connectors before its object is destroyed;
                // Unity's Destroy takes effect at the end of the frame.
                techTreeUiItems[itemsThatHaveBeenDeleted[i]].preDelete();

                Destroy(techTreeUiItems[itemsThatHaveBeenDeleted[i]].gameObject);
                techTreeUiItems.Remove(itemsThatHaveBeenDeleted[i]);
            }

            //Add Things
            for (int rowIndex = 0; rowIndex < techTreeRows.Count; rowIndex++)
            {
                for (int j = 0; j < techTreeData.techTreeItems.Count; j++)
                {
                    if (techTreeData.techTreeItems[j].treeLevel == rowIndex)
                    {
                        if(!techTreeUiItems.ContainsKey(techTreeData.techTreeItems[j]))
                                {
                            addItemToRow(techTreeRows[rowIndex], techTreeData.techTreeItems[j]);
                        } else
                        {
                            techTreeUiItems[techTreeData.techTreeItems[j]].updateInfo();
                        }

                    }
                }
            }

            // Sets each UI item's sibling index to its index in techTreeItems; every entry needs a
            // UI item by now, or the dictionary indexer throws.
            for (int rowIndex = 0; rowIndex < techTreeRows.Count; rowIndex++)
            {
                for (int j = 0; j < techTreeData.techTreeItems.Count; j++)
                {
                    techTreeUiItems[techTreeData.techTreeItems[j]].transform.SetSiblingIndex(j);
                }
            }

            setConnectionUpdatePending();
        }

        /// <summary>
        /// Linear scan returning the first non-spacer item whose tech prefab name matches, or null
        /// if none does.
        /// </summary>
        public TechTreeUIItem getUiItemForTech(string techPrefabName)
        {
            foreach (KeyValuePair<TechTreeItemData, TechTreeUIItem> item in techTreeUiItems)
            {
                if (!item.Key.isSpacer && (item.Key.techReference.gameDataPrefabName == techPrefabName))
                {
                    return item.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Marks only the item whose data is the displayer's selected entry, compared by reference;
        /// without a displayer nothing changes.
        /// </summary>
        public void updateSelectedStates()
        {
            if(techTreeDataDisplayer != null)
            {
				foreach (KeyValuePair<TechTreeItemData, TechTreeUIItem> item in techTreeUiItems)
				{
					if (techTreeDataDisplayer.getSelectedItemData() == item.Key)
					{
						item.Value.setSelected(true);
					} else
                    {
						item.Value.setSelected(false);
					}
				}
			}
		}


		TechTreeUIItem newlyCreatedItem;
        /// <summary>
        /// Creates an item from the template, parents it under the row, initialises it and
        /// registers it.
        /// </summary>
        private TechTreeUIItem addItemToRow(GameObject currentRow, TechTreeItemData ttid)
	    {
			newlyCreatedItem = UIController.createFromTemplate<TechTreeUIItem>(itemTemplate.gameObject, true, true);
		    newlyCreatedItem.transform.SetParent(currentRow.transform);          
		    newlyCreatedItem.init(ttid, this, techTreeDataDisplayer);
            techTreeUiItems.Add(ttid, newlyCreatedItem);
            return newlyCreatedItem;
        }

        /// <summary>
        /// Connectors are destroyed one by one because they sit under the connector template's
        /// parent, not inside the rows; items go with their rows.
        /// </summary>
        public void cleanUp() 
        {
            foreach (KeyValuePair<TechTreeItemData, TechTreeUIItem> item in techTreeUiItems)
            {
				for (int i = 0; i < item.Value.connectors.Count; i++)
				{
					Destroy(item.Value.connectors[i].gameObject);
				}
            }

			for (int i = 0; i < techTreeRows.Count; i++)
			{
				Destroy(techTreeRows[i]);
			}

			techTreeRows.Clear();
			techTreeUiItems.Clear();
        }

	    protected virtual GameObject addRow()
	    {
	        // Clones go under the template's parent and are activated, since the template itself
	        // was made inactive in Awake.
	        techTreeRows.Add(Instantiate(techTreeRowTemplate, techTreeRowTemplate.transform.parent));
		    techTreeRows[techTreeRows.Count - 1].gameObject.SetActive(true);
		    return techTreeRows[techTreeRows.Count-1];
        }

        public void setConnectionUpdatePending()
        {
            connectionUpdatePending = true;
        }
    }
}
