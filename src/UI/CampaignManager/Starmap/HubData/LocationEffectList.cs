/*
 * Rebuilds the effect rows for a star system. It destroys the previous rows, takes the ShipData of
 * the system's station (null when there is none), and creates one LocationEffectItem per effect
 * from the hidden template, in the system's effect order. The same ShipData goes to every row, so
 * all rows judge their station requirements against one station.
 */
using JALNERO.Core.Starmap;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class LocationEffectList : MonoBehaviour
    {
        public LocationEffectItem locationEffectItemTemplate;
        private List<LocationEffectItem> listItems = new List<LocationEffectItem>();

        public void Awake()
        {
            locationEffectItemTemplate.gameObject.SetActive(false);
        }

        public void init(StarSystem location)
        {
            // Delete all created items
            for (int i = 0; i < listItems.Count; i++)
            {
                Destroy(listItems[i].gameObject);
            }
            listItems.Clear();

            var shipStock = location.GetStation(null, false);
            var stationShipData = shipStock == null ? null : shipStock.getGameData<JALNERO.Core.Data.Ship.ShipData>();
            for (int i = 0; i < location.locationEffects.Count; i++)
            {
                LocationEffectItem lei = UIController.createFromTemplate<LocationEffectItem>(locationEffectItemTemplate.gameObject, true, true);
                lei.init(location.locationEffects[i], stationShipData);
                listItems.Add(lei);
            }
        }
    }
}
