/*
 * Tracks how much damage each attacking ship has dealt to one hull-bearing item, and turns that
 * record into experience when awardXp is called. Damage adds to a per-attacker total, with each
 * hit capped at the target's max hull. Healing subtracts evenly from every attacker and drops any
 * left at zero or below. For saving, exportStateData writes entries keyed by ship ref name.
 * Loading takes two steps: importStateData fills the ref-name map, then hydrate is given a
 * ref-name lookup to rebuild the ShipStock-keyed map.
 */
using JALNERO.Core.Data;
using static JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.GameState.Stock.Item.Ship
{
	public class DamageLog
	{
		public Dictionary<string, float> dehydratedDamageDealtBy = new Dictionary<string, float>();
		public Dictionary<ShipStock, float> damageDealtBy = new Dictionary<ShipStock, float>();
		/// <summary>
		/// Per-carrier sum of hull fractions from craft launched by that carrier, cleared and
		/// rebuilt on each awardXp call.
		/// </summary>
		private Dictionary<Tactical.Ship.OperationsControl, float> gatheredCarrierXp = new Dictionary<Tactical.Ship.OperationsControl, float>();

		private IStockHull itemWithHull;
		private float maxXp = 0f;
		private GameOptions gameOptions;
		private bool awardsXp;
		public static float carrierAwardFraction = 0.25f;
		/// <summary>
		/// Scratch value, overwritten for each attacker inside awardXp.
		/// </summary>
		private float calculatedHullFraction;

		public DamageLog (IStockHull itemWithHull, float maxXp, State state, bool awardsXp)
		{
			this.itemWithHull = itemWithHull;
			this.maxXp = maxXp;
			this.gameOptions = state.gameOptions;
			this.awardsXp = awardsXp;
		}

		public void reset ()
		{
			this.damageDealtBy.Clear ();
		}

		/// <summary>
		/// Sums damage per faction, then keeps the first faction with the strictly largest total,
		/// so ties go to whichever was enumerated first; returns null when nothing is logged.
		/// </summary>
		public Faction GetMostDamagingFaction ()
		{
			Dictionary<Faction, float> factionDamage = new Dictionary<Faction, float>();
			Faction topFaction = null;

			foreach (KeyValuePair<ShipStock,float> item in this.damageDealtBy) {
				factionDamage.TryAdd (item.Key.getFaction (), 0);
				factionDamage [item.Key.getFaction ()] += item.Value;				
			}

			if (factionDamage.Count > 0) {
				float mostDamage = -1;
				
				foreach (KeyValuePair<Faction, float> item in factionDamage) {
					if (topFaction == null || item.Value > mostDamage) {
						topFaction = item.Key;
						mostDamage = item.Value;
					}
				}
			}

			return topFaction;
		}

		public void logDamageDealt (ShipStock source, float amount)
		{
			//Positive values are damage
			if (amount > 0) {
				//Max damage is equal to the maximum hull of the target
				if (amount > this.itemWithHull.getMaxHull ()) {
					amount = this.itemWithHull.getMaxHull ();
				}

				// A null source still has its amount capped, but nothing is recorded.
				if (source != null && !this.damageDealtBy.TryAdd (source, amount)) {
					this.damageDealtBy [source] += amount;
				}
			//Negative is healing
			} else {
				//No heal can be more negative than the negative hull value
				if (amount < 0 - this.itemWithHull.getMaxHull ()) {
					amount = 0 - this.itemWithHull.getMaxHull ();
				}

				// How much hull to remove from each attacker
				float amountToRemove = Mathf.Abs (amount) / this.damageDealtBy.Count;

				//Loop through all
				foreach (ShipStock item in this.damageDealtBy.Keys.ToList ()) {
					// Example: a log of {A: 30, B: 10} healed by 20 removes 10 from each, giving A
					// 20 and B 0, and tidyLog then drops B.
					this.damageDealtBy [item] -= amountToRemove;
				}

				// An amount of exactly zero also takes this branch: nothing is subtracted, but
				// non-positive entries are still pruned.
				this.tidyLog ();
			}
		}

		private void tidyLog ()
		{
			// Builds a new dictionary of the positive entries and replaces the field, rather than
			// removing keys from the existing one.
			this.damageDealtBy = this.damageDealtBy.Where (x => x.Value > 0).ToDictionary (kv => kv.Key, kv => kv.Value);
		}

		public void hydrate (Dictionary<string, ShipStock> ships)
		{
			// Every ref name in the dehydrated map must be a key of ships. The dehydrated map is
			// emptied afterwards, so a second call leaves the live log empty.
			this.reset ();

			foreach (KeyValuePair<string,float> item in this.dehydratedDamageDealtBy) {
				this.damageDealtBy.Add (ships [item.Key], item.Value);
			}

			this.dehydratedDamageDealtBy.Clear ();
		}

		public List<DamageLogItemData> exportStateData ()
		{
			List<DamageLogItemData> exportedItems = new List<DamageLogItemData>();

			foreach (KeyValuePair<ShipStock,float> item in this.damageDealtBy) {
				exportedItems.Add (new DamageLogItemData () {
					shipRefName = item.Key.refName,
					damageDealt = item.Value
				});
			}

			return exportedItems;
		}

		public void importStateData (List<DamageLogItemData> importedData)
		{
			// Clears the live log as well, so the record stays empty until hydrate runs.
			this.reset ();

			this.dehydratedDamageDealtBy.Clear ();

			for (int i = 0; i < importedData.Count; i++) {
				this.dehydratedDamageDealtBy.Add (importedData [i].shipRefName, importedData [i].damageDealt);
			}
		}

		public void awardXp ()
		{
			if (this.awardsXp) {
				// First calculate the hull of this attacked ship 
				float calculatedMaxXp = maxXp;
				float calculatedCarrierXp = 0f;
				// ammoCost holds the target's max hull and is the divisor for every attacker's
				// fraction.
				float ammoCost = this.itemWithHull.getMaxHull();

				gatheredCarrierXp.Clear();

				// Every ship that damaged this ship will gain an amount of Xp
				// Proportional to its damage compared to the total hull of this ship

				foreach (KeyValuePair<ShipStock, float> item in damageDealtBy)
				{
					// Fraction of the target's max hull this attacker dealt, capped at 1. Example:
					// 50 damage on a 200-hull target gives 0.25; with maxXp 100 and a rate
					// modifier of 1 that is 25 XP.
					calculatedHullFraction = Mathf.Min(item.Value / ammoCost, 1f);

					// If it was done by a carrier, save in carrier dictionary.
					if (item.Key.ops != null && item.Key.ops.launchedFrom != null)
					{
						// Craft launched from a carrier earn nothing themselves; their fractions
						// accumulate under that carrier, and the sum is not capped at 1.
						if (!gatheredCarrierXp.TryAdd(item.Key.ops.launchedFrom, calculatedHullFraction))
						{
							gatheredCarrierXp[item.Key.ops.launchedFrom] += calculatedHullFraction;
						}
					}
					else
					{
						// If this ship is in a squadron, award that instead.
						if (item.Key.squadron == null)
						{
							item.Key.AddXp(calculatedHullFraction * calculatedMaxXp * gameOptions.xpRateGainModifier);
						}
						else
						{
							item.Key.AddXpToSquadron(calculatedHullFraction * calculatedMaxXp * gameOptions.xpRateGainModifier);
						}
					}
				}

				foreach (KeyValuePair<JALNERO.Core.Tactical.Ship.OperationsControl, float> item in gatheredCarrierXp)
                {
					// The carrier receives carrierAwardFraction of what its craft's combined
					// fraction would earn. Example: two craft at 0.25 each give 0.5 × 100 × 1 ×
					// 0.25 = 12.5 XP.
					calculatedCarrierXp = item.Value * calculatedMaxXp * gameOptions.xpRateGainModifier * carrierAwardFraction;
					item.Key.databaseShip.shipStock.AddXp(calculatedCarrierXp);
				}
			}
		}
	}
}
