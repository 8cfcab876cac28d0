/*
 * Holds a faction's editor-exposed settings, its ally and enemy relationships, and a set of lazily
 * built lookup caches. Relationships are stored as lists of faction-id references. addAlly and
 * addEnemy first clear any existing relationship with the other faction and invalidate both
 * relationship caches. getAllies and getEnemies resolve the references against a caller-supplied
 * faction list and keep the result until a relationship changes. Preferred ships and stations are
 * resolved by prefab name through GameDataGlobal.find on first request and cached after that.
 * getMapColorAlpha derives and caches a translucent map colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Attributes;
using UnityEngine;

namespace JALNERO.Core.Data
{ 
	[JSONOutputSkip(new [] { "prefabName", "tradeCost" })]
	public class Faction : GameData
	{
		public Faction(){}
		
		public Faction(int factionId)
		{
			this.factionId = factionId;
		}

		[ExposeInEditor]
		public bool active = false;
		public int factionId;
		[ExposeInEditor,LocalizedTextField]
		public string name;
		[ExposeInEditor]
		public int priority;
		[ExposeInEditor]
		public bool isAi = false;
		[ExposeInEditor]
		public FactionUniqueType uniqueType;

		[ExposeInEditor]
		public bool includeInStationPrepopulate = false;
		
		[ExposeInEditor]
		public List<FactionReference> enemies = new List<FactionReference>();
		[ExposeInEditor]
		public List<FactionReference> allies = new List<FactionReference>();

		[ExposeInEditor]
		public Color line1 = new Color(0.8f, 0.8f, 0.8f, 1);

		public Color line2 = new Color(0, 0, 0, 1);

		[ExposeInEditor]
		public Color areas = new Color(0.2f, 0.2f, 0.8f, 1);

		[ExposeInEditor]
		public Color mapColor = new Color(0.2f, 0.2f, 0.8f, 1);

		[ExposeInEditor,EditorShowIf("isAi",true)]
		public float aiMovementChance=1.0f;

		[ExposeInEditor,EditorShowIf("isAi",true)]
		public float aiStationBuildChance=1.0f;

		[ExposeInEditor,EditorShowIf("isAi",true)]
		public float aiShipBuildChance=1.0f;

		[ExposeInEditor,EditorShowIf("isAi",true)]
		public float aiCostMultiplier=1.0f;

		[ExposeInEditor]
		public List<ShipDataReference> preferredShipsAndStations=new List<ShipDataReference>();

		[ExposeInEditor]
		public bool countForControl = true;

		// Null means the cache must be rebuilt on the next call; the relationship methods set it
		// back to null.
		private List<Faction> allyLookUp=null;
		private List<Faction> enemyLookUp=null;
		private FactionData factionData;
		private Color mapColorAlphaLookup=new Color(0, 0, 0, 0);
		private List<global::JALNERO.Core.Data.Ship.ShipData> shipLookup;

		private List<JALNERO.Core.Data.Ship.ShipData> shipLookupNoFighters;
		// Scratch field reused by each loop iteration in getPreferredShips; it only holds the last
		// resolved entry.
		private global::JALNERO.Core.Data.Ship.ShipData shipLookupResult;
		private List<global::JALNERO.Core.Data.Ship.ShipData> stationLookup;
		private Data.Ship.ShipData stationLookupResult;

		public void setFactionData(FactionData factionData)
		{
			this.factionData = factionData;
		}

		public void addEnemy(Faction f)
		{
			// Removing first keeps one entry per faction across both lists, so turning an ally
			// into an enemy moves it rather than leaving it in both.
			removeRelationship(f);
			enemies.Add(new FactionReference()
			{
				factionId = f.factionId
			});
			enemyLookUp = null;

		}

		public void addAlly(Faction f)
		{
			removeRelationship(f);
			allies.Add(new FactionReference()
			{
				factionId = f.factionId
			});
			allyLookUp = null;
		}

		public bool hasAlly(int allyId)
		{
			return allies.Count(item => item.factionId == allyId) > 0;
		}
		public bool hasEnemy(int enemyId)
		{
			return enemies.Count(item => item.factionId == enemyId) > 0;
		}



		// Both cached lists are cleared, so neither can still list the faction once it is
		// rebuilt.
		private void removeRelationship(Faction f)
		{
			enemies.RemoveAll(item => item.factionId == f.factionId);
			allies.RemoveAll(item => item.factionId == f.factionId);
			allyLookUp = null;
			enemyLookUp = null;
		}

		// The result follows the order of allFactions, and referenced ids with no matching faction
		// there are left out.
		private void buildAlliesLookup(List<Faction> allFactions)
		{
			allyLookUp = new List<Faction>();
			for (int i = 0; i < allFactions.Count; i++)
			{
				if (allies.Count(item => item.factionId == allFactions[i].factionId) > 0)
					allyLookUp.Add(allFactions[i]);
			}
		}

		private void buildEnemiesLookup(List<Faction> allFactions)
		{
			enemyLookUp = new List<Faction>();
			for (int i = 0; i < allFactions.Count; i++)
			{
				if (enemies.Count(item => item.factionId == allFactions[i].factionId) > 0)
					enemyLookUp.Add(allFactions[i]);
			}
		}

		// The first allFactions list passed builds the cache. Later calls return that cached list
		// whatever list they pass, until a relationship change clears it.
		public List<Faction> getAllies(List<Faction> allFactions)
		{
			if (allyLookUp == null)
				buildAlliesLookup(allFactions);

			return allyLookUp;
		}

		public List<Faction> getEnemies(List<Faction> allFactions)
		{
			if (enemyLookUp == null)
				buildEnemiesLookup(allFactions);

			return enemyLookUp;
		}

		// Builds both ship lists in one pass on first use. Stations are excluded from both lists,
		// and fighters only from the second. The caches are never reset, so later edits to
		// preferredShipsAndStations are not reflected.
		public List<global::JALNERO.Core.Data.Ship.ShipData> getPreferredShips(bool includeFighters=true)
		{
			if (shipLookup == null)
			{
				shipLookup=new ();
				shipLookupNoFighters=new ();
				for (var i=0;i<preferredShipsAndStations.Count;i++)
				{
					shipLookupResult = GameDataGlobal.find<global::JALNERO.Core.Data.Ship.ShipData>(preferredShipsAndStations[i].shipDataPrefabName);
					if (shipLookupResult.weightClass!=WeightClass.Fighter && !shipLookupResult.isStation)
						shipLookupNoFighters.Add(shipLookupResult);
					if (!shipLookupResult.isStation)
						shipLookup.Add(shipLookupResult);
				}
			}
			if (includeFighters)
				return shipLookup;
			return shipLookupNoFighters;
		}

		public List<global::JALNERO.Core.Data.Ship.ShipData> getPreferredStations()
		{
			if (stationLookup == null)
			{
				stationLookup=new ();
				for (var i=0;i<preferredShipsAndStations.Count;i++)
				{
					stationLookupResult = GameDataGlobal.find<Data.Ship.ShipData>(preferredShipsAndStations[i].shipDataPrefabName);
					if (stationLookupResult.isStation)
						stationLookup.Add(stationLookupResult);
				}
			}
			return stationLookup;
		}

		public Color getMapColorAlpha()
		{
			// Alpha 0 marks the cache as empty. The computed alpha is 0.7 - 0.5 * luminance, which
			// stays between 0.2 and 0.7 for channels in 0-1, so it is only computed once. For the
			// default colour (0.2, 0.2, 0.8), luminance is about 0.243 and alpha about 0.578.
			if (mapColorAlphaLookup.a == 0)
			{
				//note,this method assumes a colour range of 0-1 (0-255 range divided by 255 prior to processing)
				var lum=mapColor.r*0.2126f+mapColor.g*0.7152f+mapColor.b*0.0722f;
				mapColorAlphaLookup =
					new Color(mapColor.r, mapColor.g, mapColor.b, 0.7f - lum  * 0.5f);
			}
			return mapColorAlphaLookup;
		}

		
	}
}
