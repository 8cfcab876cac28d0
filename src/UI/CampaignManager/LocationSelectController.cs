/*
 * Lists every star system that holds a station of the local player's faction and stores the chosen
 * one in ManagerService for ship management. updateStarSystemList runs on each enable: it destroys
 * the previous buttons and builds new ones from starSystemTemplate. Each button carries its
 * StarSystem as data and calls starSystemSelected, which stores the system and fires the
 * fitting-system selection event. With exactly one such system and a fixed panel assigned, that
 * system is selected automatically and the dropdown is replaced by a fixed label.
 */
using System.Collections.Generic;
using JALNERO.UI.Widgets.Dropdown;
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core.Data;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;

namespace JALNERO.UI.CampaignManager
{
    class LocationSelectController : MonoBehaviour
    {
        public GameObject starSystemList;
        public GameObject starSystemTemplate;
        public Text starSystemDropdownText;
        public GameObject locationList;
        public GameObject locationListFixed;
        public Text locationListFixedText;
        /// <summary>
        /// Buttons from the last rebuild, kept so that the next rebuild can destroy them.
        /// </summary>
        public List<GameObject> starSystemListItems = new List<GameObject>();
        
        void OnEnable()
        {
            updateStarSystemList();
        }

        public void starSystemSelected(object data)
        {
            Service<ManagerService>.GetInstance().setShipManageSystem((StarSystem)data);
            Service<SupervisorService>.GetInstance().events.FireManagerFittingSystemSelectionChange();
        }

        public void updateStarSystemList()
        {
            // Old buttons are destroyed first; without this, each enable would add another copy of
            // the list.
            for (int i = 0; i < starSystemListItems.Count; i++)
            {
                Destroy(starSystemListItems[i]);
            }
            
            starSystemListItems.Clear();
            
            MenuItem.DataDelegate rootDelegate = new MenuItem.DataDelegate(starSystemSelected);
            
            List<StarSystem> systems = 
                Service<SupervisorService>.GetInstance().match.state.starMap.getSystemsWithStations(new List<Faction>() { 
                    Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction
            });

            for (int i = 0; i < systems.Count; i++)
            {
                GameObject newButton = UIController.createFromTemplate(starSystemTemplate);
                MenuItem newMenuItem = newButton.GetComponent<MenuItem>();
                newMenuItem.label.text = systems[i].name;
                newMenuItem.data = systems[i];
                newMenuItem.init(rootDelegate);
                
                starSystemListItems.Add(newButton);
            }
            
            ManagerService ms = Service<ManagerService>.GetInstance();

            // The dropdown label shows whatever system ManagerService holds; with none stored, the
            // label is left unchanged.
            if (ms.getShipManageSystem() != null)
            {
                starSystemDropdownText.text = ms.getShipManageSystem().name;
            }

            // locationListFixed is optional; without it, even a single system is shown in the
            // normal list.
            if ((systems.Count == 1) && (locationListFixed != null))
            {
                starSystemSelected(systems[0]);
                locationList.SetActive(false);
                locationListFixed.SetActive(true);
                locationListFixedText.text = systems[0].name;
            }
            else
            {
                locationList.SetActive(true);
                if (locationListFixed != null)
                {
                    locationListFixed.SetActive(false);
                }
            }
        }
    }
}
