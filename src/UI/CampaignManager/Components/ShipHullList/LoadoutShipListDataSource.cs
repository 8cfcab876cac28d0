/*
 * Supplies the loadout ship list with the hulls the local player's faction has unlocked, keeping
 * only hulls that have at least one slot.
 */
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using System.Collections.Generic;

namespace JALNERO.UI.CampaignManager.Components.ShipHullList
{
    public class LoadoutShipListDataSource : ShipHullListDataSourceBase
    {
        public override List<ShipData> getData()
        {
            List<ShipData> unlockedShips = SupervisorService.GetInstance().match.state.tech.getAllUnlockedShips(SupervisorService.GetInstance().match.state.factionStates.localPlayerFaction);

            // A new list is built on each call, so callers can change the result without touching
            // the list the tech state returned.
            List<ShipData> toShow = new List<ShipData>();

            for (int j = 0; j < unlockedShips.Count; j++)
            {
                if (unlockedShips[j].slots.Count > 0)
                {
                    toShow.Add(unlockedShips[j]);
                }
            }

            return toShow;
        }
    }
}
