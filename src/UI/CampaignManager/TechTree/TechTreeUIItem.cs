/*
 * Shows one tech tree entry as a button with costs, a researched mark and reverse engineering
 * progress, and draws lines to its parents. Each connector in connectors has this item as child
 * and one of its parents as parentItem. The researched flag is set from outside and then drives a
 * refresh on the tree's LateUpdate pass. In that pass, createOrRemoveConnections matches
 * connectors to parentItems and updateResearchState derives colours, researchability and
 * affordability. updateConnections then places and tints the lines. Pointer events go to the
 * optional ITechTreeDataDisplayer.
 */
using UnityEngine;
using System.Collections.Generic;
using JALNERO.UI.Buttons;
using JALNERO.Core.Data;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Tactical.Tutorial;
using static JALNERO.Core.Data.GameState.StateData;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.TechTree
{
    public class TechTreeUIItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public ConfigurableButton configurableButton;

        /// <summary>
        /// One connector per parent that has a UI item; this item is childItem on each.
        /// </summary>
        public List<TechTreeConnector> connectors = new List<TechTreeConnector>();
        public IGameDataTechUnlock techData;
        public TechTreeItemData techTreeItemData;

        private ITechTreeDataDisplayer techTreeDataDisplayer;
        private TechTreeUI techTreeUi;

        /// <summary>
        /// Changed only through setResearchedState, which also asks the tree for a refresh.
        /// </summary>
        private bool _researched = false;
        private bool _hasResearchedParent = false;

        /// <summary>
        /// Last value given to setResearchableState; spacers keep false.
        /// </summary>
        public bool isResearchable = false;

        public Color canAffordColor;
        public Color cannotAffordColor;
        /// <summary>
        /// Also the colour of connector lines, drawn at full or 0.35 alpha.
        /// </summary>
        public Color researchedColor;
        public Color unresearchedColor;

        public GameObject glow;

        [Header("Elements")]
        public GameObject costsContainer;
        public GameObject researchCostContainer;
        public TextMeshProUGUI researchCostText;
        public Image researchCostImage;
        public GameObject resourceCostContainer;
        public TextMeshProUGUI resourceCostText;
        public Image resourceCostImage;
        public GameObject protomatterCostContainer;
        public TextMeshProUGUI protomatterCostText;
        public Image protomatterCostImage;
        public Image researchedImage;
        public GameObject reProgressContainer;
        public Image reProgressBar;
        public TextMeshProUGUI reProgressText;
        public Image backgroundColour;
        public CanvasGroup canvasGroup;
        public TutorialElement tutorialElement;

        public void init(TechTreeItemData techTreeItemData, TechTreeUI techTreeUi, ITechTreeDataDisplayer techTreeDataDisplayer = null)
        {
            this.techTreeItemData = techTreeItemData;
            this.techTreeDataDisplayer = techTreeDataDisplayer;
            this.techTreeUi = techTreeUi;

            // Spacers get no techData, so their pointer handlers do nothing and they get no
            // tooltip or tutorial tag.
            if (!techTreeItemData.isSpacer)
            {
                techData = GameData.globalTechList[techTreeItemData.techReference.gameDataPrefabName];

                // A null entry logs the error and leaves the button text, icon and costs unset.
                if (techData != null)
                {
                    configurableButton.setTooltip(techData.getDescription(), false);
                    updateInfo();
                }
                else
                {
                    Debug.LogError("Missing tech: " + techTreeItemData.techReference.gameDataPrefabName);
                }

                tutorialElement.SetTutorialTag("starmap/techTree/item/" + techTreeItemData.techReference.gameDataPrefabName);
            }
            else
            {
                updateInfo();
            }
        }

        /// <summary>
        /// Fills the button from a tech status alone. techTreeItemData and techTreeUi stay unset,
        /// so updateResearchState skips the researchable and cost checks and setResearchedState
        /// triggers no refresh.
        /// </summary>
        public void init(TechLevelData techStatusData)
        {
            techData = GameData.globalTechList[techStatusData.techPrefabName];
            configurableButton.setTooltip(techData.getDescription(), false);
            UpdateTechInfo();
        }

        public bool getResearchedState()
        {
            return _researched;
        }

        public void updateConnectorColoursAndStates()
        {
            _hasResearchedParent = false;
            for (int i = 0; i < connectors.Count; i++)
            {
                if (connectors[i].parentItem.getResearchedState() == true)
                {
                    _hasResearchedParent = true;
                }

                Image[] images = connectors[i].GetComponentsInChildren<Image>();

                // A line is opaque only when both this item and that parent are researched,
                // otherwise it is drawn at 0.35 alpha. Only alpha is compared, so an image already
                // at the target alpha keeps whatever RGB it has.
                if (_researched && connectors[i].parentItem.getResearchedState() == true)
                {
                    for (int j = 0; j < images.Length; j++)
                    {
                        if (images[j].color.a != 1.0f)
                        {
                            images[j].color = new Color(researchedColor.r, researchedColor.g, researchedColor.b, 1.0f);
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < images.Length; j++)
                    {
                        if (images[j].color.a != 0.35f)
                        {
                            images[j].color = new Color(researchedColor.r, researchedColor.g, researchedColor.b, 0.35f);
                        }
                    }
                }
            }
        }

        public void updateResearchState()
        {
            if (_researched)
            {
                if (backgroundColour.color != researchedColor)
                {
                    backgroundColour.color = researchedColor;
                }

                if (!researchedImage.gameObject.activeSelf)
                {
                    researchedImage.gameObject.SetActive(true);
                }
            }
            else
            {
                if (backgroundColour.color != unresearchedColor)
                {
                    backgroundColour.color = unresearchedColor;
                }

                if (researchedImage.gameObject.activeSelf)
                {
                    researchedImage.gameObject.SetActive(false);
                }
            }

            // An item is researchable when it has no parents or when at least one connected parent
            // is researched: with parents A and B, A being researched is enough.
            _hasResearchedParent = false;
            for (int i = 0; i < connectors.Count; i++)
            {
                if (connectors[i].parentItem.getResearchedState() == true)
                {
                    _hasResearchedParent = true;
                }
            }

            bool researchable = true;

            if(techTreeItemData != null)
            {
                // Parent names with no UI item have no connector, so an item whose listed parents
                // all lack one is never researchable.
                if (_hasResearchedParent == false && techTreeItemData.parentItems.Count > 0)
                {
                    researchable = false;
                }
            }

            // Shows the costs container again for unresearched items, undoing hideCostsContainer
            // from the tree's init.
            if (_researched)
            {
                if(costsContainer.activeSelf)
                {
                    costsContainer.SetActive(false);
                }
            }
            else
            {
                if (!costsContainer.activeSelf)
                {
                    costsContainer.SetActive(true);
                }
            }

            // Runs before setAffordableState, which can then set interactable back to false for a
            // tech the faction cannot pay for.
            setResearchableState(researchable);

            if (techTreeItemData != null)
            {
                if (researchable && !_researched)
                {
                    if (techTreeUi != null)
                    {
                        if (techTreeUi.getTechTreeFaction() != null)
                        {
                            // Each pool is compared with its cost. Research 50 against a cost of
                            // 40 and funds 10 against a cost of 20 colour the research cost as
                            // affordable and the funds cost as not, and leave the item
                            // non-interactive.
                            setAffordableState(techTreeUi.getFactionStates().getResearch(techTreeUi.getTechTreeFaction().factionId) >= techTreeItemData.researchCost, techTreeUi.getFactionStates().getFunds(techTreeUi.getTechTreeFaction().factionId) >= techTreeItemData.resourceCost, techTreeUi.getFactionStates().getProtomatter(techTreeUi.getTechTreeFaction().factionId) >= techTreeItemData.protomatterCost);
                        }
                    }
                }

                // A zero cost hides its container, so a tech costing only research shows a single
                // cost.
                setCostsVisibility(techTreeItemData.researchCost > 0, techTreeItemData.resourceCost > 0, techTreeItemData.protomatterCost > 0);
            }
        }

        /// <summary>
        /// Skipped for spacers and when no tree data is set. Alpha and interactable change only
        /// when interactable differs from the wanted state. An item made non-interactive by
        /// setAffordableState is switched back on here, then set again by setAffordableState if it
        /// is unresearched and in a faction tree.
        /// </summary>
        public void setResearchableState(bool researchable)
        {
            if (techTreeItemData != null && !techTreeItemData.isSpacer)
            {
                if (researchable)
                {
                    if (!canvasGroup.interactable)
                    {
                        canvasGroup.alpha = 1;
                        canvasGroup.interactable = true;
                    }
                }
                else
                {
                    if (canvasGroup.interactable)
                    {
                        canvasGroup.alpha = 0.4f;
                        canvasGroup.interactable = false;
                    }
                }

                isResearchable = researchable;
            }
        }

        public void setCostsVisibility(bool researchShow, bool resourcesShow, bool protomatterShow)
        {
            if (researchShow != researchCostContainer.activeSelf)
            {
                researchCostContainer.SetActive(researchShow);
            }

            if (resourcesShow != resourceCostContainer.activeSelf)
            {
                resourceCostContainer.SetActive(resourcesShow);
            }

            if (protomatterShow != protomatterCostContainer.activeSelf)
            {
                protomatterCostContainer.SetActive(protomatterShow);
            }
        }

        public void setAffordableState(bool reseachAffordable, bool resourcesAffordable, bool protomatterAffordable)
        {
            // The button is interactive only when all three costs can be paid; each cost's text
            // and icon get their own colour.
            if(reseachAffordable && resourcesAffordable && protomatterAffordable)
            {
                canvasGroup.interactable = true;
            }
            else
            {
                canvasGroup.interactable = false;
            }

            if(reseachAffordable)
            {
                researchCostImage.color = canAffordColor;
                researchCostText.color = canAffordColor;
            }
            else
            {
                researchCostImage.color = cannotAffordColor;
                researchCostText.color = cannotAffordColor;
            }

            if(resourcesAffordable)
            {
                resourceCostImage.color = canAffordColor;
                resourceCostText.color = canAffordColor;
            }
            else
            {
                resourceCostImage.color = cannotAffordColor;
                resourceCostText.color = cannotAffordColor;
            }

            if (protomatterAffordable)
            {
                protomatterCostImage.color = canAffordColor;
                protomatterCostText.color = canAffordColor;
            }
            else
            {
                protomatterCostImage.color = cannotAffordColor;
                protomatterCostText.color = cannotAffordColor;
            }
        }

        public void hideCostsContainer()
        {
            costsContainer.SetActive(false);
        }

        /// <summary>
        /// Only stores the flag; visuals change on the tree's next LateUpdate through the pending
        /// flag.
        /// </summary>
        public void setResearchedState(bool researched)
        {
            this._researched = researched;

            if (techTreeUi != null)
            {
                techTreeUi.setConnectionUpdatePending();
            }
        }

        public void SetReverseEngineeringProgress(int timesDone)
        {
            // A count above 0 shows "done/needed" with a fill of done over needed: 2 of 5 gives
            // "2/5" and 0.4. A count of 0 hides the bar.
            if (timesDone > 0)
            {
                int timesNeeded = techData.GetReverseEngineeringRequired();

                reProgressContainer.SetActive(true);
                reProgressText.text = timesDone.ToString() + "/" + timesNeeded.ToString();
                reProgressBar.fillAmount = (float)timesDone / (float)timesNeeded;
            }
            else
            {
                reProgressContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Left and right clicks go to the displayer's two handlers; other buttons, or a missing
        /// displayer, do nothing.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                if (techTreeDataDisplayer != null)
                {
                    techTreeDataDisplayer.techTreeItemClick(this);
                }
			}
            else if(eventData.button == PointerEventData.InputButton.Right)
            {
                if (techTreeDataDisplayer != null)
                {
                    techTreeDataDisplayer.techTreeItemRightClick(this);
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (techData != null)
            {
                // The glow shows only for techs that can be researched now, are not yet researched
                // and are interactive.
                if (isResearchable && !_researched && canvasGroup.interactable)
                {
                    glow.SetActive(true);
                }

                if (techTreeDataDisplayer != null)
                {
                    techTreeDataDisplayer.techTreeItemMouseEnter(this);
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (techData != null)
            {
                // Exit always hides the glow, whatever state the enter handler saw.
                glow.SetActive(false);

                if (techTreeDataDisplayer != null)
                {
                    techTreeDataDisplayer.techTreeItemMouseExit(this);
                }
            }
        }

        public void UpdateTechInfo()
        {
            configurableButton.setText(techData.getDisplayName());
            configurableButton.setIcon(techData.getIcon());
        }

        public void updateInfo()
        {
            // Non-spacers show their name, icon and all three costs at full alpha.
            if (!techTreeItemData.isSpacer)
            {
                UpdateTechInfo();

                researchCostText.text = techTreeItemData.researchCost.ToString();
                resourceCostText.text = techTreeItemData.resourceCost.ToString();
                protomatterCostText.text = techTreeItemData.protomatterCost.ToString();
                canvasGroup.alpha = 1.0f;
            }
            else
            {
                // Spacers are a faint labelled slot in the editor and fully transparent elsewhere,
                // so they still hold their place in the row; this path needs techTreeUi to be set.
                if (techTreeUi.isEditor())
                {
                    configurableButton.setText("Spacer");
                    configurableButton.setIcon(null);
                    canvasGroup.alpha = 0.1f;
                } else
                {
                    canvasGroup.alpha = 0f;
                }
            }
        }

		/// <summary>
		/// Brings connectors in line with parentItems in two passes. The first destroys those whose
		/// parent item was destroyed or is no longer listed; the second adds one for each listed
		/// parent that has none. With parents A and B and connectors to A and C, C goes and B is
		/// added, and a name listed twice still gets one connector.
		/// </summary>
		public void createOrRemoveConnections()
		{
			List<TechTreeConnector> removeConnectors = new List<TechTreeConnector>();
			for (int i = 0; i < connectors.Count; i++)
			{
				// A destroyed Unity object compares equal to null, which covers parent items
				// destroyed by updateIcons.
				if(connectors[i].parentItem == null || !techTreeItemData.parentItems.Contains(connectors[i].parentItem.techTreeItemData.techReference.gameDataPrefabName))
				{
                    removeConnectors.Add(connectors[i]);
				}
			}

            // Removal waits for the first loop to finish so the list is not changed while it is
            // being scanned.
            for (int i = 0; i < removeConnectors.Count; i++)
            {
                Destroy(removeConnectors[i].gameObject);
                connectors.Remove(removeConnectors[i]);
            }

            bool alreadyExists = false;
			for (int i = 0; i < techTreeItemData.parentItems.Count; i++)
			{
                alreadyExists = false;
                for (int j = 0; j < connectors.Count; j++)
                {
                    if(connectors[j].parentItem.techTreeItemData.techReference.gameDataPrefabName == techTreeItemData.parentItems[i])
                    {
                        alreadyExists = true;
                    }
                }

                if(!alreadyExists)
                {
                    addConnector(techTreeItemData.parentItems[i]);
                }
			}
		}

		public void updateConnections()
		{
			for (int i = 0; i < connectors.Count; i++)
			{
				connectors[i].updatePosition();
			}

			updateConnectorColoursAndStates();
		}

        void addConnector(string techPrefabName)
        {
            // A parent name with no UI item gives null here, and no connector is made for it.
            TechTreeUIItem parentItem = techTreeUi.getUiItemForTech(techPrefabName);

            if (parentItem == null)
            {
                return;
            }

            TechTreeConnector newC = UIController.createFromTemplate<TechTreeConnector>(techTreeUi.techTreeConnectorTemplate.gameObject, true, true);
            // Connectors share the connector template's parent rather than a row, which is why
            // cleanUp destroys them separately.
            newC.transform.SetParent(techTreeUi.techTreeConnectorTemplate.transform.parent);
            newC.init(parentItem, this);
            connectors.Add(newC);
        }

        public void setSelected(bool selected)
        {
            configurableButton.selectedOverlay.SetActive(selected);
		}

        public void preDelete()
        {
            // Emptying the data entry's own parent list makes createOrRemoveConnections destroy
            // every connector of this item.
            techTreeItemData.parentItems.Clear();
            createOrRemoveConnections();
        }
    }
}
