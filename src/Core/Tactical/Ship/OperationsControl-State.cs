/*
 * Drives a ship's hyperspace jump through a wormhole and keeps its mission-role flags current.
 * JumpController is polled through update(). When the AI's active job has a jump destination and
 * the ship is close enough to its target, it starts a jump-out, moves jumpOffset over jumpTime of
 * map time, then converts the ship back to stock and destroys its GameObject. initJumpIn is called
 * from outside for an arriving ship and moves the offset back to zero. Both directions share the
 * start and end timestamps and confirmed flags, which exportStateData and importStateData save and
 * restore. MissionInfo asks the current mission which roles the ship's stock plays and asks again
 * on mission-condition and faction-change events.
 */
using System;
using JALNERO.Core.Supervisor;

namespace JALNERO.Core.Tactical.Ship
{
	/// <summary>
	/// While either jumpOutConfirmed or jumpInConfirmed is true, update() will not start a new
	/// jump-out. jumpOffset is the interpolated displacement for the current frame and
	/// oldJumpOffset the previous frame's value.
	/// </summary>
	public class JumpController : JALNERO.Core.GameState.IGameState<Data.GameState.ShipStateData.ShipTacticalStateData.JumpControllerStateData>
	{
		/// <summary>
		/// Duration of each jump phase in map-clock time; both init methods set jumpEndTime to
		/// jumpStartTime plus this.
		/// </summary>
		public float jumpTime = 1f;
		public float jumpMaxRate = 1000;
		public bool jumpOutConfirmed = false;
		public bool jumpInConfirmed = false;
		public float jumpStartTime = 0f;
		public float jumpEndTime = 0f; 
		public float jumpRate = 0f;
		public float jumpOffset = 0f;
		public float oldJumpOffset = 0f;
		/// <summary>
		/// Destination system of a jump-out; it is saved by its refName and resolved back through
		/// the star map on import.
		/// </summary>
		public Starmap.StarSystem jumpingTo = null;
		public OperationsControl ops;
        private MapClockService mapClockService;

		public JumpController(OperationsControl ops)
        {
			this.ops = ops;
            this.mapClockService = Service<MapClockService>.GetInstance();
        }

		/// <summary>
		/// The three branches are exclusive, so one call either tests whether to start a jump-out,
		/// advances a jump-out, or advances a jump-in.
		/// </summary>
		public void update()
		{
			// should we initiate a jump?
			if(this.ops.aiControl.HasActiveGoal() && this.ops.aiControl.GetActiveGoal().activeJob.jobQueueItem.jumpDestination != null && !this.jumpOutConfirmed && !this.jumpInConfirmed)
			{
				// Requires the ship to be inside its own radius of the target, the AI to have
				// chosen the JumpOut move action, and the target's wormhole traffic to allow
				// another jump since the last one.
				if(this.ops.aiControl.metrics.distanceToTarget < this.ops.radius && this.ops.aiControl.state.GetMoveAction() == AI.MoveActions.JumpOut && this.ops.aiControl.getSingleTargetOps().jumpsTo.localWormholeOps.wormholeTraffic.hasEnoughTimePassedSinceLastJump())
				{
					// do jump out
					this.initJumpOut();
				}
			}
			else if(jumpOutConfirmed)
			{
				// Uses <= so a frame exactly at jumpEndTime still interpolates; the first frame
				// past it completes the jump.
				if(this.mapClockService.getMapTime() <= this.jumpEndTime)
				{
					this.oldJumpOffset = this.jumpOffset;
					// Moves from 0 to -jumpMaxOffset. Example: jumpTime 1, started at map time
					// 10.0, now 10.25 gives t = 0.25 and a quarter of -jumpMaxOffset; Mathf.Lerp
					// clamps t to 0..1.
					this.jumpOffset =  UnityEngine.Mathf.Lerp(0, -Starmap.StarSystem.jumpMaxOffset, (this.mapClockService.getMapTime() - this.jumpStartTime) / this.jumpTime);
				}
				else
				{
					this.jumpOutComplete();
				}
			}
			else if(this.jumpInConfirmed)
			{
				if(this.mapClockService.getMapTime() <= this.jumpEndTime)
				{
					this.oldJumpOffset = this.jumpOffset;
					// Mirror of the jump-out: starts at +jumpMaxOffset and reaches 0 at
					// jumpEndTime.
					this.jumpOffset =  UnityEngine.Mathf.Lerp(Starmap.StarSystem.jumpMaxOffset, 0, (this.mapClockService.getMapTime() - this.jumpStartTime) / this.jumpTime);
				}
				else
				{
					this.jumpInComplete();
				}
			}
		}

		/// <summary>
		/// Claims the wormhole before the ship leaves: the use is recorded and the ship is dropped
		/// from the exit queue, so later traffic checks see this jump.
		/// </summary>
		private void initJumpOut()
		{
			this.jumpStartTime = this.mapClockService.getMapTime();
			this.jumpEndTime = this.jumpStartTime + this.jumpTime;
			this.jumpOutConfirmed = true;
			OperationsControl target = this.ops.aiControl.getSingleTargetOps();
			target.jumpsTo.localWormholeOps.wormholeTraffic.jumpUse();
			target.jumpsTo.localWormholeOps.wormholeTraffic.exitTraffic.removeFromQueue(this.ops);
			this.jumpingTo = target.jumpsTo;
            // The stock's arrivedFrom is set to the destination system here.
            ops.databaseShip.shipStock.arrivedFrom = target.jumpsTo;

			// tell the goal that our owner ops is gone
			// replace squadron and formation owner
			this.ops.formationNode.getMyFormation(Formations.FormationType.Squadron).ReplaceOwner(this.ops.aiControl.GetActiveGoal());
			this.ops.formationNode.getMyFormation(Formations.FormationType.Formation).ReplaceOwner(this.ops.aiControl.GetActiveGoal());

			UnityEngine.Debug.Log("init jump out");
		}

		/// <summary>
		/// Called for a ship entering the map; arrivedFrom is the system it came from, and
		/// jumpInComplete later uses it to find the wormhole spawn point to clear.
		/// </summary>
		public void initJumpIn(Starmap.StarSystem arrivedFrom)
		{
			this.jumpStartTime = this.mapClockService.getMapTime();
			this.jumpEndTime = this.jumpStartTime + this.jumpTime;
			this.jumpInConfirmed = true;
            this.ops.databaseShip.shipStock.jumpQueued = false;

			UnityEngine.GameObject spitFX = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/MiscFX/Hyperspace Flash" ));
            spitFX.transform.parent = this.ops.transform;
			// The flash is parented to the ship, placed 1.2 radii ahead along its local z, and
			// scaled to at least 15 units. Example: radius 10 gives z = 12 and scale 15.
			spitFX.transform.localPosition = new UnityEngine.Vector3(0,0,this.ops.radius * 1.2f);
            spitFX.transform.localScale = new UnityEngine.Vector3(UnityEngine.Mathf.Max(this.ops.radius,15), UnityEngine.Mathf.Max(this.ops.radius,15), 1);

            // Both offsets start at the maximum so that the first interpolation step has a
            // matching previous value.
            this.oldJumpOffset = Starmap.StarSystem.jumpMaxOffset;
            this.jumpOffset = Starmap.StarSystem.jumpMaxOffset;
            ops.arrivedFrom = arrivedFrom;

			UnityEngine.Debug.Log("init jump in");
		}

		/// <summary>
		/// Tears the tactical ship down in order: convert to stock, run preDestroy and
		/// leaveGameArea, then destroy the GameObject; a stock flagged temporary is destroyed as
		/// well. The flash gets no parent, so destroying the ship does not remove it.
		/// </summary>
		private void jumpOutComplete()
		{
			UnityEngine.GameObject spitFX = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/MiscFX/Hyperspace Flash" ));
            spitFX.transform.position = this.ops.transform.position;
            spitFX.transform.localScale = new UnityEngine.Vector3(UnityEngine.Mathf.Max(this.ops.radius,15), UnityEngine.Mathf.Max(this.ops.radius,15), 1);
            
			this.jumpOffset = 0;
			this.oldJumpOffset = 0;
            this.jumpOutConfirmed = false;

			this.ops.convertToStock();
			this.ops.preDestroy(false);
			this.ops.leaveGameArea(false);
            UnityEngine.Object.Destroy(this.ops.gameObject);
            if (this.ops.databaseShip.shipStock.temporary)
            {
                this.ops.databaseShip.shipStock.destroy();
            }
		}

		private void jumpInComplete()
		{
            this.jumpInConfirmed = false;
            this.jumpOffset = 0;
            this.oldJumpOffset = 0;

			// Sets the ship moving forward at its cached movement speed, converted from local to
			// world space by TransformVector.
			this.ops.shipControl.setMovementRateVector(this.ops.transform.TransformVector(new UnityEngine.Vector3(0,0,this.ops.flightCharacteristicsCache.getMovementSpeed())));
            // Only an idle ship clears the spawn point at the wormhole it arrived through.
            if (this.ops.aiControl.isIdle())
			{
				this.ops.clearSpawnPoint(this.ops.arrivedFrom.localWormholeOps.wormholeTraffic.spawnPoint, 100);
			}


			UnityEngine.Debug.Log("Jump in complete");
		}

        /// <summary>
        /// jumpTime and jumpMaxRate are not part of the saved data; a null jumpingTo leaves that
        /// field unset.
        /// </summary>
        public JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.JumpControllerStateData exportStateData()
        {
            Data.GameState.ShipStateData.ShipTacticalStateData.JumpControllerStateData jcsd = new JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.JumpControllerStateData();
            jcsd.jumpOutConfirmed = this.jumpOutConfirmed;
            jcsd.jumpInConfirmed = this.jumpInConfirmed;
            jcsd.jumpStartTime = this.jumpStartTime;
            jcsd.jumpEndTime = this.jumpEndTime;
            jcsd.jumpRate = this.jumpRate;
            jcsd.jumpOffset = this.jumpOffset;
            jcsd.oldJumpOffset = this.oldJumpOffset;

            if (this.jumpingTo != null)
            {
                jcsd.jumpingTo = this.jumpingTo.refName;
            }

            return jcsd;
        }

        public void importStateData(Data.GameState.ShipStateData.ShipTacticalStateData.JumpControllerStateData jcsd)
        {
            this.jumpOutConfirmed = jcsd.jumpOutConfirmed;
            this.jumpInConfirmed = jcsd.jumpInConfirmed;
            this.jumpStartTime = jcsd.jumpStartTime;
            this.jumpEndTime = jcsd.jumpEndTime;
            this.jumpRate = jcsd.jumpRate;
            this.jumpOffset = jcsd.jumpOffset;
            this.oldJumpOffset = jcsd.oldJumpOffset;
            // A saved destination name is resolved back to a StarSystem through the match's star
            // map; otherwise jumpingTo keeps its current value.
            if (jcsd.jumpingTo != "")
            {
                this.jumpingTo = this.ops.match.state.starMap.findByRefName(jcsd.jumpingTo);
            }
        }
    }

    /// <summary>
    /// Holds which mission roles this ship's stock plays and keeps them in step with mission and
    /// faction events.
    /// </summary>
    public class MissionInfo
    {
        // if our owner ship is required for mission completion
        public bool amCaptureTarget = false;
        // if we're required to die for mission completion
        public bool amDestroyTarget = false;
        // if we are protected
        public bool amProtectTarget = false;
        public bool amApproachTarget = false;
        public bool amDestroyTurretsTarget = false;
        public bool amEvacDestination = false;
        private JALNERO.Core.DFScript.Missions.Mission mission = null;
        private OperationsControl ops;

        /// <summary>
        /// Order matters: the role flags are computed before updateHandlers, which subscribes to
        /// ship events only if some flag is set. The mission-condition subscription needs only a
        /// current mission.
        /// </summary>
        public MissionInfo(OperationsControl ops)
        {
            this.mission = Service<BattleReportService>.GetInstance().mission;

            this.ops = ops;

            this.updateTargetSettings();

            this.updateHandlers();

            if (this.mission != null)
            {
                this.missionHandlerOn();
            }
        }

        /// <summary>
        /// Subscribes to faction-change and destruction events while the ship has any role and
        /// unsubscribes when it has none, so ships without a role do not listen.
        /// </summary>
        private void updateHandlers()
        {
            if (this.amDestroyTarget || this.amCaptureTarget || this.amProtectTarget || this.amApproachTarget || this.amDestroyTurretsTarget || this.amEvacDestination)
            {
                this.handlersOn();
            }
            else
            {
                this.handlersOff();
            }
        }

        /// <summary>
        /// The flag guards mean repeated calls never add or remove the handler twice.
        /// </summary>
        private bool _missionHandlerOn = false;
        private void missionHandlerOn()
        {
            if (!this._missionHandlerOn)
            {
                Service<SupervisorService>.GetInstance().events.MissionConditionStateChange += this.missionStateChangeHandler;
                this._missionHandlerOn = true;
            }
        }

        private void missionHandlerOff()
        {
            if (this._missionHandlerOn)
            {
                Service<SupervisorService>.GetInstance().events.MissionConditionStateChange -= this.missionStateChangeHandler;
                this._missionHandlerOn = false;
            }
        }

        private bool _handlersOn = false;
        private void handlersOn()
        {
            if (!this._handlersOn)
            {
                Service<SupervisorService>.GetInstance().events.ShipChangeFaction += this.shipStateChangeHandler;
                Service<SupervisorService>.GetInstance().events.ShipDestroyed += this.ownerDestroyedHandler;
                this._handlersOn = true;
            }
        }

        private void handlersOff()
        {
            if (this._handlersOn)
            {
                Service<SupervisorService>.GetInstance().events.ShipChangeFaction -= this.shipStateChangeHandler;
                Service<SupervisorService>.GetInstance().events.ShipDestroyed -= this.ownerDestroyedHandler;
                this._handlersOn = false;
            }
        }

        private void missionStateChangeHandler(object sender, Events.Args.MissionConditionArgs e)
        {
            this.updateTargetSettings();
            this.updateHandlers();
        }

        /// <summary>
        /// Faction-change events arrive for every ship; only one about this ship triggers a
        /// re-query.
        /// </summary>
        private void shipStateChangeHandler(object sender, Events.Args.GameEventArgsChangeFaction e)
        {
            if (e.ops == this.ops)
            {
                this.updateTargetSettings();
                this.updateHandlers();
            }
        }

        /// <summary>
        /// On this ship's destruction both subscriptions are dropped, but only while a mission
        /// exists.
        /// </summary>
        private void ownerDestroyedHandler(object sender, JALNERO.Core.Events.Args.GameEventArgsOps e)
        {
            if (e.source == this.ops && this.mission != null)
            {
                this.handlersOff();
                this.missionHandlerOff();
            }
        }

        /// <summary>
        /// Leaves the flags unchanged when there is no mission or no database ship.
        /// </summary>
        public void updateTargetSettings()
        {
            if (this.mission != null && this.ops.databaseShip != null)
            {
                this.amDestroyTarget = this.mission.isDestroyTarget(this.ops.databaseShip.shipStock);
                this.amCaptureTarget = this.mission.isCaptureTarget(this.ops.databaseShip.shipStock);
                this.amProtectTarget = this.mission.isProtectTarget(this.ops.databaseShip.shipStock);
                this.amApproachTarget = this.mission.isApproachTarget(this.ops.databaseShip.shipStock);
                this.amDestroyTurretsTarget = this.mission.isDestroyTurretsTarget(this.ops.databaseShip.shipStock);
                this.amEvacDestination = this.mission.isEvacDestination(this.ops.databaseShip.shipStock);
            }
        }

        /// <summary>
        /// Returns the mission item group holding this ship's stock, or null when there is no
        /// mission.
        /// </summary>
        public JALNERO.Core.DFScript.Missions.Items.MissionItemGroup getMissionGroupRefName()
        {
            if (this.mission != null)
            {
                return this.mission.getItemGroupForShip(this.ops.databaseShip.shipStock);
            }
            else
            {
                return null;
            }
        }
    }
}
