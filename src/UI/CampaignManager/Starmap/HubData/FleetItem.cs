/*
 * One ship icon in a fleet row, backed by a ShipStock for a real ship or by a ShipPresetData for a
 * preview. The stock overload sets the rank from XP, a health bar when the hull is damaged and a
 * missing-turrets marker. It also allows dragging for the local player's fleets that are not
 * retreating. The preset overload uses rank 0 and turns all of these off. Hovering fills the
 * shared ShipInfo panel from whichever source is set. The stored location and faction let
 * FleetDropper create a new fleet in the right place.
 */
using JALNERO.Core.Common.UI;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager.Fitting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class FleetItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public HubDataManager hubDataManager;
        public FactionFleet factionFleet;
        /// <summary>
        /// Both init overloads set this to 1, since each ship gets its own icon.
        /// </summary>
        private int count;
        private ShipPresetData shipPresetData;
        private ShipData shipData;
        /// <summary>
        /// Null for preset icons, so getShip returns null for them and hover falls back to the
        /// preset.
        /// </summary>
        private ShipStock shipStock;
        private Core.Starmap.StarSystem location;
        private Faction f;
        public Image hoverImage;
        public Image icon;
        public Text countText;
        public Image rankIcon;
        public FleetItemDragHandler fleetItemDragHandler;
        // Updated style same as mouse hover fitting info
        public ShipInfo shipInfo;
        public BarController healthBarController;
        public Image missingTurretsImage;

        /// <summary>
        /// Receives the localized display name in initFromShipData.
        /// </summary>
        public string testname;

        public void init(ShipStock item, Core.Starmap.StarSystem location, Faction f)
        {
            this.shipData = item.getGameData<ShipData>();
            this.shipStock = item;
            this.initFromShipData(this.shipData);
            // The ship's XP is turned into a rank, and that rank's index picks the icon.
            this.rankIcon.sprite = IconService.GetInstance().getRankIcon(VeterancyData.getRankFromXp(this.shipStock.GetXp()).rankIndex);
            this.setCount(1);
            this.setLocation(location);
            this.setFaction(f);
            // Reads factionFleet.fleet, so the owning row must be wired and bound to a real fleet
            // before this overload runs.
            if(this.factionFleet.fleet.faction != SupervisorService.GetInstance().match.state.factionStates.localPlayerFaction || this.factionFleet.fleet.IsRetreating())
            {
                this.fleetItemDragHandler.enabled = false;
            }
            else
            {
                this.fleetItemDragHandler.enabled = true;
            }

            // Update the ship health bar
            if(item.getHull() < item.getMaxHull())
            {
                this.healthBarController.gameObject.SetActive(true);
                this.healthBarController.setValue(item.getHullAsFraction());
            }
            else
            {
                this.healthBarController.gameObject.SetActive(false);
            }

            // Create the default loadout for the ship if none was set
            if(item.loadoutData == null)
            {
                SupervisorService.GetInstance().match.state.loadoutManager.GetDefaultLoadout(item.getPrefabName(), f);
            }

            // Show if the ship is missing turrets
            this.missingTurretsImage.gameObject.SetActive(item.isMissingTurrets());
        }

        public void init(ShipPresetData item, Core.Starmap.StarSystem location, Faction f)
        {
            this.shipPresetData = item;
            // FactionFleet creates preset icons only when this lookup succeeds, so shipData is set
            // on this path.
            this.shipData = GameDataGlobal.find<ShipData>(item.shipPrefabName);
            this.initFromShipData(this.shipData);
            this.rankIcon.sprite = IconService.GetInstance().getRankIcon(0);
            this.setCount(1);
            this.setLocation(location);
            this.setFaction(f);

            // Not draggable if you're viewing ships in a fake fleet, you can't switch ships
            this.fleetItemDragHandler.enabled = false;

            // Dont' show the ship health bar, since it's a default ship
            this.healthBarController.gameObject.SetActive(false);

            // Default presets are unlikely to have turret insecurities, so don't show this
            this.missingTurretsImage.gameObject.SetActive(false);
        }

        private void initFromShipData(ShipData shipData)
        {
            this.icon.sprite = shipData.renderedSprite;
            this.testname = Localize.GetText(shipData.getTranslationKey("displayName"), shipData.displayName);
        }

        public void setCount(int count)
        {
            this.countText.text = count.ToString();
            this.count = count;
        }

        public int getCount()
        {
            return this.count;
        }

        public void setLocation(Core.Starmap.StarSystem location)
        {
            this.location = location;
        }

        public Core.Starmap.StarSystem getLocation()
        {
            return this.location;
        }

        public void setFaction(Faction f)
        {
            this.f = f;
        }

        public Faction getFaction()
        {
            return this.f;
        }

        public ShipData getShipData()
        {
            return this.shipData;
        }

        public ShipStock getShip()
        {
            return this.shipStock;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // A real ship's stock takes precedence over the preset for the info panel.
            if (shipStock != null)
            {
                this.shipInfo.populateShipData(this.shipStock);
            }
            else
            {
                this.shipInfo.populateShipData(shipPresetData);
            }
            this.shipInfo.gameObject.SetActive(true);
            this.hoverImage.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.shipInfo.gameObject.SetActive(false);
            this.hoverImage.gameObject.SetActive(false);
        }
    }
}
