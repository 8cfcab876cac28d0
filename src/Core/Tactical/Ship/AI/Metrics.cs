/*
 * Caches per-ship numbers that the AI reads: projectile speed, weapon ranges by target flight
 * mode, and distances, times and turn figures toward the current path waypoint. The constructor
 * averages projectile speeds once. calculateWeaponRange fills the range fields when called, and
 * update refreshes the movement figures on each call. setDistanceToAITargetRaycast lets a raycast
 * distance override the plain target distance for one update. findWeaponTargetPosition gives a
 * lead point for non-beam weapons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.Data;

namespace JALNERO.Core.Tactical.Ship.AI
{
    [Serializable]
    public class Metrics
    {

        public float distanceToTarget = 0;
        public float distanceToTargetFactoringSpeed = 0;
        public float distanceToAITarget = 0;
        public float distanceToAITargetRaycast = 0;
        public float timeToTarget = 0;
        public float timeToTargetFactoringSpeed = 0;
        public float distanceToStop = 0;
        public float timeToStop = 0;
        public float turnTime = 0;
        public float turnDistance = 0;
        public float angleToMatchTarget = 0;
        /// <summary>
        /// The constructor always overwrites this initialiser, and leaves 0 when the ship has no
        /// non-beam weapons.
        /// </summary>
        public float averageUnguidedWeaponSpeed = 10;
        public float maxWeaponsRange;
        public float minWeaponsRange;
        public float maxEngagementRange;
        /// <summary>
        /// For each flight mode, the shortest range among gunners that will target it; 0 means no
        /// gunner has been seen yet.
        /// </summary>
        public Dictionary<FlightModes, float> weaponRangeByType = new Dictionary<FlightModes, float>();
        /// <summary>
        /// For each flight mode, the longest such range.
        /// </summary>
        public Dictionary<FlightModes, float> standoffWeaponRangeByType = new Dictionary<FlightModes, float>();

        private OperationsControl ops;
        private AIControl aiControl;
        /// <summary>
        /// One-shot flag: true between setDistanceToAITargetRaycast and the next update.
        /// </summary>
        private bool distanceToAITargetRaycastSet = false;

        public Metrics(OperationsControl ops, AIControl aiControl)
        {
            this.ops = ops;
            this.aiControl = aiControl;

            //get avg unguided weapon speed
            List<float> unguidedSpeed = new List<float>();
            float averageSpeed = 0;
            // Example: two projectile gunners at speeds 20 and 40 plus one beam give (20+40)/2 =
            // 30. Beams are left out of both the sum and the count.
            Gunner[] gunners = ops.gameObject.GetComponentsInChildren<Gunner>();
            for (int i = 0; i < gunners.Length; i++)
            {
                WeaponData weaponData = gunners[i].getController().getWeaponData();
                if (!weaponData.isBeam)
                {
                    unguidedSpeed.Add(weaponData.flightCharacteristics.movementSpeed);
                    averageSpeed += weaponData.flightCharacteristics.movementSpeed;
                }
            }
            if (unguidedSpeed.Count > 0)
            {
                averageUnguidedWeaponSpeed = averageSpeed / unguidedSpeed.Count;
            } else
            {
                averageUnguidedWeaponSpeed = 0;
            }

        }

        public void setDistanceToAITargetRaycast(float distance)
        {
            distanceToAITargetRaycast = distance;
            distanceToAITargetRaycastSet = true; // set back to false after AI update
        }
        /// <summary>
        /// Nothing is reset first, so repeated calls can only lower the per-mode minimums and raise
        /// the maximums. Example: gunners with ranges 100 and 300 that both target one mode give
        /// 100 and 300 for that mode. The same gunners give max 300, min 100 and a
        /// maxEngagementRange of 270.
        /// </summary>
        public void calculateWeaponRange()
        {
            Gunner[] gunners = ops.gameObject.GetComponentsInChildren<Gunner>();
            for (int i = 0; i < gunners.Length; i++) {
                float range = gunners[i].getWeaponRange();
                List<FlightModes> willTargets = gunners[i].turretController.getTurretData().willTarget;

                for (int j = 0; j < willTargets.Count; j++)
                {
                    // Both dictionaries gain each key together, so standoffWeaponRangeByType can
                    // be indexed by any key that weaponRangeByType has.
                    if (!weaponRangeByType.ContainsKey(willTargets[j]))
                    {
                        weaponRangeByType.Add(willTargets[j], 0);
                        standoffWeaponRangeByType.Add(willTargets[j], 0);
                    }
                }
                for (int j = 0; j < willTargets.Count; j++)
                {
                    // Because 0 marks an unset entry, a gunner with range 0 is replaced by the
                    // next gunner seen for that mode.
                    if (range < weaponRangeByType[willTargets[j]] || weaponRangeByType[willTargets[j]] == 0)
                    {
                        weaponRangeByType[willTargets[j]] = range;
                    }
                    if (standoffWeaponRangeByType[willTargets[j]] < range)
                    {
                        standoffWeaponRangeByType[willTargets[j]] = range;
                    }
                }

                if (range > maxWeaponsRange)
                {
                    maxWeaponsRange = range;
                }
            }

            // Starts from the maximum and takes the smallest range over all gunners, whatever
            // their flight mode. With no gunners, it equals maxWeaponsRange.
            minWeaponsRange = maxWeaponsRange;
            for (int i = 0; i < gunners.Length; i++)
            {
                float range = gunners[i].getWeaponRange();
                if (range < minWeaponsRange)
                {
                    minWeaponsRange = range;
                }
            }

            maxEngagementRange = maxWeaponsRange * 0.9f;
        }

        /// <summary>
        /// Path figures are updated only while the pather has a last path, and keep their previous
        /// values otherwise. Divisions by movementRate are float divisions, so a stopped ship gets
        /// infinite or NaN times rather than an exception.
        /// </summary>
        public void update()
        {
            Waypoint aiPath = aiControl.pather.getLastAIPath();
            Vector3 ourPosition = ops.myTransform.position;
            if (aiPath != null)
            {
                distanceToTarget = Vector3.Distance(ourPosition, aiPath.getPosition());
                distanceToTargetFactoringSpeed = aiPath.distanceWithSpeedFactor(ourPosition, ops.shipControl.movementRate);

                timeToTarget = distanceToTarget / ops.shipControl.movementRate;
                timeToTargetFactoringSpeed = distanceToTargetFactoringSpeed / ops.shipControl.movementRate;
                // Stopping time scales inertia by the share of top speed in use and is capped at
                // the full inertia. For example, inertia 4, rate 5 and top speed 10 give 2 seconds
                // and a stopping distance of 10.
                timeToStop = ops.flightCharacteristicsCache.getMovementInertia() * (ops.shipControl.movementRate / ops.flightCharacteristicsCache.getMovementSpeed());
                if (timeToStop > ops.flightCharacteristicsCache.getMovementInertia())
                {
                    timeToStop = ops.flightCharacteristicsCache.getMovementInertia();
                }
                distanceToStop = timeToStop * ops.shipControl.movementRate;
                // Time for a 90 degree turn: turn speed 45 and turn inertia 2 give 90/45*2 = 4
                // seconds. turnDistance is that time multiplied by the current rate.
                turnTime = (90f / (ops.flightCharacteristicsCache.getTurnSpeed())) * ops.flightCharacteristicsCache.getTurnInertia();
                turnDistance = turnTime * ops.shipControl.movementRate;
                angleToMatchTarget = Quaternion.Angle(ops.myTransform.rotation, aiPath.getRotation());
            }

            // Without an active goal and a single target, distanceToAITarget keeps its last value.
            if (aiControl.HasActiveGoal() && aiControl.getSingleTargetOps() != null)
            {
                distanceToAITarget = Vector3.Distance(ourPosition, aiControl.getSingleTargetOps().myTransform.position);
            }

            // A raycast distance set since the last update survives this update and clears the
            // flag; otherwise the plain target distance is copied in. Call
            // setDistanceToAITargetRaycast before update for it to take effect.
            if (!distanceToAITargetRaycastSet)
            {
                distanceToAITargetRaycast = distanceToAITarget;
            } else
            {
                distanceToAITargetRaycastSet = false;
            }
        }

        /// <summary>
        /// For projectiles, leads the target by the distance it travels along its own forward axis
        /// during the shot's flight time, computed from the gun-to-target distance. Example: 100
        /// units at projectile speed 50 takes 2 seconds, so a target moving at 10 is aimed 20 units
        /// ahead. Beams aim at the target's current position.
        /// </summary>
        public Vector3 findWeaponTargetPosition(GameObject weaponTargetRoot, OperationsControl targetOps, Transform gunPart, WeaponData weaponData)
        {
            if (!weaponData.isBeam)
            {
                float projectileSpeed = weaponData.flightCharacteristics.movementSpeed;
                Transform targetTransform = weaponTargetRoot.transform;
                float timeToTarget = Vector3.Distance(targetTransform.position, gunPart.position) / projectileSpeed;
                Vector3 direction = Vector3.forward;
                return targetTransform.position + (targetTransform.TransformDirection(direction * (targetOps.shipControl.movementRate * timeToTarget)));
            }
            else
            {
                return weaponTargetRoot.transform.position;
            }
        }

    }

}
