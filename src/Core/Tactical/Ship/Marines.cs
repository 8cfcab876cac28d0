/*
 * Runs a capture contest for one ship as a ticket count kept between 0 and maxTickets. update()
 * acts only when its Ticker fires, and it first calls getCaptureAttackers, which also sets
 * opposingFaction. In the default command docking mode, marine force is weighed against marine
 * force, and the ship passes to the attackers when tickets reach zero. Other modes count down over
 * a fixed time. Export and import save the faction as an id and resolve it again through factions.
 */
namespace JALNERO.Core.Tactical.Ship {
	using JALNERO.Core.Data;
	using static JALNERO.Core.Data.GameState.ShipStateData;
	using static JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData;
	using JALNERO.Core.Data.Ship;
	using JALNERO.Core.Events;
	using JALNERO.Core.GameState;
	using JALNERO.Core.GameState.Stock;
	using JALNERO.Core.Supervisor;
	using System.Collections.Generic;
	using UnityEngine;

	public class Marines : IGameState<MarinesStateData> {
		public OperationsControl ops;
		public int tickets=100;
		public static int maxTickets=10;
		public Ticker updateTicker;
		FactionData factions;
		float targetTime;
		GameEvents events;
		public int friendlyForce;
		public int opposingForce;
		public Faction opposingFaction;
		public float nonCaptureDockingStarted;

		//factions is needed for the match init
		public Marines(OperationsControl ops, FactionData factions) {
			this.ops=ops;
			this.factions=factions;
			updateTicker=new Ticker(1);
			this.friendlyForce=ops.shipData.marineForce;
			tickets=maxTickets;
		}

		public void update() {
			//update ~once per second which is about what this reduction in ticket is supposed to take
			if(updateTicker.tick()) {
				List<OperationsControl> attackers = getCaptureAttackers();
				// The default docking mode runs a marine tug-of-war, other modes run a timed countdown.
				if( ops.databaseShip.shipStock.commandDockingMode == DFScript.Missions.CommandDockingModes.Default ) {
					opposingForce=0;
					
					if(attackers.Count>0) {
						for(int i =0; i<attackers.Count; i++) {
							opposingForce+=attackers[i].shipData.marineForce;
						}
						
						// Example: friendlyForce 3 against two attackers of force 2 each gives
						// opposingForce 4, so tickets fall by 1 per tick and go from 10 to 0 in
						// ten ticks.
						tickets+=friendlyForce-opposingForce;
					} else if(tickets<maxTickets) {
						tickets+=friendlyForce;
					}
					if(tickets>maxTickets) {
						tickets=maxTickets;
					}
					
					if(tickets<0) {
						tickets=0;
					}

					// Capture needs an attacking faction found this tick that differs from the
					// ship's current one, so a ship that is already captured is not handed over
					// again.
					if(tickets==0 && ops.iff.faction!=opposingFaction && opposingFaction!=null) {
						ops.iff.setFaction(opposingFaction, true, true, true);
						ops.aiControl.reset();
					}
				} else if ( attackers.Count > 0 ) {
					if ( nonCaptureDockingStarted == 0f ) {
						// Start docking countdown
						nonCaptureDockingStarted = Time.time;
						targetTime = nonCaptureDockingStarted + ops.databaseShip.shipStock.commandDockingTime;
					}

					// Example: with commandDockingTime 30 and 15 seconds elapsed, tickets = 10 -
					// round(0.5 * 10) = 5; after 30 seconds it is 0, and later values are clamped
					// below.
					tickets = maxTickets - Mathf.RoundToInt( ( Time.time - nonCaptureDockingStarted ) / ops.databaseShip.shipStock.commandDockingTime * maxTickets );

					if ( tickets < 0 ) {
						tickets = 0;
					}
				} else {
					// Reset docking countdown
					nonCaptureDockingStarted = 0f;
					tickets = maxTickets;
				}
			}
		}

		public List<OperationsControl> getCaptureAttackers() {
			List<SurfaceDockPoint> usedPoints=ops.surfaceDock.getUsedPoints(SurfaceDockPoint.PointType.Pad);
			List<OperationsControl> capturedFrom = new List<OperationsControl>();
			// Only pad points count. The first docked attacker on a Capture job sets
			// opposingFaction, and attackers of other factions are left out. With none found, the
			// list is empty and opposingFaction stays null.
			opposingFaction=null;

			for(int i=0; i<usedPoints.Count; i++) {
                if ( usedPoints[i].inUseBy.aiControl.state.GetJob() == JALNERO.Core.Tactical.Ship.AI.Job.Capture ) {
					if(usedPoints[i].inUseBy.aiControl.state.GetMoveAction()==JALNERO.Core.Tactical.Ship.AI.MoveActions.DockedSurface) { 
						if(opposingFaction==null) {
							opposingFaction=usedPoints[i].inUseBy.iff.faction;
						}
						if(usedPoints[i].inUseBy.iff.faction == opposingFaction) {
							capturedFrom.Add(usedPoints[i].inUseBy);
						}
					}
				}
			}
			return capturedFrom;
		}

		public MarinesStateData exportStateData() {
			MarinesStateData msd = new MarinesStateData();
			msd.tickets = tickets;
			msd.friendlyForce = friendlyForce;
			msd.opposingForce = opposingForce;
			msd.nonCaptureDockingStarted = nonCaptureDockingStarted;
			if(opposingFaction != null) {
				msd.opposingFaction = opposingFaction.factionId;
			}

			return msd;
		}
		
		public void importStateData(MarinesStateData msd) {
			tickets = msd.tickets;
			friendlyForce = msd.friendlyForce;
			opposingForce = msd.opposingForce;
			opposingFaction = factions.getById(msd.opposingFaction);
			nonCaptureDockingStarted = msd.nonCaptureDockingStarted;
		}
	}
}
