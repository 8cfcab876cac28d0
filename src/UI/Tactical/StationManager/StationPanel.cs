/*
 * Counts the systems linked to the battle system that hold a station of the local player's
 * faction, and hides its own game object when there are none.
 */
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.GameState;
using JALNERO.Core.Starmap;
using JALNERO.Core.Tactical.UI;

using UnityEngine;

namespace JALNERO.UI.Tactical.StationManager
{
    public class StationPanel : MonoBehaviour
    {

        public void init(Match match, StarSystem battleSystem, StateData stateToRestore = null)
        {
            int stationsFound = 0;

            List<StarSystem> neighbouringSystems = new List<StarSystem>(battleSystem.links);
            for (int i = 0; i < neighbouringSystems.Count; i++)
            {
                if(neighbouringSystems[i].GetStation(match.state.factionStates.localPlayerFaction) != null)
                {
                    stationsFound++;
                }
            }
            // Only the count matters here, so a single station is enough to keep the panel shown.
            if(stationsFound == 0)
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
