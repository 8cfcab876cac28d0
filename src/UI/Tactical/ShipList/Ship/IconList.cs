/*
 * Toggles six capability badges (repair, hangar, anti-air, anti-missile, harvest, capture) to
 * match either a live ship or a saved loadout. Both init overloads ask the same six questions of
 * their source and set every badge explicitly on or off, so a reused panel never keeps a badge
 * left over from the previously shown ship.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALNERO.Core.Tactical;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.UI.Tactical.ShipList.Ship
{
    public class IconList : MonoBehaviour
    {
        /// <summary>
        /// Badge objects are assigned outside this class and are only switched on or off here.
        /// </summary>
        public GameObject detailsRepairIcon;

        public GameObject detailsHangarIcon;

        public GameObject detailsAntiMissileIcon;

        public GameObject detailsAntiAirIcon;

        public GameObject detailsHarvestIcon;

        public GameObject detailsCaptureIcon;

        /// <summary>
        /// Reads capabilities from a ShipStock; each badge's state equals the result of its
        /// matching query, e.g. canRepair() returning false hides the repair badge even if an
        /// earlier call showed it.
        /// </summary>
        public void init(ShipStock ship)
        {
            // Repairs
            if (ship.canRepair())
            {
                detailsRepairIcon.SetActive(true);
            }
            else
            {
                detailsRepairIcon.SetActive(false);
            }

            // Hangar / Carrier
            if (ship.hasHangar())
            {
                detailsHangarIcon.SetActive(true);
            }
            else
            {
                detailsHangarIcon.SetActive(false);
            }

            // Anti Air
            if (ship.hasAA())
            {
                detailsAntiAirIcon.SetActive(true);
            }
            else
            {
                detailsAntiAirIcon.SetActive(false);
            }

            // Anti Missile
            if (ship.hasAM())
            {
                detailsAntiMissileIcon.SetActive(true);
            }
            else
            {
                detailsAntiMissileIcon.SetActive(false);
            }

            // Harvest
            if (ship.canHarvest())
            {
                detailsHarvestIcon.SetActive(true);
            }
            else
            {
                detailsHarvestIcon.SetActive(false);
            }

            // Capture
            if (ship.canCapture())
            {
                detailsCaptureIcon.SetActive(true);
            }
            else
            {
                detailsCaptureIcon.SetActive(false);
            }
        }

        /// <summary>
        /// Mirror of the ShipStock overload for a LoadoutData; a new badge needs the same branch in
        /// both overloads so the panel shows the same icons for either source.
        /// </summary>
        public void init(LoadoutData loadoutData)
        {
            // Repairs
            if (loadoutData.canRepair())
            {
                detailsRepairIcon.SetActive(true);
            }
            else
            {
                detailsRepairIcon.SetActive(false);
            }

            // Hangar / Carrier
            if (loadoutData.hasHangar())
            {
                detailsHangarIcon.SetActive(true);
            }
            else
            {
                detailsHangarIcon.SetActive(false);
            }

            // Anti Air
            if (loadoutData.hasAA())
            {
                detailsAntiAirIcon.SetActive(true);
            }
            else
            {
                detailsAntiAirIcon.SetActive(false);
            }

            // Anti Missile
            if (loadoutData.hasAM())
            {
                detailsAntiMissileIcon.SetActive(true);
            }
            else
            {
                detailsAntiMissileIcon.SetActive(false);
            }

            // Harvest
            if (loadoutData.canHarvest())
            {
                detailsHarvestIcon.SetActive(true);
            }
            else
            {
                detailsHarvestIcon.SetActive(false);
            }

            // Capture
            if (loadoutData.canCapture())
            {
                detailsCaptureIcon.SetActive(true);
            }
            else
            {
                detailsCaptureIcon.SetActive(false);
            }
        }
    }
}
