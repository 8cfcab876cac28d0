using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState.Stock.Interfaces;
using JALNERO.Core.Starmap;

namespace JALNERO.Core.Data
{
    /// <summary>
    /// The factions of one campaign (factions.json) and the questions asked about them: who is
    /// whose enemy or ally (from each Faction's enemies/allies references), which factions are
    /// active, and where their shipyards and stations are.
    /// </summary>
    [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
    public class FactionData : GameData
    {
        public List<Faction> factions = new List<Faction>();

        private CampaignPackage campaignPackage;

        /// <summary>Links every faction back to this collection; run after loading.</summary>
        public void prepare()
        {
            for (int i = 0; i < factions.Count; i++)
            {
                factions[i].setFactionData(this);
            }
        }

        public void setCampaignPackage(CampaignPackage cp)
        {
            campaignPackage = cp;
        }

        public CampaignPackage getCampaignPackage()
        {
            return campaignPackage;
        }

        /// <summary>The faction with that id, or null.</summary>
        public Faction getById(int factionId)
        {
            for (int i = 0; i < factions.Count; i++)
            {
                if (factions[i].factionId == factionId)
                {
                    return factions[i];
                }
            }
            return null;
        }

        /// <summary>The factions f lists as enemies (empty for null).</summary>
        public List<Faction> getEnemies(Faction f)
        {
            if (f == null)
            {
                return new List<Faction>();
            }
            return f.getEnemies(factions);
        }

        /// <summary>The factions f lists as allies, not f itself (empty for null).</summary>
        public List<Faction> getAllies(Faction f)
        {
            if (f == null)
            {
                return new List<Faction>();
            }
            return f.getAllies(factions);
        }

        public List<Faction> getActiveFactions()
        {
            return factions.Where(x => x.active).ToList();
        }

        /// <summary>
        /// Shipyards in the given systems: every ship (in practice stations) whose shipyard can
        /// build something or has an order running, owned by f (any owner for null); with
        /// includeLocationShipyards also each system's own location shipyard (whose owner is f, or
        /// all of them for null).
        /// </summary>
        public List<IShipyard> getShipyards(List<StarSystem> starSystems, Faction f, bool includeLocationShipyards = false)
        {
            List<IShipyard> result = new List<IShipyard>();
            HashSet<IShipyard> seen = new HashSet<IShipyard>();
            if (starSystems == null)
            {
                return result;
            }
            for (int s = 0; s < starSystems.Count; s++)
            {
                StarSystem system = starSystems[s];
                List<ShipStock> ships = system.GetAllShips(null);
                for (int i = 0; i < ships.Count; i++)
                {
                    ShipStock ship = ships[i];
                    if (ship == null || ship.shipyard == null || ship.isDestroyed())
                    {
                        continue;
                    }
                    if (f != null && ship.getFaction() != f)
                    {
                        continue;
                    }
                    if (ship.shipyard.getBuildData(true).Count > 0 || ship.shipyard.getBuildOrder() != null)
                    {
                        if (seen.Add(ship.shipyard))
                        {
                            result.Add(ship.shipyard);
                        }
                    }
                }
                if (includeLocationShipyards && system.shipyard != null && (f == null || system.shipyard.getFaction() == f))
                {
                    if (seen.Add(system.shipyard))
                    {
                        result.Add(system.shipyard);
                    }
                }
            }
            return result;
        }

        /// <summary>Every station (of any faction) in the given systems.</summary>
        public List<ShipStock> getStations(List<StarSystem> starSystems)
        {
            List<ShipStock> result = new List<ShipStock>();
            if (starSystems == null)
            {
                return result;
            }
            for (int s = 0; s < starSystems.Count; s++)
            {
                List<ShipStock> ships = starSystems[s].GetAllShips(null);
                for (int i = 0; i < ships.Count; i++)
                {
                    if (ships[i] != null && !ships[i].isDestroyed() && ships[i].getGameData<ShipData>().isStation)
                    {
                        result.Add(ships[i]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Localization key of one faction's text: "FactionData:&lt;campaignId&gt;/factions/&lt;objRefName&gt;"
        /// (objRefName is the faction id; callers append "/name").
        /// </summary>
        public string getFactionDataTranslationKey(string objRefName)
        {
            return getBaseTranslationKey() + "/factions/" + objRefName;
        }

        public string getBaseTranslationKey()
        {
            string campaignId = "";
            if (campaignPackage != null && campaignPackage.campaignData != null)
            {
                campaignId = campaignPackage.campaignData.campaignId;
            }
            return GetType().Name + ":" + campaignId;
        }
    }
}
