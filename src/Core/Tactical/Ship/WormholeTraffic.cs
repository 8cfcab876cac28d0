/*
 * Manages arrivals at a wormhole: it gives each incoming ship a free slot offset near a spawn
 * point, opens or closes the wormhole animation, and drops bookings for ships that have not
 * confirmed their jump-in. init must run first because it creates the spawn point that the
 * physical check transforms slots through. registerArrival searches rings of candidate offsets
 * built by getCheckVectors, keeping them apart from booked ships by their combined radii, then
 * confirms the choice with an overlap test and the animator state before booking it. update,
 * called repeatedly, keeps the wormhole open while queued or nearby squadron ships head here and
 * purges unconfirmed bookings. Many working values are fields shared between these methods rather
 * than locals.
 */
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.Tactical.Ship.AI;

namespace JALNERO.Core.Tactical.Ship
{
	public class WormholeTraffic
    {
		/// <summary>
		/// Bookings keyed by slot offset in the spawn point's local space; the search rejects a
		/// slot already used as a key, so each offset holds one ship.
		/// </summary>
		public Dictionary<Vector3, ShipStock> registeredArrivals;
		public float spawnPointCheckInterval = 0.25f;
		/// <summary>
		/// Starts at a random 0 to 1 second past the construction time; isSlotPhysicallyClear
		/// overwrites it with each check's time.
		/// </summary>
		public float spawnPointLastCheck = Time.time + Random.Range(0.0f, 1.0f);
		public bool spawnPointClear;
        public float spawnPointLastCheckSize;
        /// <summary>
        /// Minimum seconds between jumps; registerArrival refuses while fewer have passed since
        /// lastJump, which only jumpUse moves forward.
        /// </summary>
        public float jumpInRate = 0.2f;
		public float lastJump = Time.time;
		public OperationsControl ops;
		private Match match;
		public GameObject createMarker;
		public GameObject spawnPoint;
		public Animator animator;
		private IList<ShipStock> shipsInHyperspace;
		private IList<ShipStock> shipsInPlay;
		private float minimumAnimationStateChangeTime = 0.5f;
		/// <summary>
		/// A change of the Open animator flag is ignored until the minimum interval has passed
		/// since the last one; starting at 0.5 means the first change can happen only after 1
		/// second of game time.
		/// </summary>
		private float lastAnimationStateChangeTime = 0.5f;
		public WormholeExitTraffic exitTraffic;
		
        private ShipData arrivingShipData;
        private float maxCheckRadius = 200f;
        private float biggestRadius;
        private float currentCheckRadius;
        private bool result;
        private Vector3 resultVector = Vector3.zero;
        private List<Vector3> currentVectors;
        private bool issueFound;
        private List<Vector3> positions;
        private float radiusX;
        private float radiusY;
        private int numPoints;
        private int pointNum;
        private float progressRoundCircle;
        private float angle;
        private float xpos;
        private float ypos;
		
		private int hitCount;
		/// <summary>
		/// Fixed buffer for the overlap test; hits beyond 50 are not seen.
		/// </summary>
		private Collider[] hitColliders = new Collider[50];
        private GameObject obstacleGo;
        private OperationsControl obstacleOps;

        public WormholeTraffic(OperationsControl ops)
        {
            this.ops = ops;
			registeredArrivals = new Dictionary<Vector3, ShipStock>();
			animator = ops.gameObject.GetComponent<Animator>();
			match = Service<SupervisorService>.GetInstance().match;
			exitTraffic = new WormholeExitTraffic(this);
		}
		
		public void jumpUse()
        {
            lastJump = Time.time;
		}
		
		public bool hasEnoughTimePassedSinceLastJump()
        {
            return Time.time > jumpInRate + lastJump;
		}

		public void init()
		{
			// Both markers sit under the tactical hub at the wormhole's position and rotation,
			// moved 100 units along its own forward axis.
			createMarker = new GameObject();
			createMarker.transform.parent = match.state.getTacticalSystem().hub.transform;
			createMarker.name = "Wormhole create marker";
			createMarker.transform.localPosition = ops.transform.localPosition;
			createMarker.transform.rotation = ops.transform.rotation;
			createMarker.transform.Translate(0f, 0f, 100f);
			
			spawnPoint = new GameObject();
			spawnPoint.transform.parent = match.state.getTacticalSystem().hub.transform;
			spawnPoint.name = "Wormhole spawn point";
			spawnPoint.transform.localPosition = ops.transform.localPosition;
			spawnPoint.transform.rotation = ops.transform.rotation;
			spawnPoint.transform.Translate(0f, 0f, 100f);
			
			ops.gameObject.name = "Wormhole to " + ops.jumpsTo.name;
		}
		
		/// <summary>
		/// Returns true and books a slot for the ship, or returns false and books nothing.
		/// </summary>
		public bool registerArrival(ShipStock arrivingShip)
		{
			arrivingShipData = arrivingShip.getGameData<ShipData>();
			
			if (Time.time < jumpInRate + lastJump)
            {
                return false;
            }
			
			// Booked radii grow by 10% so ring spacing leaves room around the largest booked ship.
			biggestRadius = 0;
			foreach (KeyValuePair<Vector3, ShipStock> pair in registeredArrivals)
			{
                if (pair.Value.getGameData<ShipData>().radius > biggestRadius)
                {
                    biggestRadius = pair.Value.getGameData<ShipData>().radius;
                }
            }
            biggestRadius *= 1.1f;

            maxCheckRadius = 200;
            // The first candidate is the spawn point's centre; with no bookings it is taken at
            // once.
            currentVectors = new List<Vector3>() { Vector3.zero };
			
			currentCheckRadius = 0;
            result = false;
            resultVector = Vector3.zero;
            while (currentCheckRadius < maxCheckRadius && !result)
            {
                if (registeredArrivals.Count == 0)
                 {
                    result = true;
                }
				else
                {
                    for (int p = 0; p < currentVectors.Count; p++)
                    {
                        issueFound = false;
						foreach (KeyValuePair<Vector3, ShipStock> pair in registeredArrivals)
						{
							// A candidate fails if it is already a key or overlaps a booked ship,
							// e.g. radii 10 and 15 need the centres at least 25 apart.
							if (registeredArrivals.ContainsKey(currentVectors[p]) || Vector3.Distance(currentVectors[p], pair.Key) < arrivingShipData.radius + pair.Value.getGameData<ShipData>().radius)
                            {
                                issueFound = true;
                                break;
                            }
                        }
						if (issueFound == false)
						{
							result = true;
							resultVector = currentVectors[p];
							break;
						}
					}
                }
				if (result == false)
				{
                    // Each new ring lies farther out by the biggest booked radius plus the
                    // arriving radius; the search gives up once the ring radius reaches 200,
                    // leaving result false.
                    currentCheckRadius += (biggestRadius + arrivingShipData.radius);
                    currentVectors = getCheckVectors(currentCheckRadius, arrivingShipData.radius);
                }
			}
			
			if (result)
			{
                // The physical check also orders idle obstructing ships out of the way, so a later
                // call may find the slot clear.
                result = result && isSlotPhysicallyClear(resultVector, arrivingShip);
            }
			
			spawnPointClear = result;
			// Even a free slot is refused unless the base layer is in the Idle Open state.
			if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle Open") == false)
			{
				spawnPointClear = false;
			}
			
			
			
			if (spawnPointClear == true)
			{
                registeredArrivals.Add(resultVector, arrivingShip);
            }
			
			return spawnPointClear;
        }
		
		public List<Vector3> getCheckVectors(float circleSize, float forShipSize)
        {
            positions = new List<Vector3>();
            radiusX = circleSize;
            radiusY = circleSize;

            // Points are spaced by ship diameter in degrees rather than in distance: radius 10
            // gives 360/20 = 18 points, whatever the ring size.
            numPoints = Mathf.CeilToInt(360 / (forShipSize * 2.0f));

            pointNum = 0;
            while (pointNum < numPoints)
            {
                // Computes the progress in a circle, from 0 to 1, exlusive.
                // 0 is 0%, while 1 is 100%
                progressRoundCircle = (float)pointNum / (float)numPoints;
                // Computes the angle based on progressIntoCircle.
                // The value angle will be between 0 and 2 * Pi.
                angle = progressRoundCircle * 3.1415927f * 2;

                // Now, x and y can be calculated with angle.
                xpos = Mathf.Sin(angle) * radiusX;
                ypos = Mathf.Cos(angle) * radiusY;

                // Points lie in the XY plane at z 0, so after transforming through the spawn point
                // they form a ring across its forward axis.
                positions.Add(new Vector3(xpos, ypos, 0));
                pointNum++;
            }

            return positions;
		}

        public bool isSlotPhysicallyClear(Vector3 slot, ShipStock arrivingShip)
        {
            arrivingShipData = arrivingShip.getGameData<ShipData>();
            // Only colliders on the ship layer within the arriving ship's radius around the slot's
            // world position count.
            hitCount = global::UnityEngine.Physics.OverlapSphereNonAlloc(spawnPoint.transform.TransformPoint(slot), arrivingShipData.radius, hitColliders, GameManager.layers.ships.value);

            if (hitCount > 0)
            {
                spawnPointClear = true;
                for (int j = 0; j < hitCount; j++)
                {
                    // The obstacle is found through the root of the hit collider; roots without
                    // OperationsControl, or ships whose data does not obstruct jumps, do not block
                    // the slot.
                    obstacleGo = hitColliders[j].gameObject.transform.root.gameObject;
                    obstacleOps = obstacleGo.GetComponent<OperationsControl>();
                    if (obstacleOps != null)
                    {
                        if (obstacleOps.databaseShip.shipData.obstructsJump)
                        {
                            spawnPointClear = false;
    						if (obstacleOps.aiControl.isIdle() == true)
    						{
    							obstacleOps.clearSpawnPoint(spawnPoint, arrivingShipData.radius);
                                if (obstacleOps.aiControl.outputStateInfo)
                                {
                                    Debug.Log("Clear spawn point order");
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                spawnPointClear = true;
            }
            spawnPointLastCheck = Time.time;
            spawnPointLastCheckSize = arrivingShipData.radius;
            return spawnPointClear;
        }

		public void setOpenState(bool open)
		{
			// Setting the flag to its current value does nothing and does not restart the minimum
			// interval.
			if (open != animator.GetBool("Open"))
			{
				if (lastAnimationStateChangeTime + minimumAnimationStateChangeTime < Time.time)
				{
					lastAnimationStateChangeTime = Time.time;
					animator.SetBool("Open", open);
				}
			}
		}
		
		public void update()
		{
			// Does nothing, keeping both the open state and the bookings, until the hyperspace
			// player ship list exists.
			if (StockManager.hyperspacePlayerShips == null)
			{
				return;
			}
	        shipsInHyperspace = ShipStock.getStock(StockManager.hyperspaceShips);
            bool stayOpen = false;
            for (int i = 0; i < shipsInHyperspace.Count; i++)
            {
                // A ship queued to jump that arrived from this wormhole's destination keeps it
                // open.
                if (shipsInHyperspace[i].jumpQueued && shipsInHyperspace[i].arrivedFrom == ops.jumpsTo)
                {
                    stayOpen = true;
                }
            }
            if (!stayOpen)
            {
                shipsInPlay = ShipStock.getStock(StockManager.activeShips);
                for (int i = 0; i < shipsInPlay.Count; i++)
                {
                    //Ship is realspace, jumping, jumping to this location, and part of a formation
                    if (shipsInPlay[i].ops != null && 
                        shipsInPlay[i].ops.aiControl.state.GetJob() == AI.Job.Jump && 
                        shipsInPlay[i].ops.aiControl.state.activeGoal.singleTargetOps == ops && 
                        shipsInPlay[i].ops.formationNode.isAssignedToOwn(Formations.FormationType.Squadron))
                    {
                        // The ship must be under 4 seconds away at its movement speed after
                        // subtracting its radius, or closer than its own radius to its target:
                        // distance 500, radius 100, speed 50 give 8 seconds, which is not enough.
                        if (Mathf.Abs((shipsInPlay[i].ops.aiControl.metrics.distanceToAITarget - shipsInPlay[i].ops.shipData.radius) / shipsInPlay[i].ops.flightCharacteristicsCache.getMovementSpeed()) < 4 ||
                            shipsInPlay[i].ops.aiControl.metrics.distanceToTarget < shipsInPlay[i].ops.shipData.radius)
                        {
                            stayOpen = true;
                        }
                    }
                }
            }
            setOpenState(stayOpen);
			
			// Keys are gathered first because removing from the dictionary while enumerating it
			// would throw; bookings whose ship has no ops stay.
			List<Vector3> toRemoveVector3s = new List<Vector3>();
			foreach (KeyValuePair<Vector3, ShipStock> pair in registeredArrivals)
			{
				if (pair.Value.ops != null)
				{
					if (pair.Value.ops.jumpController.jumpInConfirmed == false)
					{
						toRemoveVector3s.Add(pair.Key);
					}
				}
			}
			for (int i = 0; i < toRemoveVector3s.Count; i++)
			{
				registeredArrivals.Remove(toRemoveVector3s[i]);
			}
		}
		
		public bool isVectorClear(Vector3 vector)
		{
			// Only an exact key match counts; a nearby offset reads as clear.
			if (registeredArrivals.ContainsKey(vector))
			{
				return false;
			}
			return true;
		}
		
		public Vector3 getSlot(ShipStock shipStock)
		{
			// Linear search; a ship with no booking gets Vector3.zero, which is also the centre
			// slot's value.
			foreach (KeyValuePair<Vector3, ShipStock> pair in registeredArrivals)
			{
                if (pair.Value == shipStock)
                {
                    return pair.Key;
                }
            }
			return Vector3.zero;
		}
	}
}
