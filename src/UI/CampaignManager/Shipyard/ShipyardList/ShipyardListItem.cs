/*
 * Displays one shipyard in the list: its location name, its image, an icon for each shipyard
 * module and a selection marker. While a ship is being built it also shows that ship and the build
 * progress. init stores the shipyard and the controller, and it must run before clickHandler or
 * updateSelectedState. A click forwards to the controller, whose selectShipyard then calls
 * updateSelectedState on every item.
 */
using JALNERO.Core.GameState.Stock.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Shipyard.ShipyardList
{
    /// <summary>
    /// A list item in the shipyard list.
    /// </summary>
    public class ShipyardListItem : MonoBehaviour
    {
        public Text shipyardLocation;
        public Image shipyardImage;

        public Image factoryModuleTemplate;
        public Image selectedIcon;        

        public GameObject buildingContainer;        // contains all the building-relevant things.
        public Image buildingIcon;        
        public Image buildingProgress;

        private IShipyard shipyard;
        private ShipyardListController shipyardListController;

        public void init(ShipyardListController shipyardListController, IShipyard shipyard)
        {
            shipyardLocation.text = shipyard.getLocation().name;
            shipyardImage.sprite = shipyard.getImage();

            this.shipyard = shipyard;
            this.shipyardListController = shipyardListController;

            // The module template is hidden, and each module gets a clone showing the icon from
            // its module data.
            factoryModuleTemplate.gameObject.SetActive(false);

            List<Core.GameState.Stock.ModuleStock> modules = shipyard.getShipyardModules();
            for (int i=0; i< modules.Count; i++)
            {
                Image factoryModuleImage = UIController.createFromTemplate<Image>(factoryModuleTemplate.gameObject);
                factoryModuleImage.sprite = modules[i].getGameData<Core.Data.ModuleData>().icon;
            }

            // Called at the end of init so a freshly built item already shows its selection and
            // build state.
            updateSelectedState();
        }

        public void clickHandler()
        {
            shipyardListController.selectShipyard(shipyard);
        }

        public void updateSelectedState()
        {
            // Selection is decided by comparing references with the controller's selected
            // shipyard.
            if (shipyardListController.selectedShipyard == shipyard)
            {
                selectedIcon.gameObject.SetActive(true);
            }
            else
            {
                selectedIcon.gameObject.SetActive(false);
            }

            // The build progress is used directly as the fill amount, which Image limits to the 0
            // to 1 range.
            if (shipyard.getBuildOrder() != null )
            {
                buildingContainer.SetActive(true);
                buildingIcon.sprite = shipyard.getBuildOrder().getBuildShipData().renderedSprite;
                buildingProgress.fillAmount = shipyard.getBuildProgress();
            }
            else
            {
                buildingContainer.SetActive(false);
            }
        }
    }
}
