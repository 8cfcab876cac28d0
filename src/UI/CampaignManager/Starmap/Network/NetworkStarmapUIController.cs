/*
 * Keeps a status icon at the midpoint of each visible link inside a faction's power networks and
 * reports power changes. Update walks the faction's cached networks. Each link between two systems
 * of the same network, with either end visible to the local player, gets an icon that is created
 * or reused and then re-initialised with that network; other links switch their existing icon off.
 * initialisedThisUpdate ensures each icon is handled once per Update, even though every link is
 * seen from both ends. Afterwards Update refreshes hub power states, plays at most one power sound
 * for the local player, and posts a low-power notification when a network lost power.
 */
using JALNERO.Core;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Data;
using JALNERO.Core.Starmap;
using JALNERO.Core.Tactical;
using System.Collections.Generic;
using System.Linq;

namespace JALNERO.UI.CampaignManager.Starmap.Network
{
    public class NetworkStarmapUIController
    {
        StarmapUI starmapUI;
        NetworkManager networkManager;
        /// <summary>
        /// Every icon created so far; icons are reused, not destroyed, and found through
        /// GetNetworkStatusIcon.
        /// </summary>
        public List<NetworkStatusIcon> networkStatusIconList = new List<NetworkStatusIcon>();
        /// <summary>
        /// Icons already handled in the current Update; cleared at its start.
        /// </summary>
        public List<NetworkStatusIcon> initialisedThisUpdate = new List<NetworkStatusIcon>();

        public NetworkStarmapUIController(StarmapUI starmapUI)
        {
            this.starmapUI = starmapUI;
            this.networkManager = starmapUI.starMapObject.networkManager;
        }

        public void Update(Faction forFaction)
        {
            initialisedThisUpdate.Clear();
            // The faction must have an entry in cachedNetworks, otherwise the dictionary lookup
            // throws.
            List<NetworkManager.Network> networks = networkManager.cachedNetworks[forFaction];

            List<StarSystem> linksToCheck = null;
            for (int n = 0; n < networks.Count; n++)
            {
                // Systems in this network; a link counts only if its other end is in this list.
                linksToCheck = networks[n].allItems.Select(x => x.location).ToList();
                for (int i = 0; i < networks[n].allItems.Count; i++)
                {
                    for (int l = 0; l < networks[n].allItems[i].location.links.Count; l++)
                    {
                        if (linksToCheck.Contains(networks[n].allItems[i].location.links[l]) &&
                            (networks[n].allItems[i].location.IsVisible(this.starmapUI.starMapObject.state.factionStates.localPlayerFaction) ||
                             networks[n].allItems[i].location.links[l].IsVisible(this.starmapUI.starMapObject.state.factionStates.localPlayerFaction)))
                        {
                            NetworkStatusIcon networkStatusUI = GetNetworkStatusIcon(networks[n].allItems[i].location, networks[n].allItems[i].location.links[l]);
                            // The first time a link qualifies, an icon is cloned and placed
                            // halfway between the two hubs; after that the same icon is reused
                            // where it stands.
                            if (networkStatusUI == null)
                            {
                                networkStatusUI = UIController.createFromTemplate<NetworkStatusIcon>(this.starmapUI.networkStatusIconTemplate.gameObject, true, true);
                                this.networkStatusIconList.Add(networkStatusUI);
                                networkStatusUI.transform.position = UnityEngine.Vector3.Lerp(this.starmapUI.findHub(networks[n].allItems[i].location).transform.position,
                                    this.starmapUI.findHub(networks[n].allItems[i].location.links[l]).transform.position, 0.5f);
                            }
                            // Skips a link already handled from its other end, or by an earlier
                            // network, in this Update.
                            if (initialisedThisUpdate.Contains(networkStatusUI))
                            {
                                continue;
                            }
                            networkStatusUI.init(networks[n], new StarSystem[] { networks[n].allItems[i].location, networks[n].allItems[i].location.links[l] }, this.starmapUI.links);
                            this.initialisedThisUpdate.Add(networkStatusUI);
                        }
                        else
                        {
                            // A link that does not qualify turns its icon off, unless the icon was
                            // already handled in this Update, so a link that qualifies in any
                            // network stays on.
                            NetworkStatusIcon networkStatusUI = GetNetworkStatusIcon(networks[n].allItems[i].location, networks[n].allItems[i].location.links[l]);
                            if (networkStatusUI != null)
                            {
                                if (initialisedThisUpdate.Contains(networkStatusUI))
                                {
                                    continue;
                                }
                                networkStatusUI.DeactivateIfOn();
                                this.initialisedThisUpdate.Add(networkStatusUI);
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < this.starmapUI.hubs.Count; i++)
            {
                this.starmapUI.hubs[i].updateLowerPowerState();
            }

            //Play networks newly powered up sound if there is one:
            bool playedSound = false;
            NetworkManager.Network netWithLowPower = null;
            if (this.starmapUI.strategicUIAudio != null)
            {
                // Sounds play only for the local player's faction; other factions' power flags are
                // left set.
                if (forFaction == this.starmapUI.starMapObject.state.factionStates.localPlayerFaction)
                {
                    for (int n = 0; n < networks.Count; n++)
                    {
                        // Once a sound has played, later networks keep their flags, so their sound
                        // can play on a following Update. Within one network, a power-down takes
                        // precedence, and its continue skips the power-up check.
                        if (!playedSound)
                        {
                            if (networks[n].itemsWerePoweredDown)
                            {
                                this.starmapUI.strategicUIAudio.playNetworkPowerdown();
                                playedSound = true;
                                networks[n].itemsWerePoweredDown = false;
                                if (netWithLowPower == null)
                                {
                                    // Only a power-down selects a network for the low-power
                                    // notification.
                                    netWithLowPower = networks[n];
                                }
                                continue;
                            }
                            if (networks[n].itemsWerePoweredUp)
                            {
                                this.starmapUI.strategicUIAudio.playNetworkPowerup();
                                playedSound = true;
                                networks[n].itemsWerePoweredUp = false;
                            }
                        }
                    }
                }
            }
            if (netWithLowPower != null)
            {
                //Create notification to warn player low on power.
                StarSystem starSystemWithLowPower = null;
                for(int n = 0; n < netWithLowPower.allItems.Count; n++)
                {
                    if(starSystemWithLowPower == null && netWithLowPower.allItems[n].location.HasLowPower())
                    {
                        starSystemWithLowPower = netWithLowPower.allItems[n].location;
                        //No break here as that causes powered down items to be missed next update.
                    }
                }
                // starSystemWithLowPower is the first system in the network that reports low
                // power, or null if none does.
                new Notification(this.starmapUI.starMapObject.state.factionStates.localPlayerFaction, starSystemWithLowPower, NotificationController.NotificationType.LowPower, this.starmapUI.starMapObject.state);
            }
            if (this.starmapUI.hubDataManager != null)
            {
                this.starmapUI.hubDataManager.refreshSelectedHub();
            }
        }

        /// <summary>
        /// Finds the icon for a pair of systems in either order; for example, a query for (A,B)
        /// matches an icon stored as (B,A). Searches linearly and returns null when no icon exists.
        /// </summary>
        public NetworkStatusIcon GetNetworkStatusIcon(StarSystem s1, StarSystem s2)
        {
            for (int i = 0; i < this.networkStatusIconList.Count; i++)
            {
                if ((this.networkStatusIconList[i].betweenStarSystems[0] == s1 && this.networkStatusIconList[i].betweenStarSystems[1] == s2)
                    || (this.networkStatusIconList[i].betweenStarSystems[0] == s2 && this.networkStatusIconList[i].betweenStarSystems[1] == s1))
                {
                    return this.networkStatusIconList[i];
                }
            }
            return null;
        }
    }
}
