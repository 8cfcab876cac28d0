/*
 * Generates AI reinforcements for one faction fighting at one star system. The constructor values
 * this faction's ships and the local player's ships at the battle location. For each linked system
 * this faction owns, it then sets an accrual rate, scaled up when the player is ahead. update adds
 * credit to each of those systems whenever its ticker fires and, once after a short delay, queues
 * this faction's waiting hyperspace ships to jump in. summon takes a credit shortfall, spends one
 * system's built-up credit on random preferred ships that arrive by hyperspace, and resets that
 * system's credit.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using JALNERO;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Data.Ship;
using UnityEngine;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using System;
using JALNERO.Core.Data;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using State = JALNERO.Core.GameState.State;




namespace JALNERO.Core.Tactical.TacticalAI
{
    public class Summoner
    {
        public StarSystem battleLocation;
        /// <summary>
        /// Per owned linked system, the ship value after the advantage multiplier; update uses it
        /// as that system's accrual rate.
        /// </summary>
        public Dictionary<StarSystem, float> connectedOwnedSystemsCreditValues;
        /// <summary>
        /// Seconds of Time.time after construction before doInitialJumpIn runs.
        /// </summary>
        private float initialJumpInDelay = 5;
        private float advantageMultiplier = 1;
        private float advantageMultiplierMultiplier = 1.25f;
        /// <summary>
        /// Credit gathered per owned linked system; summon draws from the highest and sets it back
        /// to 0.
        /// </summary>
        public Dictionary<StarSystem, float> builtUpCreditValue;
        public List<StarSystem> connectedOwnedSystems;
        public int playerCreditValue;
        public Faction faction;
        private GameOptions gameOptions;
        Ticker ticker;
        private float startedAt;
        private bool initialJumpInComplete;
        private State state;

        public Summoner(Faction f, StarSystem l, State state)
        {
            this.state = state;
            this.gameOptions = state.gameOptions;
            this.ticker = new Ticker(1);
            this.startedAt = Time.time;
            this.faction = f;
            this.battleLocation = l;
            this.connectedOwnedSystemsCreditValues = new Dictionary<StarSystem, float>();
            this.builtUpCreditValue = new Dictionary<StarSystem, float>();
            this.connectedOwnedSystems = new List<StarSystem>();
            List<ShipStock> playerShips = new List<ShipStock>();
            float totalCreditCost = 0;

            // Only links owned by this faction become reinforcement sources.
            for (int i = 0; i < this.battleLocation.links.Count; i++)
            {
                if (this.battleLocation.links[i].GetOwners().Contains(this.faction))
                {
                    // Ships are read from the battle location, not from the link, so every owned
                    // link records the same value for this faction's ships.
                    IList<ShipStock> shipStock = ShipStock.getStock(this.battleLocation.activeShips);
                    List<ShipStock> myShips = new List<ShipStock>();

                    for (int i2 = 0; i2 < shipStock.Count; i2++)
                    {
                        if (shipStock[i2].getFaction() == this.faction)
                        {
                            myShips.Add(shipStock[i2]);
                        }

                        if (shipStock[i2].getFaction() == state.factionStates.localPlayerFaction)
                        {
                            playerShips.Add(shipStock[i2]);
                        }
                    }

                    float creditCost = ShipStock.getCreditValue(myShips);
                    totalCreditCost += creditCost;
                    // Dictionary.Add throws on a repeated key, so the links list must not name the
                    // same system twice.
                    this.connectedOwnedSystemsCreditValues.Add(this.battleLocation.links[i], creditCost);
                    this.builtUpCreditValue.Add(this.battleLocation.links[i], 0);
                    this.connectedOwnedSystems.Add(this.battleLocation.links[i]);
                }
            }

            float playerCostCredit = ShipStock.getCreditValue(playerShips);
            // Scales reinforcements by how far the player out-values this faction: player 3000
            // against own 1000 gives 3 * 1.25 = 3.75. With no owned links, or none of our ships,
            // totalCreditCost is zero and the multiplier stays at 1.
            if (totalCreditCost > 0)
            {
                advantageMultiplier = (playerCostCredit / totalCreditCost) * advantageMultiplierMultiplier;
            }

            // Clamped so reinforcements are never scaled down when this faction is ahead.
            if(advantageMultiplier < 1)
            {
                advantageMultiplier = 1;
            }

            // Applies the multiplier in place, after totalCreditCost is known, so the accrual
            // rates reflect the player's lead.
            for (int i = 0; i < this.connectedOwnedSystems.Count; i++)
            {
                this.connectedOwnedSystemsCreditValues[this.connectedOwnedSystems[i]] *= advantageMultiplier;
            }
        }

        /// <summary>
        /// Does anything only for AI factions: it marks every ship of this faction waiting in
        /// hyperspace at the battle location to jump in.
        /// </summary>
        void doInitialJumpIn()
        {
            IList<ShipStock> jumpStock = ShipStock.getStock(this.battleLocation.hyperspaceShips);
            Debug.Log("Ships found:" + jumpStock.Count);

            if(this.faction.isAi)
            {
                Debug.Log("Faction is AI");
                for (int i = 0; i < jumpStock.Count; i++)
                {
                    if (jumpStock[i].getFaction() == this.faction)
                    {
                        jumpStock[i].jumpQueued = true;
                        Debug.Log("Setting jump queue");
                    }
                }
            }
        }

        public void update()
        {
            // Example per tick: a system valued at 1000 at difficulty 2 gains 1000 * 0.07 * 2 =
            // 140 credit.
            if (this.ticker.tick())
            {
                for (int i = 0; i < this.connectedOwnedSystems.Count; i++)
                {
                    float creditValue = this.connectedOwnedSystemsCreditValues[this.connectedOwnedSystems[i]];
                    this.builtUpCreditValue[this.connectedOwnedSystems[i]] += creditValue * (0.07f * gameOptions.difficulty);
                }
            }

            // Runs once; initialJumpInComplete keeps later updates from queuing jumps again.
            if(!this.initialJumpInComplete && Time.time > this.startedAt + this.initialJumpInDelay)
            {
                doInitialJumpIn();
                this.initialJumpInComplete = true;
            }
        }

        /// <summary>
        /// value is the credit wanted. Without urgent, ships are only made when some linked system
        /// has built up more than 90% of value; urgent skips that check.
        /// </summary>
        public void summon(int value, bool urgent = false)
        {
            bool canDo = urgent;
            float percentage = .1f;

            // Finds the owned linked system with the most built-up credit; stays null if every
            // system is at 0.
            StarSystem highestValueSystem = null;
            float highestValue = 0;
            for (int i = 0; i < this.connectedOwnedSystems.Count; i++)
            {
                float creditValue = this.builtUpCreditValue[this.connectedOwnedSystems[i]];
                if (creditValue > highestValue)
                {
                    highestValue = creditValue;
                    highestValueSystem = this.connectedOwnedSystems[i];
                }
            }

            // Example: value 200 needs more than 200 - 20 = 180 built up.
            if (!urgent && highestValue > value - (value * percentage))
            {
               canDo = true;
            }

            if (canDo)
            {
                float leftToSummon = value;
                // A copy: the passes below drop entries, and the faction's own list is kept for its later builds.
                List<ShipData> preferredShips = new List<ShipData>(this.faction.getPreferredShips());

                while (leftToSummon > 0 && preferredShips.Count > 0)
                {
                    List<ShipData> toRemove = new List<ShipData>();
                    for (int i = 0; i < preferredShips.Count; i++)
                    {
                        // Each pass drops ships that cost more than what is left, so every pick
                        // fits the remaining budget.
                        if (preferredShips[i].tradeCost > leftToSummon)
                        {
                            toRemove.Add(preferredShips[i]);
                        }
                    }

                    for (int i = 0; i < toRemove.Count; i++)
                    {
                        preferredShips.Remove(toRemove[i]);
                    }

                    if (preferredShips.Count > 0)
                    {
                        // Example: 500 left with costs 300, 200 and 600. The 600 ship is dropped.
                        // If the 300 ship is drawn, 200 is left, and the next pass drops the 300
                        // ship and draws the 200 ship, leaving 0.
                        ShipStock newShip = new ShipStock(preferredShips[UnityEngine.Random.Range(0, preferredShips.Count)].prefabName, this.faction, this.battleLocation, state);
                        // Each new ship is placed at the battle location in hyperspace with a jump
                        // queued, arriving from the system whose credit pays for it.
                        newShip.arrivedFrom = highestValueSystem;
                        newShip.setStatus(StockItemStatus.Hyperspace);
                        newShip.jumpQueued = true;
                        leftToSummon -= newShip.getGameData<ShipData>().tradeCost;
                    }
                    else
                    {
                        // Nothing affordable is left, so the loop ends even if budget remains.
                        leftToSummon = 0;
                    }
                }

                // Only the system that was drawn from is emptied. An urgent call with nothing
                // built up leaves this null.
                if (highestValueSystem != null)
                {
                    this.builtUpCreditValue[highestValueSystem] = 0;
                }
            }
        }


    }
}
