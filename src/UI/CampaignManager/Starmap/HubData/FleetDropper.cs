/*
 * Drop zone that splits a dragged ship off into its own fleet. It creates a StarFleet at the
 * icon's location for the icon's faction, moves the dragged ShipStock into it, rebuilds the source
 * row, adds a row for the new fleet and then hides its own panel.
 */
using JALNERO.Core.Starmap;
using JALNERO.Core.GameState.Stock;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class FleetDropper : MonoBehaviour, IDropHandler
    {
        public FactionContainer factionContainer;
        public void OnDrop(PointerEventData data)
        {
            GameObject dropped = FleetItemDragHandler.itemBeingDragged;
            Debug.Log(dropped);

            FleetItem droppedFleetItem = dropped.gameObject.GetComponent<FleetItem>();

            var newFleet = new StarFleet(droppedFleetItem.getLocation(), droppedFleetItem.getFaction());

            // The dragged ship itself moves, not any ship of its type.
            List<ShipStock> ship = new List<ShipStock>() { droppedFleetItem.getShip() };


            newFleet.Add(ship);

            // Rebuilt after the ship has joined the new fleet, so the source row lists only what
            // its fleet now holds.
            droppedFleetItem.factionFleet.init();


            factionContainer.addFleet(newFleet);

            factionContainer.UpdateButtons();

            this.transform.parent.gameObject.SetActive(false);
        }
    }
}
