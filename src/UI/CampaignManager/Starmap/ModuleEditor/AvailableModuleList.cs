/*
 * Builds a popup column of buttons for the unlocked modules that can go into one ship port, and
 * handles buying one. ModuleList calls init with the clicked port button. init places the popup at
 * that button, keeps the local player's unlocked modules that match the port type, the station
 * flag and canBeFitted, and marks the module already fitted. Clicking a module calls selectModule,
 * which checks funds, hands the module to ModuleList.insertNewModule and then deducts its trade
 * cost. Hovering a module fills the stat panel with its cost and stats, and hovering the
 * empty-slot button hides that panel. init sets existingItem and match, so it must run before any
 * button callback.
 */
using System.Collections.Generic;
using UnityEngine;
using JALNERO.UI.Buttons;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.UI.CampaignManager.Fitting.PortList;
using UnityEngine.UI;
using JALNERO.Core;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Events.Args;
using JALNERO.UI.Common.BarStats;
using JALNERO.UI.Common;
namespace JALNERO.UI.CampaignManager.Starmap.ModuleEditor
{
    /// <summary>
    /// Manages the vertically drawn list of modules the user can select from given the port they have selected.
    /// </summary>
    public class AvailableModuleList : MonoBehaviour
    {
        /// <summary>
        /// Inactive prototype cloned once per matching module; init deactivates it so only the
        /// clones show.
        /// </summary>
        public GameObject moduleTemplate;
        public ConfigurableButton noModule;
        /// <summary>
        /// Clones made by the last init. clearList destroys them before each rebuild, and their
        /// count decides whether the empty message or the list is shown.
        /// </summary>
        public List<ConfigurableButton> buttons;
        private Match match;
        public StatListController statListController;

        public ModuleList moduleList;

        //Display sections:
        public GameObject availableModuleListContainer;
        public GameObject noModulesAvailableMessage;

        //Scale related:
        private CanvasScaler canvasScaler;
        /// <summary>
        /// Set by initScale; when no CanvasScaler is found among the parents, scale falls back to
        /// (1,1).
        /// </summary>
        private bool canvasScaleFound = false;
        private Vector2 scale;

        //Sound stuff:
        public AudioClip acceptedNoise;
        public AudioClip notAcceptedNoise;
        public AudioSource audioSource;

        /// <summary>
        /// <param name="moduleList"> The list module which is parent of this element.</param>
        /// <param name="shipData"> Data of the ship that includes the port that has been selected.</param>
        /// <param name="slotId"> The id of the port selected.</param>
        /// <param name="existingItem"> If there is an existing item in this port already, it is referenced, to display a marker on that item.</param>
        /// </summary>
        public void init(ModuleList moduleList, ConfigurableButton button, ShipData shipData, int slotId, JALNERO.Core.Data.ModuleData existingItem)
        {
            // The canvas scale must be known before the position is computed below.
            initScale();
            this.existingItem = existingItem;
            //Set position to be above the button which opened it:
            RectTransform rectTransform = (RectTransform)button.transform;
            Rect rect = rectTransform.rect;
            // Moves the popup vertically by the button rect's y (its lower edge relative to the
            // pivot), converted by the canvas scale. For example, a centred 80-high button gives
            // rect.y -40, which at scale 0.5 puts the popup 20 units below the button's pivot.
            this.transform.position = new Vector3(button.transform.position.x, button.transform.position.y + rect.y * scale.y, button.transform.position.z);
            Debug.Log(rect.xMin);

            // Cached for the callbacks, which read funds and the local faction from it.
            match = Service<SupervisorService>.GetInstance().match;
            this.moduleList = moduleList;
            List<PortModuleTypes> portModuleTypes = shipData.getSlot(slotId).portModuleType;
            moduleTemplate.SetActive(false);
            // Removes buttons from a previous opening so repeated init calls do not stack them.
            clearList();
            List<ModuleData> moduleDataList = match.state.tech.getAllUnlockedModules(match.state.factionStates.localPlayerFaction);
            Color col;
            for (int i = 0; i < colorSettableItems.Length; i++)
            {
                // The tint comes from the port's first module type, so the port's type list must
                // not be empty. Each image keeps its own alpha.
                col = Colors.getModuleColour(shipData.getSlot(slotId).portModuleType[0]);
                colorSettableItems[i].color = new Color(col.r, col.g, col.b, colorSettableItems[i].color.a);
            }
            if (moduleDataList.Count > 0)
            {
                for (int i = 0; i < moduleDataList.Count; i++)
                {
                    // A module is listed only if the port accepts its type, it matches the
                    // ship-or-station kind, and it is flagged as fittable.
                    if (portModuleTypes.Contains(moduleDataList[i].moduleType) && shipData.isStation == moduleDataList[i].station && moduleDataList[i].canBeFitted)
                    {
                        ConfigurableButton menuButton = UIController.createFromTemplate<ConfigurableButton>(moduleTemplate, true, true);
                        menuButton.setIcon(moduleDataList[i].icon);
                        menuButton.setTooltip(Localize.GetText(moduleDataList[i].getTranslationKey("displayName"),moduleDataList[i].displayName));
                        menuButton.setPrimaryAction(selectModule, moduleDataList[i]);
                        menuButton.setMouseEnterAction(buttonMouseOver, moduleDataList[i]);
                        menuButton.setMouseExitAction(buttonMouseExit, null);
                        // Unaffordable modules stay listed and clickable, but their icon drops to
                        // 20% alpha; selectModule repeats the funds check on click.
                        if(match.state.factionStates.getFunds(match.state.factionStates.localPlayerFaction.factionId) < moduleDataList[i].tradeCost)
                            menuButton.setIconColor(new Color(1, 1, 1, 0.2f));
                        menuButton.GetComponent<PortContentsDisplay>().init(moduleDataList[i]);
                        // Reference comparison with the fitted module's data marks it as the
                        // current choice.
                        if (moduleDataList[i] == existingItem)
                        {
                            menuButton.selectedOverlay.SetActive(true);
                        }
                        buttons.Add(menuButton);
                    }
                }
            }
            // The empty-slot button is marked selected exactly when the port has nothing fitted.
            if(existingItem != null)
            {
                noModule.selectedOverlay.SetActive(false);
            }
            else
            {
                noModule.selectedOverlay.SetActive(true);
            }
            noModule.setMouseEnterAction(noModuleMouseEnter, null);
            // Either the empty message or the module list is shown, never both.
            noModulesAvailableMessage.SetActive(buttons.Count == 0);
            availableModuleListContainer.SetActive(buttons.Count > 0);
            // The stat panel starts hidden until a module is hovered.
            statListController.gameObject.SetActive(false);
            this.gameObject.SetActive(true);
            
        }
        private ModuleData existingItem = null;
        /// <summary>
        /// Accepts only a module different from the fitted one that the local player can afford;
        /// otherwise it plays the rejection sound and changes nothing. Example: with 100 funds, a
        /// module costing 120 is rejected, while one costing 80 is fitted and funds drop to 20.
        /// </summary>
        public void selectModule(object data)
        {
            ModuleData moduleData = (ModuleData)data;
            if(existingItem != moduleData && match.state.factionStates.getFunds(match.state.factionStates.localPlayerFaction.factionId) >= moduleData.tradeCost)
            {
                audioSource.PlayOneShot(acceptedNoise);
                // Hidden before insertNewModule, which rebuilds ModuleList and its buttons.
                this.gameObject.SetActive(false);
                this.moduleList.insertNewModule(moduleData);
                match.state.factionStates.addToFunds(match.state.factionStates.localPlayerFaction.factionId, -moduleData.tradeCost);
            }
            else
            {  //Can venture a guess the fitting is already equal, or not affordable.
                audioSource.PlayOneShot(notAcceptedNoise);
            }
        }
        public void SelectNoModule()
        {
            // With an empty port this does nothing; otherwise insertNewModule(null) clears the
            // port.
            if(existingItem != null) //Only when there was anything before. The other possibility is that there was no module before: Then there should not be a positive sound, but a deactivation.
            {
                audioSource.PlayOneShot(notAcceptedNoise);
                this.moduleList.insertNewModule(null);
            }
        }

        /// <summary>
        /// Images tinted to the port's module colour in init.
        /// </summary>
        public UnityEngine.UI.Image[] colorSettableItems;

        /// <summary>
        /// Removes all buttons created by this.
        /// </summary>
        private void clearList()
        {
            // Destroy is deferred to the end of the frame, while the list itself is emptied at
            // once.
            for(int i = 0; i < buttons.Count; i++)
            {
                Destroy(buttons[i].gameObject);
            }
            buttons.Clear();
        }
        /// <summary>
        /// When mouse enters a button, this actions makes the tooltip appear with data.
        /// </summary>
        public void buttonMouseOver(object data)
        {
            ModuleData moduleData = (ModuleData)data;
            if(moduleData != null)
            {
                this.statListController.init(new List<StatData>
                {
                    new StatData
                    {
                        name = moduleData.getDisplayName(),
                        stringValue = moduleData.tradeCost.ToString(),
                        statType = StatData.StatType.SectionHeaderWithStat,
                        valueColor = match.state.factionStates.getFunds(match.state.factionStates.localPlayerFaction.factionId) < moduleData.tradeCost ? Color.red : Color.white,
                        icon = Service<IconService>.GetInstance().getStatIcon("resources-64")
                    }
                });
                this.statListController.append(moduleData);
                statListController.gameObject.SetActive(true);
            }
        }

        public void buttonMouseExit(object data)
        {
        }

        public void noModuleMouseEnter(object data)
        {
            statListController.gameObject.SetActive(false);
        }

        /// <summary>
        /// Looks up the parent CanvasScaler only on the first call, but reads its transform's local
        /// scale on every call, so a rescaled canvas is picked up at the next init.
        /// </summary>
        public void initScale()
        {
            if(canvasScaler == null)
                canvasScaler = gameObject.GetComponentInParent<CanvasScaler>();
            if (canvasScaler != null)
                canvasScaleFound = true;
            else
                canvasScaleFound = false;
            if (canvasScaleFound)
                scale = canvasScaler.transform.localScale;
            else
                scale = new Vector2(1, 1);
        }
    }
}
