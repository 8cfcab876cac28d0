/*
 * Builds and drives the fleet settings modal for one fleet. init counts the local player's
 * non-empty, non-main-station fleets across every star system, rebuilds one ShipRow per ship
 * sorted by weight class, and fills the name and ship-count labels. Each ShipRow calls back into
 * HighlightShip, UnhighlightShip and RemoveShip, which share currentHighlightedShip, the details
 * panel and the banner image. When no ship is highlighted, the banner shows the beauty shot of the
 * first ship in ascending weight class. init must run before any other member, because it sets
 * state and fleet.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Campaign;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager.Fitting;

namespace JALNERO.UI.CampaignManager.Modals.FleetSettings
{
    public class FleetSettingsController : MonoBehaviour {

	    public TextMeshProUGUI fleetName;
        public TextMeshProUGUI fleetCount;
        
        public TMP_InputField fleetNameInput;

        public Transform listContainer;
        
        public ShipRow shipRowTemplate;

        public Image shipBannerImage;  
    
        public GameObject shipDetailsPanel;
        public ShipInfo shipInfoController;

        private List<ShipRow> shipRows = new List<ShipRow>();

        public StarFleet fleet;
        
        public StrategicUIAudio strategicUIAudio;

        public ShipStock currentHighlightedShip;

        /// <summary>
        /// Set false by init and by HighlightShip when a different ship is highlighted; nothing
        /// shown here sets it true.
        /// </summary>
        public bool overlayActive;
        private State state;
        /// <summary>
        /// Counted once per init and not refreshed when ships or fleets change later, so
        /// OnePlayerShipLeft sees the count from the last init.
        /// </summary>
        public int totalPlayerFleets;
   
        public void init(StarFleet fleet) {
            state = SupervisorService.GetInstance().match.state;

            totalPlayerFleets = 0;
            for (int i = 0; i < state.starMap.starSystems.Count; i++)
            {
                for (int j = 0; j < state.starMap.starSystems[i].fleets.Count; j++)
                {
                    // A fleet counts only if it belongs to the local player faction, holds at
                    // least one ship and is not the main station fleet.
                    if (state.starMap.starSystems[i].fleets[j].GetFaction() == state.factionStates.localPlayerFaction && state.starMap.starSystems[i].fleets[j].ships.Count > 0 && !state.starMap.starSystems[i].fleets[j].IsMainStationFleet())
                    {
                        totalPlayerFleets++;
                    }
                }
            }
        
            // The template stays hidden; only its clones are shown.
            shipRowTemplate.gameObject.SetActive(false);
            shipDetailsPanel.SetActive(false);
     
            this.fleet = fleet;
    
            // Rows from a previous init are destroyed so that reopening the modal does not stack
            // duplicate rows.
            for (int i = 0; i < shipRows.Count; i++) {
                Destroy(shipRows[i].gameObject);
            }
            shipRows.Clear();
            
            // Ascending weightClass; OrderBy is stable, so ships of equal class keep their fleet
            // order.
            var sortedShips = new List<ShipStock>(fleet.ships.OrderBy(x => x.getGameData<ShipData>().weightClass));
            
            for (int i = 0; i < sortedShips.Count; i++)
            {
                var newShipRow = UIController.createFromTemplate<ShipRow>(shipRowTemplate.gameObject, true, true);
                newShipRow.gameObject.SetActive(true);
                newShipRow.transform.SetParent(this.listContainer);
                // Each row receives this controller so it can call HighlightShip, UnhighlightShip
                // and RemoveShip.
                newShipRow.init(sortedShips[i],this);
                shipRows.Add(newShipRow);
            }
            
            this.fleetName.text = fleet.GetName();
            this.fleetNameInput.text = fleet.GetName();
            this.fleetCount.text = fleet.ships.Count.ToString();

            this.overlayActive = false;
            ResetBannerShip();

        }

        /// <summary>
        /// True only when the player has exactly one counted fleet and this fleet holds exactly one
        /// ship: 1 fleet with 1 ship gives true, while 2 fleets or 2 ships give false.
        /// </summary>
        public bool OnePlayerShipLeft()
        {
            if(totalPlayerFleets == 1 && fleet.ships.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void SetName()
        {
            this.fleet.SetName(fleetNameInput.text);
            fleetName.text = fleet.GetName();
            // Fires a starmap change at the fleet's location so starmap views pick up the new
            // name.
            JALNERO.Service<SupervisorService>.GetInstance().events.FireStarmapChange(fleet.location);
        }
        public void UpdateAllShipInfo()
        {
            for (int i = 0; i < shipRows.Count; i++)
            {
                shipRows[i].UpdateShipInfo();
            }
        }

        public void ResetBannerShip()
        {
            // Uses the same ascending weightClass order as the row list, so the banner shows the
            // first ship in that order; an empty fleet hides the banner instead.
            if (fleet.ships.Count > 0)
            {
                shipBannerImage.sprite =
                    fleet.ships.OrderBy(x => x.getGameData<ShipData>().weightClass).First().getGameData<ShipData>().GetBeautyShot();
            }
            else
            {
                shipBannerImage.gameObject.SetActive(false);
            }
        }

        internal void HighlightShip(ShipStock ship)
        {
            // Switching to another ship clears overlayActive; highlighting the same ship again
            // keeps it.
            if (ship != currentHighlightedShip)
            {
                overlayActive = false;
            }
            
            shipDetailsPanel.SetActive(true);
            shipInfoController.populateShipData(ship);
            // Re-enables the banner, because ResetBannerShip hides it for an empty fleet.
            this.shipBannerImage.gameObject.SetActive(true);
            shipBannerImage.sprite = ship.getGameData<ShipData>().GetBeautyShot();
            currentHighlightedShip = ship;
        }

        internal void UnhighlightShip(ShipStock ship)
        {
            shipDetailsPanel.SetActive(false);
            currentHighlightedShip = null;
            ResetBannerShip();
        }
        
        public void CloseButton()
        {
            // Requesting modal type None closes the current campaign modal.
            JALNERO.Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.None, null);
        }

        internal void RemoveShip(ShipRow shipRow)
        {
            // The banner is recomputed from fleet.ships, not from shipRows, so the order relative
            // to removing the row does not affect which ship it picks.
            ResetBannerShip();
            shipRows.Remove(shipRow);
            Destroy(shipRow.gameObject);
        }
    }
}
