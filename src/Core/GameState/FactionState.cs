/*
 * Holds the per-faction economy that changes during a campaign or mission, keyed by faction id,
 * alongside the faction definitions from the campaign package. Factions is a simple registry that
 * makes each newly added faction an ally of every faction already present. FactionStates stores
 * funds, research, protomatter and AI chances in FactionStateData entries, and fires game events
 * when amounts change unless the caller asks for silence. It computes incomes and upkeep by
 * walking the faction's ships and every star system. Star-system bonuses are read through a cache
 * of strategic effects per faction and system, which is rebuilt in full on import or on any cache
 * miss.
 */
namespace JALNERO.Core.GameState
{ 
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using JALNERO.Core.Data;
	using static JALNERO.Core.Data.GameState.StateData;
	using JALNERO.Core.GameState.Stock;
	using System.Linq;

	[System.Serializable]
	public class Factions
	{

		public State state;
		public List<Faction> list = new List<Faction>();
		public Dictionary<int, Faction> listById = new Dictionary<int, Faction>();

		public Factions(State state)
		{
			this.list = new List<Faction>();
			this.state = state;

		}
		
		/// <summary>
		/// Alliances are made in both directions with each existing faction before the new faction
		/// is stored. A duplicate factionId makes Dictionary.Add throw, after those alliances have
		/// already been added.
		/// </summary>
		public void add(Faction f){
			
			for(int i = 0; i < this.list.Count; i++){
				this.list[i].addAlly(f);
				f.addAlly(this.list[i]);
			}
			
			this.list.Add(f);
			this.listById.Add(f.factionId, f);
		}
	}
	
	/*
		This state tracks variables that can change throughout the course of a campaign or mission, such as player and AI funds.
	
	*/
	[System.Serializable]
    public class FactionStates : IGameState<FactionStateDataCollection>
	{

		public State state;
		public FactionData factionDataCollection;

		public Faction localPlayerFaction;
		public Faction worldFaction;
		public Faction defaultEnemyFaction;
		
		/// <summary>
		/// One entry per faction id. Every accessor indexes this dictionary directly, so an id not
		/// seeded by the constructor or by import throws KeyNotFoundException.
		/// </summary>
		Dictionary<int, FactionStateData> factionStates = new Dictionary<int, FactionStateData>();
		
		/// <summary>
		/// Maps faction id to star system to the combined effects that apply there. It is filled by
		/// updateLocationEffectsCache.
		/// </summary>
		public Dictionary<int, Dictionary<JALNERO.Core.Starmap.StarSystem, StrategicEffect>> factionEffectCache = new Dictionary<int, Dictionary<JALNERO.Core.Starmap.StarSystem, StrategicEffect>>();
		
		public FactionStates(State state)
		{
			this.state = state;
			factionDataCollection = state.campaignPackage.factionData;

			// Seeds a fresh state, with only factionId set, for each faction in the campaign
			// package. Duplicate ids in that data would make Add throw.
			for(int i = 0; i < factionDataCollection.factions.Count; i++)
			{
				factionStates.Add(factionDataCollection.factions[i].factionId, new FactionStateData(){factionId = factionDataCollection.factions[i].factionId});
			}
			
			setShortCuts();
			
		}
		
		/// <summary>
		/// The last faction of Player type becomes the local player, and its first enemy becomes
		/// the default enemy. If that faction has no enemies, defaultEnemyFaction keeps its
		/// previous value. worldFaction likewise takes the last WorldFaction match.
		/// </summary>
		public void setShortCuts()
		{
			for(int i = 0; i < factionDataCollection.factions.Count; i++)
			{
				if(factionDataCollection.factions[i].uniqueType == FactionUniqueType.Player)
				{
					localPlayerFaction = factionDataCollection.factions[i];
					if(factionDataCollection.getEnemies(factionDataCollection.factions[i]).Count > 0)
					{
						defaultEnemyFaction = factionDataCollection.getEnemies(factionDataCollection.factions[i]).First();
					}
				}
				if(factionDataCollection.factions[i].uniqueType == FactionUniqueType.WorldFaction) {
					worldFaction = factionDataCollection.factions[i];
				}
			}
		}

		public int getFunds(int factionId){

			return this.factionStates[factionId].funds;

		}

		/// <summary>
		/// Sets the amount without clamping. Unless silent is set, the funds-changed event is
		/// raised with the faction definition from factionData.
		/// </summary>
		public void setFunds(int factionId, int newFunds, bool silent = false){
			this.factionStates[factionId].funds = newFunds;
			
			if(!silent) {
				Service<JALNERO.Core.Events.GameEvents>.GetInstance().FireFundsChange(
					factionDataCollection.getById(factionId)
				);
			}
		}

		public void addToFunds(int factionId, int change, bool silent = false){

			if(change > 0)
			{
				Debug.Log("FUNDS ADD:" + change);
			}

			// Example: funds of 100 with a change of -250 end at 0, not -150. The research and
			// protomatter adders do not clamp.
			this.factionStates[factionId].funds += change;
			if(this.factionStates[factionId].funds < 0) {
				this.factionStates[factionId].funds = 0;
			}
			if(!silent) {
				Service<JALNERO.Core.Events.GameEvents>.GetInstance().FireFundsChange(
					factionDataCollection.getById(factionId)
				);
			}
		}
		
		public int getResearch(int factionId){

			return this.factionStates[factionId].research;

		}
		
		
		public void setResearch(int factionId, int newResearch, bool silent = false){
			this.factionStates[factionId].research = newResearch;
			if(!silent) {
				Service<JALNERO.Core.Events.GameEvents>.GetInstance().FireResearchChange(
					factionDataCollection.getById(factionId)
				);
			}
		}
		
		public void addToResearch(int factionId, int change, bool silent = false){
			this.factionStates[factionId].research += change;
			if(!silent) {
				Service<JALNERO.Core.Events.GameEvents>.GetInstance().FireResearchChange(
					factionDataCollection.getById(factionId)
				);
			}
		}
		
		
		
		public int getProtomatter(int factionId){

			return this.factionStates[factionId].protomatter;
		}
		
		public void setProtomatter(int factionId, int newCrew, bool silent = false){

			this.factionStates[factionId].protomatter = newCrew;
			if(!silent) {
				Service<JALNERO.Core.Events.GameEvents>.GetInstance().FireProtomatterChange(
					factionDataCollection.getById(factionId)
				);
			}
		}
		
		
		
		public float getAiMovementChance(int factionId){

			return this.factionStates[factionId].aiMovementChance;
		}
		
		/// <summary>
		/// When relative is set, newChance is added to the current value. Either way the result is
		/// clamped to 0..1; for example, 0.8 plus 0.5 stores 1.
		/// </summary>
		public void setAiMovementChance(int factionId, float newChance, bool relative){

			if(!relative) {
				this.factionStates[factionId].aiMovementChance = Mathf.Clamp01(newChance);
			} else {
				this.factionStates[factionId].aiMovementChance = Mathf.Clamp01(this.factionStates[factionId].aiMovementChance + newChance);
			}
		}

		/// <summary>
		/// The game-options modifier is applied only when reading, so the returned value can exceed
		/// 1; for example, 0.6 with a modifier of 2 gives 1.2.
		/// </summary>
		public float getAiStationBuildChance(int factionId, bool includeModifier = true){
			if (includeModifier)
			{
				return this.factionStates[factionId].aiStationBuildChance * state.gameOptions.enemyStationBuildModifier;
			}
			return this.factionStates[factionId].aiStationBuildChance;
		}
		
		public void setAiStationBuildChance(int factionId, float newChance, bool relative){
			
			if(!relative) {
				this.factionStates[factionId].aiStationBuildChance = Mathf.Clamp01(newChance);
			} else {
				this.factionStates[factionId].aiStationBuildChance = Mathf.Clamp01(this.factionStates[factionId].aiStationBuildChance + newChance);
			}
		}

		/// <summary>
		/// Works the same way as the station chance, but is scaled by enemyBuildModifier.
		/// </summary>
		public float getAiShipBuildChance(int factionId, bool includeModifier = true){
			if (includeModifier)
			{
				return this.factionStates[factionId].aiShipBuildChance * state.gameOptions.enemyBuildModifier;
			}
			return this.factionStates[factionId].aiShipBuildChance;
		}
		
		public void setAiShipBuildChance(int factionId, float newChance, bool relative){
			
			if(!relative) {
				this.factionStates[factionId].aiShipBuildChance = Mathf.Clamp01(newChance);
			} else {
				this.factionStates[factionId].aiShipBuildChance = Mathf.Clamp01(this.factionStates[factionId].aiShipBuildChance + newChance);
			}
		}
		
		public void addToProtomatter(int factionId, int change, bool silent = false){

			this.factionStates[factionId].protomatter += change;
			if(!silent) {
				Service<JALNERO.Core.Events.GameEvents>.GetInstance().FireProtomatterChange(
					factionDataCollection.getById(factionId)
				);
			}
		}
		
		/// <summary>
		/// Sums upkeepResourceCost over every ship the search returns, split by whether its data
		/// marks it as a station. The locations field stays at 0.
		/// </summary>
		public ResourceInfo getUpkeepResourceCost(Faction f){
			
			ResourceInfo resources = new ResourceInfo();
			
			ShipStockSearch search = new ShipStockSearch();
			search.setFaction(new List<Faction>{f});
			search.setStatus(new List<StockItemStatus>());
			
			IList<ShipStock> ships = ShipStock.getStock(search);
			
			JALNERO.Core.Data.Ship.ShipData shipData;
			int resource = 0;
			
			for(int i = 0; i < ships.Count; i++){
				
				shipData = ((ShipStock)ships[i]).getGameData<JALNERO.Core.Data.Ship.ShipData>();
				resource = shipData.upkeepResourceCost;

					if (shipData.isStation)
					{
						resources.stations += resource;
					}
					else
					{
						resources.ships += resource;
					}
					resources.total += resource;
				}

			return resources;
		}

		/// <summary>
		/// Applies one round of extraction. Each ship of the faction removes its extraction amount
		/// from its own system, raised by that system's production buff percent. Then every star
		/// system extracts its own effect amount for this faction.
		/// </summary>
		public void ExtractResources(Faction f)
		{
			ShipStockSearch search = new ShipStockSearch();
			search.setFaction(new List<Faction>{f});
			search.setStatus(new List<StockItemStatus>());

			IList<ShipStock> ships = ShipStock.getStock(search);
			int resource = 0;

			for(int i = 0; i < ships.Count; i++)
			{
				if (((ShipStock)ships[i]).getFaction() == f)
				{
					if (((ShipStock)ships[i]).getLocation() == null)
					{
						Debug.LogError("Null location for ship/station: " + ((ShipStock)ships[i]).getFaction().name + " " + ((ShipStock)ships[i]).getGameData<JALNERO.Core.Data.Ship.ShipData>().getDisplayName());
					}

					// Example: an extraction of 40 in a system with a 25 percent buff gives
					// floor(40 * 1.25) = 50.
					resource = Mathf.FloorToInt(((ShipStock)ships[i]).GetResourceExtraction()*(1 + getLocationEffect(f,((ShipStock)ships[i]).getLocation()).resourceProductionBuff*.01f));
					((ShipStock)ships[i]).getLocation().ExtractResources(resource);
				}
			}

			// Runs over every star system, not only those holding this faction's stations. A
			// system without one uses a StrategicEffect with no location effects added.
			for (int i = 0; i < state.starMap.starSystems.Count; i++)
			{
				resource = Mathf.FloorToInt(getLocationEffect(f, state.starMap.starSystems[i]).resourceExtract*(1+getLocationEffect(f,state.starMap.starSystems[i]).resourceProductionBuff*.01f));
				state.starMap.starSystems[i].ExtractResources(resource);
			}
		}
		
		/// <summary>
		/// Forecasts income without changing anything. Ships and stations count their bonus plus
		/// their extraction, and systems count resourceBonus plus resourceExtract. Each is scaled
		/// by its production buff and floored per item before summing.
		/// </summary>
		public ResourceInfo getIncomingResources(Faction f){
			
			ResourceInfo resources = new ResourceInfo();
			
			ShipStockSearch search = new ShipStockSearch();
			search.setFaction(new List<Faction>{f});
			search.setStatus(new List<StockItemStatus>());
			
			IList<ShipStock> ships = ShipStock.getStock(search);
			
			int resource = 0;
			
			for(int i = 0; i < ships.Count; i++){
					if (((ShipStock)ships[i]).getFaction() == f)
					{
						if (((ShipStock)ships[i]).getLocation() == null)
						{
							Debug.LogError("Null location for ship/station: " + ((ShipStock)ships[i]).getFaction().name + " " + ((ShipStock)ships[i]).getGameData<JALNERO.Core.Data.Ship.ShipData>().getDisplayName());
						}

						// Example: a bonus of 10 and an extraction of 30 with a 50 percent buff
						// give floor(40 * 1.5) = 60.
						resource = Mathf.FloorToInt((((ShipStock)ships[i]).getResourceBonus()+((ShipStock)ships[i]).GetResourceExtraction())*(1+getLocationEffect(f,((ShipStock)ships[i]).getLocation()).resourceProductionBuff*.01f));
						if(((ShipStock)ships[i]).getGameData<JALNERO.Core.Data.Ship.ShipData>().isStation)
						{
							resources.stations+=resource;
						}
						else
						{
							resources.ships+=resource;
						}
					}
			}
			for (int i = 0; i < state.starMap.starSystems.Count; i++)
			{
				resources.locations+=Mathf.FloorToInt((getLocationEffect(f,state.starMap.starSystems[i]).resourceBonus+getLocationEffect(f,state.starMap.starSystems[i]).resourceExtract)*(1+getLocationEffect(f,state.starMap.starSystems[i]).resourceProductionBuff*.01f));
			}
			// total is recomputed from the three parts rather than accumulated as the loops run.
			resources.total = resources.ships+resources.stations+resources.locations;
			return resources;
		}
		/// <summary>
		/// Follows the same pattern as getIncomingResources, but for research. It uses each ship's
		/// research bonus and each system's researchBonus, each scaled by researchProductionBuff
		/// and floored separately.
		/// </summary>
		public int getIncomingResearch(Faction f){
			
			int research = 0;
			
			ShipStockSearch search = new ShipStockSearch();
			search.setFaction(new List<Faction>{f});
			search.setStatus(new List<StockItemStatus>());
			
			IList<ShipStock> ships = ShipStock.getStock(search);
			
			for(int i = 0; i < ships.Count; i++){
				if (((ShipStock)ships[i]).getFaction() == f)
				{
					if (((ShipStock)ships[i]).getLocation() == null)
					{
						Debug.LogError("Null location for ship/station: " + ((ShipStock)ships[i]).getFaction().name + " " + ((ShipStock)ships[i]).getGameData<JALNERO.Core.Data.Ship.ShipData>().getDisplayName());
					}

					research += Mathf.FloorToInt(((ShipStock)ships[i]).getResearchBonus()*(1+getLocationEffect(f,((ShipStock)ships[i]).getLocation()).researchProductionBuff*.01f));
				}
			}
			for (int i = 0; i < state.starMap.starSystems.Count; i++)
			{
				research += Mathf.FloorToInt(getLocationEffect(f,state.starMap.starSystems[i]).researchBonus*(1+getLocationEffect(f,state.starMap.starSystems[i]).researchProductionBuff*.01f));
			}
			return research;
		}
		
		/// <summary>
		/// Sums upkeepProtomatterCost over the search results. Unlike the income methods, it does
		/// not recheck the owning faction.
		/// </summary>
		public int getUpkeepProtomatterCost(Faction f){
			
			ShipStockSearch search = new ShipStockSearch();
			search.setFaction(new List<Faction>{f});
			search.setStatus(new List<StockItemStatus>());
			
			IList<ShipStock> ships = ShipStock.getStock(search);
			
			int protomatter = 0;
			
			for(int i = 0; i < ships.Count; i++){
				protomatter += ((ShipStock)ships[i]).getGameData<JALNERO.Core.Data.Ship.ShipData>().upkeepProtomatterCost;
			}

			return protomatter;
		}
		
		/// <summary>
		/// Protomatter income, built the same way as research income but from protomatter bonuses
		/// and protomatterProductionBuff.
		/// </summary>
		public int getIncomingProtomatter(Faction f){
			
			int protomatter = 0;

			
			ShipStockSearch search = new ShipStockSearch();
			search.setFaction(new List<Faction>{f});
			search.setStatus(new List<StockItemStatus>());
			
			IList<ShipStock> ships = ShipStock.getStock(search);
			
			for(int i = 0; i < ships.Count; i++){
				if (((ShipStock)ships[i]).getFaction() == f)
				{
					if (((ShipStock)ships[i]).getLocation() == null)
					{
						Debug.LogError("Null location for ship/station: " + ((ShipStock)ships[i]).getFaction().name + " " + ((ShipStock)ships[i]).getGameData<JALNERO.Core.Data.Ship.ShipData>().getDisplayName());
					}

					protomatter += Mathf.FloorToInt(((ShipStock)ships[i]).getProtomatterBonus()*(1+getLocationEffect(f,((ShipStock)ships[i]).getLocation()).protomatterProductionBuff*.01f));
				}
			}
			for (int i = 0; i < state.starMap.starSystems.Count; i++)
			{
				protomatter += Mathf.FloorToInt(getLocationEffect(f,state.starMap.starSystems[i]).protomatterBonus*(1+getLocationEffect(f,state.starMap.starSystems[i]).protomatterProductionBuff*.01f));
			}
			return protomatter;
		}
		
		
		/// <summary>
		/// Each exported entry is a new FactionStateData parsed from the live entry's JSON, so the
		/// returned collection does not hand out the live objects.
		/// </summary>
		public FactionStateDataCollection exportStateData(){
			
			FactionStateDataCollection col = new FactionStateDataCollection();
			
			col.factionStateData = new List<FactionStateData>();
			
			foreach(KeyValuePair<int, FactionStateData> pair in this.factionStates){
				
				FactionStateData factionState = new FactionStateData();
				factionState.parse(pair.Value.getJSONObject(false)[0][0]);

				col.factionStateData.Add(factionState);
			}

			return col;
		}

		/// <summary>
		/// Replaces all state with the given entries as they are, then rebuilds the effect cache.
		/// Duplicate faction ids make Add throw partway through the loop.
		/// </summary>
		public void importStateData(FactionStateDataCollection data)
		{
			this.factionStates.Clear();
			for(int i = 0; i < data.factionStateData.Count; i++)
			{
				this.factionStates.Add(data.factionStateData[i].factionId, data.factionStateData[i]);
			}
			this.updateLocationEffectsCache();
		}

		/// <summary>
		/// A missing faction or system triggers a rebuild of the whole cache. If the pair is still
		/// absent afterwards, for example for a faction not in factionData, the final lookup throws
		/// KeyNotFoundException.
		/// </summary>
		public StrategicEffect getLocationEffect(Faction f, JALNERO.Core.Starmap.StarSystem location)
		{
			if(!factionEffectCache.ContainsKey(f.factionId) || !factionEffectCache[f.factionId].ContainsKey(location))
			{
				updateLocationEffectsCache();
			}

			return factionEffectCache[f.factionId][location];
		}
		
		/// <summary>
		/// Rebuilds from scratch, so the cache reflects stations as they stand when this is called.
		/// </summary>
		public void updateLocationEffectsCache()
		{
			factionEffectCache.Clear();
			JALNERO.Core.GameState.Stock.ShipStock station;

			Dictionary<JALNERO.Core.Starmap.StarSystem, StrategicEffect> tempCache;

			for(int i = 0; i < factionDataCollection.factions.Count; i++)
			{
				tempCache = new Dictionary<JALNERO.Core.Starmap.StarSystem, StrategicEffect>();
				for (int j= 0; j < state.starMap.starSystems.Count; j++)
				{
					station = state.starMap.starSystems[j].GetStation(factionDataCollection.factions[i], false);

					// Every system gets an entry even without a station, so lookups for any listed
					// faction and any system on the map succeed.
					tempCache.Add(state.starMap.starSystems[j], new StrategicEffect());
					if (station != null)
					{
						for (int k = 0; k < state.starMap.starSystems[j].locationEffects.Count; k++)
						{
							// An effect applies when it names no required stations, or when its
							// list contains the prefab name of this faction's station in that
							// system.
							if (state.starMap.starSystems[j].locationEffects[k].requiredStations.Count == 0 || state.starMap.starSystems[j].locationEffects[k].requiredStations.Contains(station.getGameData<JALNERO.Core.Data.Ship.ShipData>().prefabName))
							{
								tempCache[state.starMap.starSystems[j]].Add(state.starMap.starSystems[j].locationEffects[k].strategicEffect);
							}
						}
					}



				}
				factionEffectCache.Add(factionDataCollection.factions[i].factionId, tempCache);
			}
		}

		/// <summary>
		/// Saves a faction's default hangar launch mode.
		/// </summary>
		public void SetDefaultHangarLaunchMode(int factionId, JALNERO.Core.DFScript.Missions.HangarLaunchMode hlm)
		{
			// An unknown faction id throws KeyNotFoundException, as with the other accessors.
			this.factionStates[factionId].defaultHangarLaunchMode = hlm;
		}
		/// <summary>
		/// Retrieves a faction's default hangar launch mode.
		/// </summary>
		public JALNERO.Core.DFScript.Missions.HangarLaunchMode GetDefaultHangarLaunchMode(int factionId)
		{
			return this.factionStates[factionId].defaultHangarLaunchMode;
		}
	}
}
