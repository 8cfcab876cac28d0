/*
 * Records the outcome of one battle at a star system: which ships each faction started with, lost,
 * kept, captured or had scrapped, and which factions won or lost. The constructor takes every ship
 * at the location as a starting ship. addDestroyedShip, and finalise through addSurvivingShip,
 * fill the per-faction lists and skip temporary ships. finalise has to run last: it picks winners
 * and losers from the mission state, then runs WorkOutCaptures before WorkOutScrappage, so
 * captured ships are already exempt when excess survivors are culled. importStartingShips and
 * exportStartingShips carry the starting roster as ship reference names.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.DFScript;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Starmap;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Common.ItemDrops;

namespace JALNERO.UI.CampaignManager
{
    public class BattleReport
    {
        /// <summary>
        /// Each dictionary maps a faction to its ships. The constructor creates an entry for the
        /// local player's faction in every one of them, while another faction gets an entry only
        /// when one of its ships is first added.
        /// </summary>
        public Dictionary<Faction, List<ShipStock>> lostShips;
        public Dictionary<Faction, List<ShipStock>> survivingShips;
        public Dictionary<Faction, List<ShipStock>> startingShips;
        public Dictionary<Faction, List<ShipStock>> capturedShips;
        public Dictionary<Faction, List<ShipStock>> scrappedShips;
        /// <summary>
        /// Flat lists of destroyed and surviving ships whose faction is an enemy of the local
        /// player's faction, each ship listed at most once.
        /// </summary>
        public List<ShipStock> lostEnemyShips;
        public List<ShipStock> survivingEnemyShips;
        /// <summary>
        /// Ships captured in finalise; WorkOutScrappage neither counts them nor culls them.
        /// </summary>
        private List<ShipStock> exemptFromScrappage;
        public List<Faction> winners;
        public List<Faction> losers;
        public Mission mission;
        public StarSystem location;
        public DropLogger dropLogger;
        public bool autoBattle;
        /// <summary>
        /// Set when a station is destroyed or scrapped and read through StationWasDestroyed;
        /// nothing here resets it.
        /// </summary>
        private bool stationWasDestroyed;
        private JALNERO.Core.Match match;

        /// <summary>
        /// Needs the supervisor's match to be available, because the local player's faction comes
        /// from its state.
        /// </summary>
        public BattleReport(StarSystem location, Mission mission)
        {
            match = Service<SupervisorService>.GetInstance().match;
            this.location = location;
            this.mission = mission;
            lostShips = new Dictionary<Faction, List<ShipStock>>();
            survivingShips = new Dictionary<Faction, List<ShipStock>>();
            capturedShips = new Dictionary<Faction, List<ShipStock>>();
            scrappedShips = new Dictionary<Faction, List<ShipStock>>();
            lostEnemyShips = new List<ShipStock>();
            survivingEnemyShips = new List<ShipStock>();
            exemptFromScrappage = new List<ShipStock>();
            winners = new List<Faction>();
            losers = new List<Faction>();
            dropLogger = new DropLogger();
            
            lostShips.Add(match.state.factionStates.localPlayerFaction, new List<ShipStock>());
            survivingShips.Add(match.state.factionStates.localPlayerFaction, new List<ShipStock>());
            scrappedShips.Add(match.state.factionStates.localPlayerFaction, new List<ShipStock>());
            capturedShips.Add(match.state.factionStates.localPlayerFaction, new List<ShipStock>());

            // Every ship at the location at this moment counts as a starting ship, grouped by its
            // current faction. importStartingShips can replace this roster later.
            List<ShipStock> allships = location.GetAllShips(null);
            startingShips = new Dictionary<Faction, List<ShipStock>>();
            startingShips.Add(match.state.factionStates.localPlayerFaction, new List<ShipStock>());

            for (int i = 0; i < allships.Count; i++)
            {
                addStartingShip(allships[i]);
            }
        }
        
        /// <summary>
        /// There is no duplicate check, so adding the same ship twice counts it twice as a starting
        /// ship in WorkOutScrappage.
        /// </summary>
        public void addStartingShip(ShipStock ship)
        {
            if (!startingShips.ContainsKey(ship.getFaction()))
            {
                startingShips.Add(ship.getFaction(), new List<ShipStock>());
            }
            
            startingShips[ship.getFaction()].Add(ship);
        }

        /// <summary>
        /// Looks only in the list for the faction the ship reports now.
        /// </summary>
        public bool isDestroyed(ShipStock ship)
        {
            return (lostShips.ContainsKey(ship.getFaction()) && lostShips[ship.getFaction()].Contains(ship));
        }
        
        /// <summary>
        /// Temporary ships are ignored. Repeated calls for the same ship add it only once to each
        /// list, but every call checks again whether its ship data is a station.
        /// </summary>
        public void addDestroyedShip(ShipStock ship)
        {
            if (!ship.temporary)
            {
                if (!lostShips.ContainsKey(ship.getFaction()))
                {
                    lostShips.Add(ship.getFaction(), new List<ShipStock>());
                }

                if (!lostShips[ship.getFaction()].Contains(ship))
                {
                    lostShips[ship.getFaction()].Add(ship);
                }

                if (match.state.factionStates.localPlayerFaction.hasEnemy(ship.getFaction().factionId) &&
                    !lostEnemyShips.Contains(ship))
                {
                    lostEnemyShips.Add(ship);
                }

                if ((GameDataGlobal.find<ShipData>(ship.getPrefabName())).isStation)
                {
                    stationWasDestroyed = true;
                }
            }
        }
        
        /// <summary>
        /// Clears missionTemporary and hasBeenCaptured, files the ship under its current faction
        /// and exempts it from scrappage. Unlike the other add methods, it does not skip
        /// duplicates.
        /// </summary>
        public void addCapturedShip(ShipStock ship)
        {
            ship.missionTemporary = false;
            ship.hasBeenCaptured = false;
            if (!capturedShips.ContainsKey(ship.getFaction()))
            {
                capturedShips.Add(ship.getFaction(), new List<ShipStock>());
            }
            
            capturedShips[ship.getFaction()].Add(ship);
            exemptFromScrappage.Add(ship);
        }

        /// <summary>
        /// Skips temporary ships and any ship whose weight class is MOTHER_WEIGHT or above, with no
        /// duplicate check. A scrapped station also sets stationWasDestroyed.
        /// </summary>
        public void addScrappedShip(ShipStock ship)
        {
            if (!ship.temporary && ship.getGameData<ShipData>().weightClass < JALNERO.Constants.WeightClasses.MOTHER_WEIGHT)
            {
                if (!scrappedShips.ContainsKey(ship.getFaction()))
                {
                    scrappedShips.Add(ship.getFaction(), new List<ShipStock>());
                }
            
                scrappedShips[ship.getFaction()].Add(ship);
                
                if ((GameDataGlobal.find<ShipData>(ship.getPrefabName())).isStation)
                {
                    stationWasDestroyed = true;
                }
            }
        }
        
        /// <summary>
        /// Works like addDestroyedShip for survivors: temporary ships are skipped, each ship is
        /// listed once under its faction, and enemies of the local player also go into
        /// survivingEnemyShips.
        /// </summary>
        public void addSurvivingShip(ShipStock ship)
        {
            if (!ship.temporary)
            {
                if (!survivingShips.ContainsKey(ship.getFaction()))
                {
                    survivingShips.Add(ship.getFaction(), new List<ShipStock>());
                }
            
                if (!survivingShips[ship.getFaction()].Contains(ship))
                {
                    survivingShips[ship.getFaction()].Add(ship);
                }
            
                if (match.state.factionStates.localPlayerFaction.hasEnemy(ship.getFaction().factionId) &&
                    !survivingEnemyShips.Contains(ship))
                {
                    survivingEnemyShips.Add(ship);
                }
            }
        }

        public bool StationWasDestroyed()
        {
            return stationWasDestroyed;
        }
        
        /// <summary>
        /// Call once, after every destroyed ship has been reported. Survivors are the location's
        /// hyperspace and active ships that are not destroyed, and a second call would append the
        /// winners and losers again.
        /// </summary>
        public void finalise()
        { 
            IList<ShipStock> hyperspaceShips = ShipStock.getStock(location.hyperspaceShips);
            IList<ShipStock> activeShips = ShipStock.getStock(location.activeShips);
            for (int i = 0; i < hyperspaceShips.Count; i++)
            {
                if (!hyperspaceShips[i].isDestroyed())
                {
                    addSurvivingShip(hyperspaceShips[i]);
                }
            }
            for (int i = 0; i < activeShips.Count; i++)
            {
                if (!activeShips[i].isDestroyed())
                {
                    addSurvivingShip(activeShips[i]);
                }
            }
            
            Debug.Log(mission.missionData.displayName);
            
            // An enemy faction takes part only if lostShips or survivingShips has a key for it,
            // which means a non-temporary ship of that faction was recorded. Example: enemies A
            // and B, and only A had ships here. On Complete, A is a loser and the local player is
            // the winner; otherwise A is a winner and the local player is the loser. B is in
            // neither list.
            if (mission.missionState == ConditionCompletionState.Complete)
            {
                Debug.Log("YOU WON");
                List<Faction> enemies = match.state.factionStates.factionDataCollection.getEnemies(match.state.factionStates.localPlayerFaction);
                for (int i = 0; i < enemies.Count; i++)
                {
                    if (lostShips.ContainsKey(enemies[i]) || survivingShips.ContainsKey(enemies[i]))
                    {
                        losers.Add(enemies[i]);
                        Debug.Log("ADDING LOSER: " + enemies[i].name);
                    }
                }
                winners.Add(match.state.factionStates.localPlayerFaction);
            }
            else
            {
                List<Faction> enemies = match.state.factionStates.factionDataCollection.getEnemies(match.state.factionStates.localPlayerFaction);
                for (int i = 0; i < enemies.Count; i++)
                {
                    if (lostShips.ContainsKey(enemies[i]) || survivingShips.ContainsKey(enemies[i]))
                    {
                        winners.Add(enemies[i]);
                    }
                }
                losers.Add(match.state.factionStates.localPlayerFaction);
            }

            // Captures must come before scrappage. addCapturedShip puts each kept capture into
            // exemptFromScrappage, and that keeps WorkOutScrappage from counting or destroying it.
            WorkOutCaptures();
            
            // Missions that allow excess ships skip the cull, so survivors may outnumber the
            // starting roster.
            if (!mission.missionData.allowExcessShips)
            {
                WorkOutScrappage();
            }
        }

        /// <summary>
        /// Returns the report's own list when the faction has one, so changing it changes the
        /// report. Otherwise it returns a new empty list that is not stored.
        /// </summary>
        public List<ShipStock> getCapturedShipsFor(Faction f)
        {
            if(capturedShips.ContainsKey(f)) return capturedShips[f];
            return new List<ShipStock>();
        }
        
        /// <summary>
        /// Goes through the survivors of each faction and captures those still reporting that
        /// faction for which HasBeenCapturedAndCanBeKept is true. Capturing does not change
        /// survivingShips, so every survivor is visited.
        /// </summary>
        private void WorkOutCaptures()
        {    
            for (int j = 0; j < match.state.factionStates.factionDataCollection.factions.Count; j++)
            {
                Faction f = match.state.factionStates.factionDataCollection.factions[j];

                if (survivingShips.ContainsKey(f))
                {
                    for (int i = 0; i < survivingShips[f].Count; i++)
                    {
                        if (survivingShips[f][i].getFaction() == f && survivingShips[f][i].HasBeenCapturedAndCanBeKept())
                        {
                            addCapturedShip(survivingShips[f][i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a faction from ending a battle with more ships of a type than it started with. For
        /// each faction it counts starting ships per ShipData, leaving out missionTemporary ones,
        /// and surviving ships per ShipData, also leaving out exempt captures. Where survivors
        /// exceed starters, it destroys and scraps the eligible survivors with the lowest XP.
        /// Example: a faction starts with 2 of a type and has 5 non-exempt survivors of it, so
        /// numToRemove is 3; if only 1 of them is removable, only that one goes.
        /// </summary>
        private void WorkOutScrappage()
        {
            Dictionary<ShipData, int> windfallShipsCount = getShipDataDictionary();
            Dictionary<ShipData, int> remainingShipsCount = getShipDataDictionary();

            for (int j = 0; j < match.state.factionStates.factionDataCollection.factions.Count; j++)
            {
                // Both tallies are zeroed for each faction, so counts never carry over from the
                // previous faction.
                windfallShipsCount = getShipDataDictionary(windfallShipsCount);
                remainingShipsCount = getShipDataDictionary(remainingShipsCount);
                Faction f = match.state.factionStates.factionDataCollection.factions[j];

                if (startingShips.ContainsKey(f))
                {
                    for (int i = 0; i < startingShips[f].Count; i++)
                    {
                        if (startingShips[f][i].getFaction() == f && !startingShips[f][i].missionTemporary)
                        {
                           // The keys come from ShipData.list, so a ship whose data is missing
                           // there makes this indexer throw KeyNotFoundException.
                           windfallShipsCount[startingShips[f][i].getGameData<ShipData>()] += 1;
                        }
                    }

                    if (survivingShips.ContainsKey(f))
                    {
                        for (int i = 0; i < survivingShips[f].Count; i++)
                        {
                            if (survivingShips[f][i].getFaction() == f && !survivingShips[f][i].missionTemporary &&
                                !exemptFromScrappage.Contains(survivingShips[f][i]))
                            {
                                remainingShipsCount[survivingShips[f][i].getGameData<ShipData>()] += 1;
                            }
                        }
                    
                        foreach (KeyValuePair<ShipData, int> pair in windfallShipsCount)
                        {
                            if (pair.Value < remainingShipsCount[pair.Key])
                            {
                                // The removal pool is narrower than the count. Ships flagged
                                // hasBeenCaptured and ships at MOTHER_WEIGHT or above are counted
                                // as survivors but never picked here, so fewer than numToRemove
                                // may be scrapped.
                                List<ShipStock> removables = survivingShips[f]
                                    .Where(x => x.getGameData<ShipData>() == pair.Key && !x.missionTemporary && !x.hasBeenCaptured &&
                                                !exemptFromScrappage.Contains(x) && !x.temporary &&
                                                x.getGameData<ShipData>().weightClass < JALNERO.Constants.WeightClasses.MOTHER_WEIGHT)
                                    .OrderBy(x => x.GetXp()).ToList();
                                
                                int numToRemove = remainingShipsCount[pair.Key] - pair.Value;
                                Debug.Log("CULLING: " + numToRemove);
                                // removables is sorted by GetXp in ascending order, so the lowest
                                // XP goes first. Removing a ship from survivingShips does not
                                // disturb this loop, because the loop walks the separate
                                // removables list.
                                for (int i = 0; i < numToRemove; i++)
                                {
                                    if (removables.Count > 0)
                                    {
                                        ShipStock ship = removables[0];
                                        removables.RemoveAt(0);
                                        ship.destroy();
                                        addScrappedShip(ship);
                                        survivingShips[f].Remove(ship);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        
        /// <summary>
        /// Returns a map from ShipData to count holding every entry of ShipData.list at zero. When
        /// given a map, it zeroes and returns that same instance instead of allocating a new one.
        /// </summary>
        private Dictionary<ShipData, int> getShipDataDictionary(Dictionary<ShipData, int> existingToClear = null)
        {
            Dictionary<JALNERO.Core.Data.Ship.ShipData, int> dict;
            if (existingToClear != null)
            {
                dict = existingToClear;
                foreach (KeyValuePair<string, ShipData> pair in JALNERO.Core.Data.Ship.ShipData.list)
                {
                    dict[pair.Value] = 0;
                }
            }
            else
            {
                dict = new Dictionary<JALNERO.Core.Data.Ship.ShipData, int>();
                foreach (var pair in JALNERO.Core.Data.Ship.ShipData.list)
                {
                    dict.Add(pair.Value, 0);
                }
            }

            return dict;
        }

        internal void addSwitchedStartingShip(ShipStock capturedShip)
        {
        }
        
        /// <summary>
        /// An empty list keeps the roster built by the constructor. Otherwise the roster is
        /// replaced by the ships found by reference name, grouped by their current faction, and
        /// names that find no ship are dropped.
        /// </summary>
        public void importStartingShips(List<string> ships)
        {
            if(ships.Count == 0) return;
            startingShips.Clear();
            startingShips.Add(match.state.factionStates.localPlayerFaction, new List<ShipStock>());

            for (int i = 0; i < ships.Count; i++)
            {
                ShipStock newShip = ShipStock.findByRefName(ships[i]);
                if(newShip != null) addStartingShip(newShip);
            }
        }
        
        /// <summary>
        /// Flattens the starting roster into reference names across all factions, which is the form
        /// importStartingShips reads back. Faction grouping is not kept, because import regroups
        /// ships by their own faction.
        /// </summary>
        public List<string> exportStartingShips()
        {
            List<string> ships = new List<string>();
            foreach (KeyValuePair<Faction, List<ShipStock>> faction in startingShips)
            {
                for (int j = 0; j < faction.Value.Count; j++)
                {
                    ships.Add(faction.Value[j].refName);
                }
            }

            return ships;
        }
    }
}
