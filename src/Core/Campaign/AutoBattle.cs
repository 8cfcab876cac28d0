/*
 * Resolves a battle at one star system without the tactical game, as a coroutine that spreads its
 * work over frames. Ships at the location are grouped by faction. For a fixed number of rounds
 * every faction fires on each faction it counts as an enemy through FireOnShips, and after each
 * round ships with no hull left are destroyed and logged in the battle report. The faction with
 * the greatest summed non-station hull wins, and CleanUpShips records its survivors and destroys
 * the ships of every other faction. The mission is then marked complete or failed, the report is
 * finalised and a supervisor event signals completion.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.UI.CampaignManager;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.Campaign
{
    public class AutoBattle
    {
        /// <summary>
        /// Star system whose ships fight and whose playable mission the report is built for; set
        /// once in the constructor.
        /// </summary>
        private StarSystem location;

        public AutoBattle(StarSystem location) 
        {
            this.location = location;
        }

        /// <summary>
        /// Real-time budget in seconds before doIt yields a frame, a little under one frame at 60
        /// frames per second.
        /// </summary>
        float maxFrameWait = 0.014f;

        public IEnumerator doIt()
        {
            //Frame logic?
            float frameTime = Time.realtimeSinceStartup;

            // Groups the stock of every ship at the location by faction; later steps only see
            // ships gathered here.
            Dictionary<Faction, List<ShipStock>> system = ShipStock.organiseByFaction(ShipStock.getStock(location.anyShips), true);

            //Assign targets
            Dictionary<Faction, List<ShipStock>> shipsByFaction = new Dictionary<Faction, List<ShipStock>>();
            foreach (KeyValuePair<Faction, List<ShipStock>> pair in system)
            {
                //Add the list by faction in hull order, lowest first
                shipsByFaction.Add(pair.Key, pair.Value.OrderBy(o => o.getHull()).ToList());
            }
            
            // The report service is initialised with the mission and location before
            // getBattleReport is used, and finaliseBattleReport closes it at the end.
            BattleReportService BRService = Service<BattleReportService>.GetInstance();
            BRService.init(location.GetPlayableMission(), location);
            BattleReport BR = BRService.getBattleReport();
            BR.autoBattle = true;
            // Rounds are fixed and do not stop when one side is gone; once no receiver has hull
            // above zero, FireOnShips hits nothing and later rounds change nothing.
            int battleCount = 10000;
            for (int x = 0; x < battleCount; x++)
            {
                foreach (KeyValuePair<Faction, List<ShipStock>> pair in shipsByFaction)
                {
                    List<ShipStock> firingShips = pair.Value;

                    foreach (KeyValuePair<Faction, List<ShipStock>> receiverPair in shipsByFaction)
                    {
                        // A faction fires once per enemy faction per round, so a faction with two
                        // enemies deals its full damage to both.
                        if(pair.Key.hasEnemy(receiverPair.Key.factionId))
                        {
                            List<ShipStock> receivingShips = receiverPair.Value;
                            FireOnShips(BR, firingShips, receivingShips);
                        }
                    }
                }

                // Destruction is applied only in this sweep, after all factions have fired for the
                // round; the isDestroyed check keeps a ship from being destroyed and reported
                // twice.
                foreach (KeyValuePair<Faction, List<ShipStock>> pair in shipsByFaction)
                {
                    for(int i = 0; i < pair.Value.Count; i++)
                    {
                        if(!pair.Value[i].isDestroyed() && pair.Value[i].getHull() <= 0)
                        {
                            pair.Value[i].destroy();
                            BR.addDestroyedShip(pair.Value[i]);
                        }
                    }
                }

                //frame logic
                if (Time.realtimeSinceStartup > frameTime + maxFrameWait)
                {
                    // Yields a frame once the budget is spent and restarts the timer, so a long
                    // battle does not stall rendering.
                    yield return null;
                    frameTime = Time.realtimeSinceStartup;
                }
            }

            // Summed hulls are ordered largest first and the first entry is taken as the winner;
            // First throws if the location held no ships.
            var hullsByFaction = GetHullStrengths(shipsByFaction).OrderByDescending(item => item.Value).ToDictionary(item => item.Key, item => item.Value);

            Debug.Log("Final hull strength of winner: " + hullsByFaction.First().Key.name + " " + hullsByFaction.First().Value);
            Faction battleWinner = hullsByFaction.First().Key;
            
            CleanUpShips(BR, battleWinner, shipsByFaction);
            Debug.Log(battleWinner.name);
            Debug.Log(location.starMap.state.factionStates.localPlayerFaction.name);

            // The mission counts as won if the winner is the local player's faction or one of its
            // allies; any other winner fails it.
            if (battleWinner == location.starMap.state.factionStates.localPlayerFaction || location.starMap.state.factionStates.localPlayerFaction.hasAlly(battleWinner.factionId))
            {
                BR.mission.setMissionState(DFScript.ConditionCompletionState.Complete);
            }
            else
            {
                BR.mission.setMissionState(DFScript.ConditionCompletionState.Failed);
            }

            BRService.finaliseBattleReport();

            // Raised only after the report has been finalised.
            Service<SupervisorService>.GetInstance().events.FireAutoBattleProcessingComplete();

            yield return null;
        }

        /// <summary>
        /// Each firing ship not yet destroyed in the report deals GetDps() times 10 damage, spread
        /// over the receivers from lowest hull upward, with overkill carrying to the next ship. For
        /// example, 50 damage on hulls 20 and 40 leaves them at 0 and 10. The order is rebuilt for
        /// each firing ship because hulls change as shots land.
        /// </summary>
        public void FireOnShips(BattleReport br, List<ShipStock> firingShips, List<ShipStock> receivingShips)
        {
            {
                bool hasFired;
                for (int firingIndex = 0; firingIndex < firingShips.Count; firingIndex++)
                {
                    hasFired = false;
                    if (br.isDestroyed(firingShips[firingIndex]))
                    {
                        hasFired = true; //turn on dont fire whilst destroyed then.
                    }

                    if (!hasFired)
                    {
                        float firingDamageWithShore = firingShips[firingIndex].GetDps() * 10;

                        //Find where fire would land
                        List<ShipStock> fireOrder = receivingShips.OrderBy(x => x.getHull()).ToList();

                        for (int j = 0; j < fireOrder.Count; j++)
                        {
                            //sort by hull low to high
                            if (!hasFired && fireOrder[j].getHull() > 0)
                            {
                                // Strictly greater: damage equal to the hull goes to the else
                                // branch, leaving the target at 0 with nothing left to carry over.
                                if (firingDamageWithShore > fireOrder[j].getHull())
                                {
                                    firingDamageWithShore -= fireOrder[j].getHull();
                                    fireOrder[j].setHull(0);
                                }
                                else
                                {
                                    fireOrder[j].setHull(fireOrder[j].getHull() - firingDamageWithShore);
                                    firingDamageWithShore = 0;
                                }

                                // Once the damage is spent, hasFired stops the rest of the loop
                                // from hitting further ships.
                                if (firingDamageWithShore <= 0)
                                {
                                    hasFired = true;
                                }
                            }
                        }
                        hasFired = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns each faction's summed hull over its non-station ships, so a faction with only
        /// stations scores zero; used to pick the winner.
        /// </summary>
        public Dictionary<Faction, float> GetHullStrengths(Dictionary<Faction, List<ShipStock>> ships)
        {
            //Sum the hulls
            Dictionary<Faction, float> hullStrengths = new Dictionary<Faction, float>();
            foreach (KeyValuePair<Faction, List<ShipStock>> pair in ships)
            {
                List<ShipStock> orderedFactionShips = ShipStock.orderByStrongestHullFirst(pair.Value);
                hullStrengths.Add(pair.Key, 0);
                for (int i = 0; i < orderedFactionShips.Count; i++)
                {
                    //Don't add station hulls for the end result
                    if (!orderedFactionShips[i].getGameData<ShipData>().isStation)
                    {
                        hullStrengths[pair.Key] += orderedFactionShips[i].getHull();
                    }
                }         
            }
            return hullStrengths;
        }

        /// <summary>
        /// Records the winner's undestroyed ships as survivors, while every other faction's
        /// remaining ships, whatever their relation to the winner, are destroyed and reported.
        /// </summary>
        public void CleanUpShips(BattleReport br, Faction winners, Dictionary<Faction, List<ShipStock>> shipsByFaction)
        {
            foreach (KeyValuePair<Faction, List<ShipStock>> pair in shipsByFaction)
            {
                if (pair.Key == winners)
                {
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        //Their ships. Probably wont be destroyed anyway but good to check.
                        if (!pair.Value[i].isDestroyed())
                        {
                            br.addSurvivingShip(pair.Value[i]);
                        }
                    }
                }
                else
                {
                    //Their destroyed ships are not mean't to be in orbit. it's not possible to be in a system with only enemy ships so we safely destroy all of this factions shiops.
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        if (!pair.Value[i].isDestroyed())
                        {
                            pair.Value[i].destroy();
                            br.addDestroyedShip(pair.Value[i]);
                        }
                    }
                }
            }
        }
    }
}
