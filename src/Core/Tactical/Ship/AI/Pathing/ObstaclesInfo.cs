/*
 * Holds the result of one obstacle scan: the obstacle objects, their OperationsControl components
 * and the cast hit for each, plus the scan origin and an optional speed limit. reset starts a scan
 * and addObstacle appends to it. obstaclesToAvoid and obstaclesToAvoidOps are parallel lists, so
 * index i names the same obstacle in both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.AI.Pathing
{
    public class ObstaclesInfo
    {
        private List<GameObject> obstaclesToAvoid;
        private List<OperationsControl> obstaclesToAvoidOps;
        private Vector3 origin = Vector3.zero;
        private Dictionary<GameObject, RaycastHit> obstaclesAndHits; // a dictionary relating the obstacle game object to its a discovlered trichast hit information including point of collision
        private bool _speedLimiterActive;
        private float speedLimit;

        public ObstaclesInfo()
        {
            this.obstaclesToAvoid = new List<GameObject>();
            this.obstaclesToAvoidOps = new List<OperationsControl>();
            this.obstaclesAndHits = new Dictionary<GameObject, RaycastHit>();
        }

        /// <summary>
        /// Returns the live list, so a later reset or add changes what the caller holds; getHits
        /// instead builds a new list on each call.
        /// </summary>
        public IList<GameObject> getObstacles()
        {
            return this.obstaclesToAvoid;
        }

        public IList<OperationsControl> getObstacleOps()
        {
            return this.obstaclesToAvoidOps;
        }

        public IList<RaycastHit> getHits()
        {
            return this.obstaclesAndHits.Values.ToList();
        }

        /// <summary>
        /// Throws KeyNotFoundException for an object not added since the last reset.
        /// </summary>
        public RaycastHit getHitForObstacle(GameObject obstacle)
        {
            return this.obstaclesAndHits[obstacle];
        }

        public Vector3 getOrigin()
        {
            return this.origin;
        }

        public void reset(Vector3 origin)
        {
            this.obstaclesToAvoid.Clear();
            this.obstaclesAndHits.Clear();
            this.obstaclesToAvoidOps.Clear();
            // Only the flag is cleared and speedLimit keeps its old value, so read speedLimit only
            // while speedLimiterActive is true.
            this._speedLimiterActive = false;
            this.origin = origin;
        }

        public void addObstacle(GameObject go, OperationsControl ops, RaycastHit rayCastHit)
        {
            // A repeated object makes Dictionary.Add throw after both lists have already grown, so
            // callers check obstacleAdded first.
            this.obstaclesToAvoid.Add(go);
            this.obstaclesToAvoidOps.Add(ops);
            this.obstaclesAndHits.Add(go, rayCastHit);
        }

        public bool obstacleAdded(GameObject obstacle)
        {
            return this.obstaclesToAvoid.Contains(obstacle);
        }

        public void setMaxSpeed(float newMaxSpeed)
        {
            // Keeps the lowest limit requested since the last reset: calls with 50, 30 and then 40
            // leave 30.
            if (!this._speedLimiterActive)
            {
                this._speedLimiterActive = true;
                this.speedLimit = newMaxSpeed;
            }
            else
            { // speed limiter already active, check for lower values and update if smaller...
                if (this.speedLimit > newMaxSpeed)
                {
                    this.speedLimit = newMaxSpeed;
                }
            }
        }

        public bool speedLimiterActive()
        {
            return _speedLimiterActive;
        }

        public float getSpeedLimit()
        {
            return speedLimit;
        }

        public OperationsControl getNearestObstacle()
        {
            // A value of -1 means no distance has been taken yet. Distances run from the origin
            // given to reset. Null entries are skipped, and null is returned when none remain.
            float minAllowableDistance = -1f;
            int nearestObstacleIndex = -1;
            for (int i = 0; i < this.obstaclesToAvoid.Count; i++)
            {
                if (this.obstaclesToAvoid[i] != null)
                {
                    float calculatedDistanceToObstacle = Vector3.Distance(this.origin, obstaclesToAvoid[i].transform.position);
                    if (minAllowableDistance == -1f || calculatedDistanceToObstacle < minAllowableDistance)
                    {
                        minAllowableDistance = calculatedDistanceToObstacle;
                        nearestObstacleIndex = i;
                    }
                }
            }
            if (nearestObstacleIndex != -1)
            {
                return this.obstaclesToAvoidOps[nearestObstacleIndex];
            }
            return null;
        }

        public List<Vector3> getBoundPositions()
        {
            // Needs at least one obstacle, because index 0 is read first. The bounds start at that
            // ship's position and grow per component over every extent marker. A seed of (2, 2, 2)
            // with markers (1, 5, 0) and (3, 2, -4) gives min (1, 2, -4) and max (3, 5, 2),
            // returned in that order.
            Vector3 min = obstaclesToAvoidOps[0].transform.position;// set to first object's position by default
            Vector3 max = obstaclesToAvoidOps[0].transform.position;// set to first object's position by default
            for (int j = 0; j < obstaclesToAvoidOps.Count; j++)
            {
                for (int i = 0; i < obstaclesToAvoidOps[j].extentMarkers.Length; i++)
                {
                    min = Vector3.Min(obstaclesToAvoidOps[j].extentMarkers[i].position, min);
                    max = Vector3.Max(obstaclesToAvoidOps[j].extentMarkers[i].position, max);
                }
            }
            return new List<Vector3>() { min, max };
        }
    }
}
