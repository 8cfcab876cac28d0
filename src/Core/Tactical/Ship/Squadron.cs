namespace JALNERO.Core.Tactical.Ship {
	using JALNERO.Core.Data.Ship;
	using JALNERO.Core.GameState;
	using JALNERO.Core.GameState.Stock;
	using JALNERO.Core.Supervisor;
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class Squadron {
		public enum State { Docked, Launched, Any }
		public List<ShipStock> members=new List<ShipStock>();
		public ShipStock leader;

		/// <summary>
		/// Static registry of every squadron, since the constructor registers itself; cleared only
		/// by init().
		/// </summary>
		public static List<Squadron> list = new List<Squadron>();
		/// <summary>
		/// Global membership list that stops a ship joining two squadrons at once.
		/// </summary>
		public static List<ShipStock> shipsInSquadrons = new List<ShipStock>();

		public bool underConstruction;
		public bool underRepair;
		public float maxHull;
		private string refName="";

		public Squadron() {
			list.Add(this);
		}

		public static void init() {
			//destroyed ships will be removed when the hangars are destroyed (base tactical stock manager reset)
			list.Clear();
			shipsInSquadrons.Clear();
		}

		public static Squadron findByRefName(string refName) {
			for(int i = 0; i < list.Count; i++) {
				if(list[i].getRefName() == refName) {
					return list[i];
				}
			}
			return null;
		}

		public string getRefName() {
			// A GUID is generated lazily on first read, after which setRefName will refuse to
			// overwrite it.
			if(refName == "") {
				refName = Guid.NewGuid().ToString();
			}
			return refName;
		}

		public string setRefName(string newRefName) {
			if(refName == "") {
				refName = newRefName;
			} else {
				Debug.LogError("Attempt to set initial refName of squadron more than once");
			}

			return refName;
		}

		//add an existing ship into the squadron record
		public void addShip(ShipStock shipStock) {
			if(!shipsInSquadrons.Contains(shipStock)) {
				members.Add(shipStock);
				shipsInSquadrons.Add(shipStock);
				shipStock.squadron=this;
				// The first ship added becomes leader, and max hull is always derived from the
				// leader.
				if(members.Count==1) {
					leader=shipStock;
				}
				calculateMaxHull();
			} else {
				Debug.LogError("Tried to add a ship to a squadron twice");
			}
		}

		//build a whole new ship, add it to the squadron
		public ShipStock buildShip() {
			// New ships copy the leader's prefab, faction, location and experience, so a leader
			// must exist.
			ShipStock newShip = new ShipStock(leader.getGameData<ShipData>().prefabName,leader.getFaction(),leader.getLocation(),Service<SupervisorService>.GetInstance().match.state,"",false);
			newShip.setStatus(StockItemStatus.Docked);
			newShip.arrivedFrom=null;	// a fresh ship, don't show arrival hypertravel
			newShip.AddXp(leader.GetXp());
			addShip(newShip);
			return newShip;
		}

		//Calculate all the hull values from the hanger. The hanger has the actual hull damage (maxHull-current) assigned. By adding
		//up across the whole squadron, we can see the actual total hull of the squadron
		public float getHull() {
			float val=0;
			for(int i=0;i<members.Count;i++) {
				val+=members[i].getHull();
			}
			return val;
		}

		public float getMaxHull() {
			return maxHull;
		}

		public void calculateMaxHull() {
			// Max hull is the leader's hull times the design squadron size, e.g. 100 times 4 gives
			// 400, even while fewer members exist.
			maxHull=leader.getMaxHull()*leader.getGameData<ShipData>().squadronSize;
		}

		public void removeShip(ShipStock shipStock) {
			members.Remove(shipStock);

			shipStock.squadron=null;

			// An empty squadron removes itself from the static list, and leaving it listed would
			// leave an orphan.
			if(members.Count == 0) {
				leader = null;
				list.Remove(this);
			} else if(leader==shipStock) {
				leader=getNewLeader();
				calculateMaxHull();
			}
			shipsInSquadrons.Remove(shipStock);
		}

		public void takeLeadIfRequired(ShipStock potentialLeader) {
			// Leadership only transfers while the current leader is docked, so a launched leader
			// keeps command.
			if(potentialLeader.squadron.leader != potentialLeader && potentialLeader.squadron.leader.getStatus()==StockItemStatus.Docked) {
				potentialLeader.squadron.leader=potentialLeader;
			}
		}
		
		public void relinquishLeadIfRequired(ShipStock shipStock) {
			if(shipStock.squadron.leader==shipStock && (shipStock).getStatus()==StockItemStatus.Docked) {
				for(int i=0;i<members.Count;i++) {
					if(members[i].getStatus() == StockItemStatus.Docked) {
						// Each docked member is assigned in turn, so the last docked member in
						// order ends up leader.
						members[i].squadron.leader = members[i];
					}
				}
			}
		}
		
		public ShipStock getNewLeader() {
			if(isDocked()) {
				// When everyone is docked the first remaining member leads, with no further
				// checks.
				return members[0];
			} else {
				for(int i = 0; i < members.Count; i++) {
					if(members[i].getStatus() == StockItemStatus.Docked) {
						return members[i];
					}
				}
				// A fully launched squadron has no docked member: a surviving member takes the lead.
				if(members.Count > 0) {
					return members[0];
				}
			}

			Debug.LogError("Could not find replacement squadron leader!");
			return null;
		}

		public static Squadron findSquadron(ShipStock shipStock) {
			for(int i=0; i<Squadron.list.Count; i++) {
				if(Squadron.list[i].members.Contains(shipStock)) {
					return Squadron.list[i];
				}
			}
			return null;
		}

		public static List<ShipStock> getLeaders(List<ShipStock> ships,State state = State.Any) {
			List<ShipStock> leaders = new List<ShipStock>();
			int notLeaders = 0;
			int foundLeaders = 0;

			for(int i=0; i<ships.Count; i++) {
				if(state == State.Any && ships[i].squadron!=null) {
					notLeaders++;
				}
				
				if(ships[i].squadron != null && ships[i].squadron.leader == ships[i]) {
					// The && binds tighter than ||, so each state check pairs only with its own
					// docked or launched test.
					if(state == State.Any || state == State.Docked && ships[i].squadron.isDocked() || state == State.Launched && ships[i].squadron.isLaunched()) {
						foundLeaders++;
						leaders.Add(ships[i]);
					}
				}
			}
			
			return leaders;
		}

		public bool isDocked() {
			for(int i = 0; i < members.Count; i++) {
				if(members[i].getStatus() != StockItemStatus.Docked) {
					return false;
				}
			}
			return true;
		}

		public bool isLaunched() {
			// An empty squadron counts as docked but never as launched.
			if(members.Count == 0)
				return false;

			for(int i = 0; i < members.Count; i++) {
				if(members[i].getStatus() == StockItemStatus.Docked) {
					return false;
				}
			}
			return true;
		}

		//This is used when "activating" or creating stocks from just the hanger item
		public static void createAndPopulateSquadrons(OperationsControl ops) {
			List<ShipStock> newSquadronShips = new List<ShipStock>();
			// Snapshot taken before hangar changes, because hangarGroupDocked is cleared and
			// rebuilt below.
			List<ShipStock> orgSquadrons = new List<ShipStock>(ops.hangar.hangarGroupDocked);

			int count = orgSquadrons.Count;
			for(int i = 0; i < count; i++) {
				//A monad doesn't actually exist in a Hangar, the DatabaseShip is it's hanger/stock representation, but all other ships are actually physical so we need to call buildShip()
				//to create those ships
				Squadron newSquadron = new Squadron();
				newSquadron.addShip(ops.hangar.hangarGroupDocked[i]);

				// squadronSize - 1 new ships are built, since the hangar ship is already one
				// member.
				for(int j=0;j<ops.hangar.hangarGroupDocked[i].getGameData<ShipData>().squadronSize-1;j++) {
					ShipStock newShip = newSquadron.buildShip();
					newShip.setDemoItem(ops.databaseShip.shipStock.isDemoItem());
					newSquadronShips.Add(newShip);
				}
			}

			//put in the hanger, otherwise the loop above would have added two extra docked squadrons
			for(int i = 0; i < newSquadronShips.Count; i++) {
				ops.hangar.addShipToHangar(newSquadronShips[i]);
			}

			//fix hanger group list
			ops.hangar.hangarGroupDocked.Clear();
			
			//finally, re-add original docked squadrons to the hangar
			for(int i = 0; i < orgSquadrons.Count; i++) {
				for(int j = 0; j < orgSquadrons[i].squadron.members.Count; j++) {
					ops.hangar.addShipToHangar(orgSquadrons[i].squadron.members[j]);
				}
			}
		}

		//This is used when "deactivating" or "dehydrating" a ship. In general, the hangars don't need to deactivate their docked ships since they are
		//just stock items at that point.
		public static void deactivateDockedSquadrons(OperationsControl ops) {
			List<Squadron> squadrons = getSquadrons(ops.hangar.hangarGroupDocked);
			for(int i = 0; i < squadrons.Count; i++) {
				squadrons[i].deleteSquadronDockedShips();
			}
		}

		//Returns all the squadrons in a given list of ships, whether docked or launched.
		public static List<Squadron> getSquadrons(List<ShipStock> ships) {
			List<Squadron> allFoundSquadrons = new List<Squadron>();
			
			for(int i = 0; i < ships.Count; i++) {
				// A null squadron is collected once too, so callers may receive a null entry.
				if(!allFoundSquadrons.Contains(ships[i].squadron)) {
					allFoundSquadrons.Add(ships[i].squadron);
				}
			}
			
			return allFoundSquadrons;
		}

		public void deleteSquadronDockedShips() {
			// Docked members are gathered first because destroy() may remove them from members
			// during iteration.
			List<ShipStock> membersToRemove = new List<ShipStock>();
			for(int i=0; i<members.Count; i++) {
				if(members[i].getStatus()==StockItemStatus.Docked) {
					membersToRemove.Add(members[i]);
				}
			}
			
			for(int i=0; i<membersToRemove.Count; i++) {
				membersToRemove[i].destroy();
			}
		}
	}
}
