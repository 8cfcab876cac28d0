/*
 * Aggregates one ship's stat multipliers and bonuses from its attached modules, AI stance,
 * veterancy data and timed effects, caching each result until clearBuffCache resets it. refresh
 * rebuilds the module, turret and static-effect lists from the ship's stock, and the getters then
 * loop over modules whose trigger is Unset. Timed effects are stored with an expiry in map time.
 * tacticalAddTempBuff inserts them and tacticalUpdate removes expired ones, and when the set
 * changes both clear the caches and rebuild temporaryBuffTotal, the combined effect most getters
 * start from. After any cache clear, tacticalUpdate pushes new values into the ship's flight
 * characteristics cache once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JALNERO;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;

namespace JALNERO.Core.Database
{
	[System.Serializable]
	public class Systems
	{
		
		/// <summary>
		/// Read by getModulePortCount and getModulePortCountTotal. The indexer lookup throws
		/// KeyNotFoundException for a size that has no entry.
		/// </summary>
		Dictionary<PortSizes, int> cached_modulePortCounts = new Dictionary<PortSizes, int>();
		int cached_modulePortCount;
		/// <summary>
		/// Cached results; -1 means not yet computed, so each getter recomputes on its first call
		/// after clearBuffCache. A result that genuinely equals -1 is recomputed on every call.
		/// </summary>
		float magazineBuff;
		float ammoStorageBuff;
		float capacitorBuff;
		float maxHullBuff;
		float sensorRangeBuff;
		float fireRateBuff;
		float reloadRateBuff;
		float hullRegenPerSec;
		float maxSpeedBuff;
		float maxTurnSpeedBuff;
		float negatedDamageValue;
		float damageBuff;
		float accuracyBuff;
		public ShipStock shipStock;
		public JALNERO.Core.Tactical.Ship.ModuleController[] modules;
		public List<TurretStock> turrets;
		/// <summary>
		/// Maps each active timed effect to the map time at which it expires.
		/// </summary>
		public Dictionary<JALNERO.Core.Data.Effect, float> temporaryBuffs = new Dictionary<JALNERO.Core.Data.Effect, float> ();
		public List<JALNERO.Core.Data.Effect> staticBuffs;
        /// <summary>
        /// Reused on each update to collect expired keys, because a Dictionary cannot have entries
        /// removed while it is being enumerated.
        /// </summary>
        private List<JALNERO.Core.Data.Effect> temporaryBuffEffectKeysToRemove = new List<JALNERO.Core.Data.Effect>();
		/// <summary>
		/// Starts true so the first tacticalUpdate pushes values into the flight characteristics
		/// cache; clearBuffCache sets it again and tacticalUpdate resets it after pushing.
		/// </summary>
		public bool cacheWasCleared = true;
		public bool temporaryBuffTotalNeedsRecalc = false;
		/// <summary>
		/// Combined effect of all current timed effects for this ship's weight class, used as the
		/// starting value by most getters.
		/// </summary>
		public JALNERO.Core.Data.Effect temporaryBuffTotal = new JALNERO.Core.Data.Effect();
		public GameState.GameOptions gameOptions;
		JALNERO.Core.Tactical.MapClockService mapClockService;
        public Ticker ticker = new Ticker(0.25f);

        public Systems(JALNERO.Core.GameState.Stock.ShipStock shipStock, GameState.State state)
        {
			this.shipStock = shipStock;
			gameOptions = state.gameOptions;
            mapClockService = JALNERO.Service<MapClockService>.GetInstance();
            clearBuffCache();
			temporaryBuffTotal = new JALNERO.Core.Data.Effect();
			// Getters index modules, which stays null until refresh has run, so the lists are
			// built here before the object is handed out.
			refresh();
		}

		public void clearBuffCache(){
			magazineBuff = -1;
			ammoStorageBuff = -1;
			capacitorBuff = -1;
			maxHullBuff = -1;
			sensorRangeBuff = -1;
			fireRateBuff = -1;
			reloadRateBuff = -1;
			hullRegenPerSec = -1;
			maxSpeedBuff = -1;
			maxTurnSpeedBuff = -1;
			negatedDamageValue = -1;
			damageBuff = -1;
			accuracyBuff = -1;
			temporaryBuffTotalNeedsRecalc = true;
			cacheWasCleared = true;
		}

		/// <summary>
		/// Expiry is the current map time plus duration; e.g. duration 5 at map time 12 expires at
		/// 17. Re-adding an active effect only moves its expiry and leaves the caches alone, since
		/// the set of effects is unchanged. A new effect clears the caches, which sets
		/// temporaryBuffTotalNeedsRecalc, so the total is rebuilt below.
		/// </summary>
		public void tacticalAddTempBuff(JALNERO.Core.Data.Effect effect, float duration){	/* For the temporary buffs, i.e. stims or whatever, this is what lets them function */
			if(temporaryBuffs.ContainsKey(effect)){
				temporaryBuffs[effect] = duration + mapClockService.getMapTime();
			}else{
				temporaryBuffs.Add(effect, duration + mapClockService.getMapTime());
				clearBuffCache();
			}
			if(temporaryBuffTotalNeedsRecalc){recalculateTemporaryBuffTotal();}
		}
		/// <summary>
		/// Reports presence in the dictionary, so an effect past its expiry still counts as active
		/// until tacticalUpdate removes it.
		/// </summary>
		public bool effectActive(JALNERO.Core.Data.Effect effect){	//Returning if an <this> buff is in affect
			return temporaryBuffs.ContainsKey(effect);
		}
		/// <summary>
		/// Drops every timed effect and rebuilds an empty total.
		/// </summary>
		public void tacticalinit(){
			temporaryBuffs.Clear();
			clearBuffCache();
			recalculateTemporaryBuffTotal();
		}
		/// <summary>
		/// Expiry is strict: an entry goes only once map time is past its stored value, not when
		/// equal. Caches are cleared and the total rebuilt only when something expired.
		/// </summary>
		public void tacticalUpdate(){	//Updates temp buffs
				temporaryBuffEffectKeysToRemove.Clear();
				foreach(KeyValuePair<JALNERO.Core.Data.Effect, float> entry in temporaryBuffs){
					if(entry.Value < mapClockService.getMapTime()){
						temporaryBuffEffectKeysToRemove.Add(entry.Key);
					}
				}
				if(temporaryBuffEffectKeysToRemove.Count > 0){
					for(int i = 0; i < temporaryBuffEffectKeysToRemove.Count; i++){
						temporaryBuffs.Remove(temporaryBuffEffectKeysToRemove[i]);
					}
					clearBuffCache();
					recalculateTemporaryBuffTotal();
				}
			// Also runs after cache clears from other callers; the flight characteristics cache is
			// skipped when the ship has no ops.
			if(cacheWasCleared){
				if(shipStock.ops != null){
					shipStock.ops.flightCharacteristicsCache.updateWithFullInfo(shipStock.ops);
				}
				cacheWasCleared = false;
			}
		}

		/// <summary>
		/// Rebuilt from scratch rather than adjusted, so removing an effect needs no subtraction.
		/// Each effect is added with the ship's weight class.
		/// </summary>
		public void recalculateTemporaryBuffTotal(){
			temporaryBuffTotal = new JALNERO.Core.Data.Effect();
			foreach(KeyValuePair<JALNERO.Core.Data.Effect, float> entry in temporaryBuffs){
				temporaryBuffTotal.Add(entry.Key, shipStock.getGameData<ShipData>().weightClass );
			}
			temporaryBuffTotalNeedsRecalc = false;
		}
		
		/** NOTE - 
		  * The authorative source of cached values is "updateX" functions.
		  * If you change a function that works with a cahced value then you
		  * MUST update the "updateX" function, or the live value will become inconsistent.
		  */
		public void refresh(){
			updateModuleList ();
			updateTurretList ();
			updateStaticBuffsList ();
		}

		/// <summary>
		/// Starts from the timed total and adds each Unset-trigger module's regen times its
		/// weight-class modifier; e.g. timed 2 and one module at 3 with modifier 0.5 give 3.5.
		/// </summary>
		public float getHullRegenPerSec(){
			if (hullRegenPerSec != -1) { return hullRegenPerSec; } //Cache shortcut

			hullRegenPerSec = temporaryBuffTotal.hullRegenPerSec;
			for (int idx = 0; idx < modules.Length; idx++) {
				if (modules [idx].moduleData != null && (int)modules [idx].moduleData.trigger == (int)JALNERO.Core.Data.ModuleData.Trigger.Unset) {
					hullRegenPerSec += modules [idx].moduleData.ability.effect.hullRegenPerSec * modules [idx].moduleData.ability.effect.modifier.getModifier(shipStock.getGameData<ShipData>().weightClass);
				}
			}
			return hullRegenPerSec;
		}				

		/// <summary>
		/// Takes the largest single negation among the timed total and modules rather than summing,
		/// then shifts it by stance. E.g. timed 0.1 with modules at 0.25 and 0.15 gives 0.25;
		/// Defensive then yields 0.45 and Aggressive -0.05, while Balanced leaves it unchanged.
		/// </summary>
		public float getDamageNegationValue(){
			if (negatedDamageValue != -1) { return negatedDamageValue; } //Cache shortcut

			negatedDamageValue = temporaryBuffTotal.negateDamage;
			for (int idx = 0; idx < modules.Length; idx++) {
				if (modules [idx].moduleData != null && (int)modules [idx].moduleData.trigger == (int)JALNERO.Core.Data.ModuleData.Trigger.Unset) {
					negatedDamageValue = Mathf.Max(modules [idx].moduleData.ability.effect.negateDamage, negatedDamageValue);
				}
			}

			if ( shipStock.AIStance != JALNERO.Core.Tactical.Ship.AI.Stances.Balanced){
				if(shipStock.AIStance == JALNERO.Core.Tactical.Ship.AI.Stances.Aggressive){
					negatedDamageValue += aggressiveDamageNegationChange;
				}else if(shipStock.AIStance == JALNERO.Core.Tactical.Ship.AI.Stances.Defensive){
					negatedDamageValue += defensiveDamageNegationChange;
				}
			}

			return negatedDamageValue;
		}
		/// <summary>
		/// Stance factors: the damage and speed values multiply a result, and the negation values
		/// are added to one.
		/// </summary>
		private float aggressiveDamageChange = 1.2f;
		private float aggressiveSpeedChange = 0.7f;
		private float aggressiveDamageNegationChange = -0.3f;

		private float defensiveDamageChange = 0.8f;
		private float defensiveSpeedChange = 1.4f;
		private float defensiveDamageNegationChange = 0.2f;

		/// <summary>
		/// Stance factor times the timed total's damageBuff, then each Unset-trigger module and the
		/// veterancy effect add their excess over 1. E.g. Aggressive 1.2 times a timed 1.0, one
		/// module at 1.1 and veterancy at 1.05 give 1.2 + 0.1 + 0.05 = 1.35.
		/// </summary>
		public float getDamageBuff(){
			if (damageBuff != -1) { return damageBuff; } //Cache shortcut

			if (shipStock.AIStance == JALNERO.Core.Tactical.Ship.AI.Stances.Balanced) {
				damageBuff = 1;
			}else if(shipStock.AIStance == JALNERO.Core.Tactical.Ship.AI.Stances.Aggressive){
				damageBuff = aggressiveDamageChange;
			}else if(shipStock.AIStance == JALNERO.Core.Tactical.Ship.AI.Stances.Defensive){
				damageBuff = defensiveDamageChange;
			}
			damageBuff = damageBuff * temporaryBuffTotal.damageBuff;
			for (int idx = 0; idx < modules.Length; idx++) {
				if (modules [idx].moduleData != null && (int)modules [idx].moduleData.trigger == (int)JALNERO.Core.Data.ModuleData.Trigger.Unset) {
					damageBuff += modules [idx].moduleData.ability.effect.damageBuff - 1;
				}
			}
			damageBuff += shipStock.veterancyData.effect.damageBuff - 1;	//Add veterancy data

			return damageBuff;
		}		
		/// <summary>
		/// Same additive scheme with no stance term: the timed total plus each module's and the
		/// veterancy value's excess over 1.
		/// </summary>
		public float getAccuracyBuff(){
			if (accuracyBuff != -1) { return accuracyBuff; } //Cache shortcut

			accuracyBuff = temporaryBuffTotal.accuracyBuff;
			for (int idx = 0; idx < modules.Length; idx++) {
				if (modules [idx].moduleData != null && (int)modules [idx].moduleData.trigger == (int)JALNERO.Core.Data.ModuleData.Trigger.Unset) {
					accuracyBuff += modules [idx].moduleData.ability.effect.accuracyBuff - 1;
				}
			}
			accuracyBuff += shipStock.veterancyData.effect.accuracyBuff - 1;	//Add veterancy data

			return accuracyBuff;
		}
		/// <summary>
		/// Stance factor times the timed total, plus each module's excess over 1, with no veterancy
		/// term. E.g. Defensive 1.4 times 1.0 with one module at 1.2 gives 1.6.
		/// </summary>
		public float getMaxSpeedBuff(){ 
			if (maxSpeedBuff != -1) { return maxSpeedBuff; } //Cache shortcut
			if (shipStock.AIStance == JALNERO.Core.Tactical.Ship.AI.Stances.Balanced) {
				maxSpeedBuff = 1;
			}else if(shipStock.AIStance == JALNERO.Core.Tactical.Ship.AI.Stances.Aggressive){
				maxSpeedBuff = aggressiveSpeedChange;
			}else if(shipStock.AIStance == JALNERO.Core.Tactical.Ship.AI.Stances.Defensive){
				maxSpeedBuff = defensiveSpeedChange;
			}

			maxSpeedBuff = maxSpeedBuff * temporaryBuffTotal.maxSpeedBuff;
			for (int idx = 0; idx < modules.Length; idx++) {
				if (modules [idx].moduleData != null && (int)modules [idx].moduleData.trigger == (int)JALNERO.Core.Data.ModuleData.Trigger.Unset) {
					maxSpeedBuff += modules [idx].moduleData.ability.effect.maxSpeedBuff - 1;
				}
			}

			return maxSpeedBuff;
		}
		/// <summary>
		/// Timed total plus module excesses only; neither stance nor veterancy applies.
		/// </summary>
		public float getMaxTurnSpeedBuff(){ 
			if (maxTurnSpeedBuff != -1) { return maxTurnSpeedBuff; } //Cache shortcut

			maxTurnSpeedBuff = temporaryBuffTotal.maxTurnSpeedBuff;
			for (int idx = 0; idx < modules.Length; idx++) {
				if (modules [idx].moduleData != null && (int)modules [idx].moduleData.trigger == (int)JALNERO.Core.Data.ModuleData.Trigger.Unset) {
					maxTurnSpeedBuff += modules [idx].moduleData.ability.effect.maxTurnSpeedBuff - 1;
				}
			}

			return maxTurnSpeedBuff;
		}
		
		/// <summary>
		/// Timed total, then module and veterancy excesses over 1, as for accuracy.
		/// </summary>
		public float getReloadTimeBuff(){
			if (reloadRateBuff != -1) { return reloadRateBuff; } //Cache shortcut

			reloadRateBuff = temporaryBuffTotal.reloadTimeBuff;
			for (int idx = 0; idx < modules.Length; idx++) {
				if (modules [idx].moduleData != null && (int)modules [idx].moduleData.trigger == (int)JALNERO.Core.Data.ModuleData.Trigger.Unset) {
					reloadRateBuff += modules [idx].moduleData.ability.effect.reloadTimeBuff - 1;
				}
			}
			reloadRateBuff += shipStock.veterancyData.effect.reloadTimeBuff - 1;	//Add veterancy data

			return reloadRateBuff;
		}

		/// <summary>
		/// Same scheme as reload time, using rateOfFireBuff.
		/// </summary>
		public float getFireRateBuff(){
			if(fireRateBuff != -1){ return fireRateBuff; } //Cache shortcut

			fireRateBuff = temporaryBuffTotal.rateOfFireBuff;
			for(int idx = 0; idx < modules.Length; idx++){
				if(modules[idx].moduleData != null && modules[idx].moduleData.trigger == JALNERO.Core.Data.ModuleData.Trigger.Unset){
					fireRateBuff += modules[idx].moduleData.ability.effect.rateOfFireBuff - 1;
				}
			}
			fireRateBuff += shipStock.veterancyData.effect.rateOfFireBuff - 1;	//Add veterancy data
			return fireRateBuff;
		}
		
		/// <summary>
		/// Additive percentages from 0, with no timed or veterancy part. getMagazine turns the sum
		/// into a multiplier; e.g. modules at 0.1 and 0.15 give 1.25.
		/// </summary>
		public float getMagazineBuff(){
			if(magazineBuff != -1){ return magazineBuff; } //Cache shortcut

			magazineBuff = 0;
			for(int idx = 0; idx < modules.Length; idx++){
				if(modules[idx].moduleData != null && modules[idx].moduleData.trigger == JALNERO.Core.Data.ModuleData.Trigger.Unset){
					magazineBuff += modules[idx].moduleData.ability.effect.magazineBuffPercent;
				}
			}
			return magazineBuff;
		}

		public float getMagazine(){
			return 1f + getMagazineBuff();
		}
		

		/// <summary>
		/// Sums absolute points rather than percentages, and getAmmoStorage returns this sum
		/// unchanged.
		/// </summary>
		public float getAmmoStorageBuff(){
			if(ammoStorageBuff != -1){
				return ammoStorageBuff;
			}
			
			ammoStorageBuff = 0;
			for(int idx = 0; idx < modules.Length; idx++){
				if(modules[idx].moduleData != null && modules[idx].moduleData.trigger == JALNERO.Core.Data.ModuleData.Trigger.Unset){
					ammoStorageBuff += modules[idx].moduleData.ability.effect.ammoStorageBuffPoints;
				}
			}
			return ammoStorageBuff;
		}
		
		public float getAmmoStorage(){
			return getAmmoStorageBuff();
		}
		
		
		/// <summary>
		/// Percentage sum from 0, taken from modules only.
		/// </summary>
		public float getCapacitorBuff(){
			if(capacitorBuff != -1){return capacitorBuff; } //Cache shortcut 
			
			capacitorBuff = 0;
			for(int idx = 0; idx < modules.Length; idx++){
				if(modules[idx].moduleData != null && modules[idx].moduleData.trigger == JALNERO.Core.Data.ModuleData.Trigger.Unset){
					capacitorBuff += modules[idx].moduleData.ability.effect.capacitorBuffPercent;
				}
			}
			return capacitorBuff;
		}

		/// <summary>
		/// Summed in decimal: the timed hullBuff plus module and veterancy excesses over 1. E.g.
		/// 1.0 + 0.1 + 0.05 = 1.15, so getMaxHull turns a base hull of 1000 into 1150 after
		/// rounding. The level-scaled buff from getHullBuffFromLevel is not part of this.
		/// </summary>
		public float getMaxHullBuff(){
			if(maxHullBuff != -1){return maxHullBuff;}
			decimal modsMaxHullBuff = temporaryBuffTotal.hullBuff;
			modsMaxHullBuff += (decimal)getHullBuffFromModules();
			modsMaxHullBuff += shipStock.veterancyData.effect.hullBuff - 1;

			maxHullBuff = (float)modsMaxHullBuff;
			return maxHullBuff;
		}
		/// <summary>
		/// Uncached, so each call walks the module array again.
		/// </summary>
		public float getHullBuffFromModules(){
			decimal modsMaxHullBuff = 0;
			for(int idx = 0; idx < modules.Length; idx++){
				if(modules[idx].moduleData != null && modules[idx].moduleData.trigger == JALNERO.Core.Data.ModuleData.Trigger.Unset){
					modsMaxHullBuff += modules[idx].moduleData.ability.effect.hullBuff - 1;
				}
			}
			return (float)modsMaxHullBuff;
		}
		public float getHullBuffFromLevel(){
			return shipStock.getScaledHullBuff();
		}
		public float getMaxHull(){
			return Mathf.Round(shipStock.getGameData<ShipData>().hull * getMaxHullBuff());
		}
		
		
		public float getSensorRangeBuff(){
			if(sensorRangeBuff != -1){return sensorRangeBuff; } //Cache shortcut 
			
			sensorRangeBuff = 0;
			for(int idx = 0; idx < modules.Length; idx++){
				if(modules[idx].moduleData != null && modules[idx].moduleData.trigger == JALNERO.Core.Data.ModuleData.Trigger.Unset){
					sensorRangeBuff += modules[idx].moduleData.ability.effect.sensorBuffPercent;
				}
			}
			return sensorRangeBuff;
		}
		/// <summary>
		/// The summed module sensor values are added straight onto the base scan range, not
		/// multiplied.
		/// </summary>
		public float getSensorRange(){
			return (float)shipStock.getGameData<ShipData>().starmapScanRange + getSensorRangeBuff();
		}
		public int getModulePortCount(JALNERO.Core.PortSizes size){
			return cached_modulePortCounts[size];
		}
		public int getModulePortCountTotal(){
			return cached_modulePortCount; }
			/// <summary>
			/// Builds one ModuleController per attached ModuleStock from its game data. With no
			/// ship the array is empty, so every getter loop runs zero times.
			/// </summary>
			public void updateModuleList(){
				if(shipStock != null){
					
					List<JALNERO.Core.GameState.Stock.ModuleStock> moduleStock = shipStock.getAllAttached<JALNERO.Core.GameState.Stock.ModuleStock>().Values.ToList();
					
					JALNERO.Core.Tactical.Ship.ModuleController[] newModules = new JALNERO.Core.Tactical.Ship.ModuleController[moduleStock.Count];
					
					for(int idx = 0; idx < moduleStock.Count; idx++){
						newModules[idx] = new JALNERO.Core.Tactical.Ship.ModuleController(shipStock, moduleStock[idx].getGameData<ModuleData>());
					}
					
					modules = newModules;
					
				}else{
					modules = new JALNERO.Core.Tactical.Ship.ModuleController[0];
				}
			}
			/// <summary>
			/// Takes the attached turret stocks as a list, or an empty list when there is no ship.
			/// </summary>
			public void updateTurretList(){
				if(shipStock != null){
				turrets = shipStock.getAllAttached<JALNERO.Core.GameState.Stock.TurretStock>().Values.ToList();
				}else{
					turrets = new List<TurretStock>();
				}
			}
			
			/// <summary>
			/// A ship gets a list holding one default-constructed Effect; with no ship the list is
			/// empty.
			/// </summary>
			public void updateStaticBuffsList(){
				if(shipStock != null){
		staticBuffs = new List<JALNERO.Core.Data.Effect>();
		JALNERO.Core.Data.Effect fx = new JALNERO.Core.Data.Effect();
		staticBuffs.Add(fx);
	}else{
		staticBuffs = new List<JALNERO.Core.Data.Effect>();
	}
}
	}
}
