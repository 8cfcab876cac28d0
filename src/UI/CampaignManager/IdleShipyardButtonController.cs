/*
 * Enables the button only while the local player has shipyards without a build order, and cycles
 * the starmap selection through those idle shipyards on each click. Update rebuilds the idle list
 * whenever the ticker fires, and handleClick indexes into that list.
 */
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core;
using JALNERO.UI.CampaignManager.Starmap.HubData;
using System.Collections.Generic;
using JALNERO.Core.Supervisor;
using JALNERO.Core.GameState.Stock.Interfaces;

namespace JALNERO.UI.CampaignManager
{
    public class IdleShipyardButtonController : MonoBehaviour
    {
		Match match;
        Ticker updateCheck;
        List<IShipyard> idleShipyards = new List<IShipyard>();
		/// <summary>
		/// Position in idleShipyards of the last selected shipyard. It survives list rebuilds, so
		/// after a refresh it may point to a different shipyard.
		/// </summary>
		int lastShipyardIndex = 0;

        public HubDataManager hubDataManager;
        Button button;
        List<IShipyard> shipyards;

        public void Awake()
        {
            match = Service<SupervisorService>.GetInstance().match;
            updateCheck = new Ticker(0.5f);
            button = gameObject.GetComponent<Button>();
        }

        public void Update()
        {
            if (updateCheck.tick())
            {
                shipyards = match.state.factionStates.factionDataCollection.getShipyards(match.state.starMap.starSystems, match.state.factionStates.localPlayerFaction);
                idleShipyards.Clear();
                for (int i = 0; i < shipyards.Count; i++)
                {
                    if (shipyards[i].getBuildOrder() == null)
                    {
                        idleShipyards.Add(shipyards[i]);
                    }
                }
                if (idleShipyards.Count == 0)
                {
                    button.interactable = false;
                }
                else
                {
                    button.interactable = true;
                }
            }
        }

        public void handleClick()
        {
            // Incrementing before use means the first click selects index 1. With three idle
            // shipyards, clicks go 1, 2, 0, 1; with one, the index wraps straight back to 0.
            lastShipyardIndex ++;
            if (lastShipyardIndex >= idleShipyards.Count)
            {
                lastShipyardIndex = 0;
            }
            hubDataManager.SelectStarSystem(idleShipyards[lastShipyardIndex].getLocation(), "Station");
        }
    }
}
