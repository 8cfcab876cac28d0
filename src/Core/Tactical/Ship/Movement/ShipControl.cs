/*
 * Drives one ship's turning and movement each frame from the next waypoint of the AI pather.
 * ManualUpdate fetches the waypoint and flow direction. Depending on the stock movement override,
 * it then runs rotateToTarget and ApproachTarget. rotateToTarget first aims a child marker object
 * through workOutRotationToTarget, then turns the ship toward that marker using per-axis turn
 * momentum. ApproachTarget picks a helm speed, builds a desired velocity and eases the real
 * velocity toward it under inertia before translating the ship. Rotation runs first, so approach
 * and getSpeedForTurnAngle read the angleToMarker this frame's turn left behind.
 */
using static JALNERO.Core.Data.GameState.ShipStateData;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical.Ship.AI.Pathing;
using JALNERO.Core.Tactical.Ship.Formations;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.Movement
{
    /// <summary>
    /// Not a MonoBehaviour, so nothing here updates unless the owner calls ManualUpdate each frame.
    /// Helm speed, velocity and turn rates persist in fields between calls.
    /// </summary>
    [System.Serializable]
    public class ShipControl
    {
        /// <summary>
        /// Owning ship's controller; every read of transform, AI metrics, flight data, caches and
        /// stock goes through it.
        /// </summary>
        private OperationsControl ops;

        /// <summary>
        /// Child of the ship transform whose world rotation is the heading to turn toward.
        /// workOutRotationToTarget writes it and rotateToTarget reads it.
        /// </summary>
        public GameObject rotationMarker;
        /// <summary>
        /// Signed per-axis degrees still to turn, each wrapped into -180..180. It is reset to zero
        /// once the ship is within 1 degree of the marker, or when the waypoint snaps rotation.
        /// </summary>
        public Vector3 angleToTargetMarker = Vector3.zero;
        /// <summary>
        /// Current per-axis turn rate in degrees per second, carried across frames so turns build
        /// up and brake rather than jump. It is bounded to plus or minus the turn speed.
        /// </summary>
        private Vector3 rotationRateVector = Vector3.zero;
        /// <summary>
        /// Degrees each axis would still sweep before its turn rate reaches zero, recomputed on
        /// every rotation step.
        /// </summary>
        private Vector3 degreesToStopVector = Vector3.zero;
        /// <summary>
        /// Dividing by an inertia scaled by 0.35 makes each per-frame velocity step about 2.9 times
        /// larger on that axis (1 / 0.35).
        /// </summary>
        private float decelerationModifier = 0.35f; //how much more slowly a ship will decelerate (at 0.35 it is slowing down 3x as slow on that axis)
        /// <summary>
        /// Inertia read from the flight characteristics cache each ApproachTarget call, before the
        /// per-axis copies are taken.
        /// </summary>
        private float modifiedMovementInertia;
        /// <summary>
        /// Buffed movement speed, written and read only inside getHelmSpeedForDistance.
        /// </summary>
        private float tempMaxMovementSpeed;
        /// <summary>
        /// Refreshed at the start of every ManualUpdate. Null when the pather has nothing left,
        /// which levels the marker and drops the helm to zero.
        /// </summary>
        private Waypoint targetWaypoint;

        //Movement control variables
        private float helmSpeed;
        /// <summary>
        /// Helm setting as a fraction of movement speed, e.g. 0.5; helmSpeed holds the same setting
        /// in world units per second.
        /// </summary>
        private float helmSpeedNormalised;
        /// <summary>
        /// Total angle in degrees between marker and ship, updated inside the rotation loop. The
        /// snap-rotation path does not update it, so there it keeps its last value.
        /// </summary>
        public float angleToMarker;
        /// <summary>
        /// Cached turn speed taken once in the constructor, or from imported state; later buff
        /// changes do not reach it.
        /// </summary>
        private float rotationRate;
        /// <summary>
        /// Desired velocity in world units per second, built from direction times helm speed plus
        /// the waypoint's own motion.
        /// </summary>
        public Vector3 targetMotionVector = Vector3.zero;
        /// <summary>
        /// Magnitude of movementRateVector, kept in step by setMovementRateVector.
        /// </summary>
        public float movementRate;

        /// <summary>
        /// Distance covered this frame, derived from movementRate before the translation is
        /// applied.
        /// </summary>
        public float lastDistanceMoved;


        /// <summary>
        /// Creates one marker GameObject per ShipControl at the ship's local origin. It moves with
        /// the ship, so only its rotation carries meaning.
        /// </summary>
        public ShipControl(OperationsControl ops)
        {
            this.ops = ops;
            rotationMarker = new GameObject();
            rotationMarker.name = "Rotation Target Marker";
            rotationMarker.transform.parent = ops.myTransform;
            rotationMarker.transform.localPosition = Vector3.zero;
            rotationRate = ops.flightCharacteristicsCache.getTurnSpeed();
        }

        /// <summary>
        /// Exposes the 0.35 factor applied to inertia on axes that must slow or reverse.
        /// </summary>
        public float GetDecelerationModifier()
        {
            return decelerationModifier;
        }

        /// <summary>
        /// World-space velocity actually applied each frame; ApproachTarget eases it toward
        /// targetMotionVector.
        /// </summary>
        public Vector3 movementRateVector = Vector3.zero;
        /// <summary>
        /// Rotation facing along the flow direction, compared with the waypoint heading for
        /// fighter-class ships.
        /// </summary>
        private Quaternion rotationFromFlow;

        /// <summary>
        /// Default turns and then moves, while RotateOnly turns and clears velocity. Immobilised
        /// clears velocity without turning. Any other override value leaves both rotation and
        /// velocity untouched here.
        /// </summary>
        public void ManualUpdate()
        {
            // Fetched first because both the rotation and approach steps read targetWaypoint.
            targetWaypoint = ops.aiControl.pather.getNextWaypoint(true);

            // Cleared every frame so a snap-position or missing waypoint never reuses an earlier
            // frame's flow.
            currentFlow = Vector3.zero;

            if (targetWaypoint != null && !targetWaypoint.snapPosition)
            {
                // Normalised, so currentFlow is always either zero or a unit vector.
                currentFlow = ops.aiControl.pather.GetFlowDirection(targetWaypoint.getPosition()).normalized;
            }

            if (ops.databaseShip.shipStock.movementOverride == CommandMovementOverride.Default ||
                ops.databaseShip.shipStock.movementOverride == CommandMovementOverride.RotateOnly)
            {
                rotateToTarget();
            }

            if (ops.databaseShip.shipStock.movementOverride == CommandMovementOverride.Default)
            {
                ApproachTarget();
            }
            else if (ops.databaseShip.shipStock.movementOverride == CommandMovementOverride.Immobilised ||
                     ops.databaseShip.shipStock.movementOverride == CommandMovementOverride.RotateOnly)
            {
                // Only the stored velocity is cleared; ApproachTarget is skipped, so the ship is
                // not translated this frame.
                setMovementRateVector(Vector3.zero);
            }
        }

        /// <summary>
        /// Converts a fraction of cached movement speed into units per second, e.g. 0.5 with a
        /// movement speed of 40 gives 20. Settings are not clamped, so a value above 1 gives a helm
        /// speed above the ship's movement speed.
        /// </summary>
        public void setHelmSpeedNormalised(float speedSetting)
        {
            if (speedSetting == 0)
            {
                helmSpeed = 0;
                helmSpeedNormalised = 0;
                return;
            }

            float maxSpeed = speedSetting * ops.flightCharacteristicsCache.getMovementSpeed();
            helmSpeed = maxSpeed;
            helmSpeedNormalised = speedSetting;
        }

        public float getHelmSpeed()
        {
            return helmSpeed;
        }

        public float getHelmSpeedNormalised()
        {
            return helmSpeedNormalised;
        }

        /// <summary>
        /// Lowers maxSpeed when travel to the target is shorter than the turn demand. Turn demand
        /// is angleToMarker * 1.8 / rotationRate; travel is distance / (movementSpeed * maxSpeed).
        /// Example: angle 90 and rate 45 give 3.6, while distance 100, speed 50 and maxSpeed 1 give
        /// 2, so the result is 2 / 3.6 ≈ 0.56. A maxSpeed or movement speed of 0 makes travel
        /// infinite or NaN, the comparison fails, and maxSpeed is returned.
        /// </summary>
        public float getSpeedForTurnAngle(float maxSpeed)
        {
            float degreesToStopMultiplier = 1.8f;
            float angleToTurnToField = 0f;

            //Find out how many degrees we need to stop turning
            if (rotationRate > 0)
            {
                // With rotationRate 0 or less the turn demand stays 0 and no scaling happens.
                angleToTurnToField = (angleToMarker * degreesToStopMultiplier) / rotationRate;
            }

            //Find out how many degrees we have to turn
            float speedSetting =
                ops.aiControl.metrics.distanceToTarget /
                ((ops.flightCharacteristicsCache.getMovementSpeed() * maxSpeed));

            if (speedSetting < angleToTurnToField)
            {
                maxSpeed = (speedSetting / angleToTurnToField) * maxSpeed;
            }

            return maxSpeed;
        }

        /// <summary>
        /// Works out how to rotate towards the next waypoint or the target.
        /// However, a rotation won't necessarily happen! Dependant on:
        /// - ops Type
        /// - Active AIState
        /// - Sensors
        /// </summary>
        public void workOutRotationToTarget()
        {
            // primarily for fighters
            //do we have a waypoint that we should be flying towards?
            if (targetWaypoint != null)
            {
                // Holding station or having no move action levels the marker to the ship's current
                // yaw with zero pitch and roll. The ship then settles level without changing
                // heading.
                if (ops.aiControl.getManeouverBehaviour() == ManeouverBehaviours.HoldStation
                    || ops.aiControl.state.GetMoveAction() == MoveActions.None)
                {
                    //if we've been told to hold position then stay where we are
                    rotationMarker.transform.rotation =
                        Quaternion.Euler(new Vector3(0, ops.myTransform.rotation.eulerAngles.y, 0));
                    return;
                }

                // A waypoint that snaps rotation leaves the marker untouched; rotateToTarget then
                // turns straight to the waypoint rotation instead.
                if (targetWaypoint.snapRotation == false)
                {
                    Transform cachedRotationMarker = rotationMarker.transform;
                    // A matchRotationDistance of 0 means the waypoint rotation is matched at any
                    // distance.
                    if (targetWaypoint.matchRotation &&
                        (targetWaypoint.matchRotationDistance == 0 ||
                         Vector3.Distance(targetWaypoint.getPosition(), ops.myTransform.position) < targetWaypoint.matchRotationDistance))
                    {
                        cachedRotationMarker.rotation = targetWaypoint.getRotation();
                    }
                    else
                    {
                        // The marker sits at the ship's origin, so LookAt yields the heading from
                        // ship to waypoint.
                        cachedRotationMarker.LookAt(targetWaypoint.getPosition());
                        
                        // Flow steering only applies to ships of the Fighter weight class.
                        if (currentFlow != Vector3.zero &&
                            ops.shipData.weightClass == WeightClass.Fighter)
                        {
                            rotationFromFlow = Quaternion.LookRotation(currentFlow);

                            // Outside fighter mode the flow direction always overrides the
                            // waypoint heading. Fighters use it only if it is within 90
                            // degrees of the waypoint heading.
                            if (Quaternion.Angle(cachedRotationMarker.rotation, rotationFromFlow) <
                                90 || ops.databaseShip.shipData.flightMode != FlightModes.Fighter)
                            {
                                // Unity reports Euler x in 0..360, where values above 180 are nose
                                // up. Clamping each half keeps pitch within maxFlowPitchAngle of
                                // level, e.g. x 300 becomes 335 (25 up) and x 40 becomes 25.
                                var clampedAngle = rotationFromFlow.eulerAngles.x;
                                if (clampedAngle > 180)
                                {
                                    clampedAngle = Mathf.Clamp(clampedAngle, 360 - maxFlowPitchAngle,
                                        360);
                                }
                                else
                                {
                                    clampedAngle = Mathf.Clamp(clampedAngle, 0,
                                        maxFlowPitchAngle);
                                }

                                // HACK The Location of the flow is done here because then we can be certain that the
                                // Target direction of the ops has been calculated
                                cachedRotationMarker.rotation = Quaternion.Euler(
                                    clampedAngle,
                                    rotationFromFlow.eulerAngles
                                        .y, 0);
                            }
                        }

                        // This depends on enum ordering: every weight class below Frigate may fly
                        // backwards.
                        if (ops.shipData.weightClass < WeightClass.Frigate)
                        {
                            // Fly backwards when this ship's own move action says so, or when it
                            // belongs to another ship's formation whose owner is moving backwards.
                            if (ops.aiControl.state.GetMoveAction() ==
                                MoveActions.ToPositionBackwards ||
                                (!ops.formationNode.isAssignedToOwn(FormationType.Formation) &&
                                 ops.formationNode.getAssignedFormation(FormationType.Formation).GetOwner().aiControl
                                     .state.GetMoveAction() ==
                                 MoveActions.ToPositionBackwards))
                            {
                                cachedRotationMarker.Rotate(cachedRotationMarker.up,
                                    180); //rotate the target marker so we fly towards it backwards
                            }
                        }
                    }

                    // Broadside handling only applies while attack-orbiting with a single waypoint
                    // left.
                    if (ops.aiControl.state.GetMoveAction() == MoveActions.AttackOrbit &&
                        ops.aiControl.pather.waypoints.Count == 1)
                    {
                        // Local rotation relative to the ship, so y is the remaining yaw in the
                        // 0..360 range.
                        Vector3 targetRotation = cachedRotationMarker.localRotation.eulerAngles;

                        // Leaving weapons range clears the side choice, so a new side is picked on
                        // the next approach.
                        if (!withinWeaponsRange())
                        {
                            //We're past attacking, dont need any side decisions
                            ops.aiControl.pather.broadsideOption = BroadsideOptions.Unset;

                            //we're not in range of our prey, point normally
                            return;
                        }
                        else
                        {
                            // Between weapons range and engagement range nothing more happens and
                            // the marker keeps its heading; only inside engagement range is a roll
                            // added.
                            if (withinEngagementRange())
                            {
                                // The side is picked once and kept while set. A marker yaw
                                // strictly between 0 and 180 picks Port; anything else, including
                                // exactly 0, picks Starboard.
                                if (ops.aiControl.pather.broadsideOption == BroadsideOptions.Unset)
                                {
                                    //this is where we do the logic as to which side to face the target
                                    if (targetRotation.y > 0 && targetRotation.y < 180)
                                    {
                                        ops.aiControl.pather.broadsideOption = BroadsideOptions.Port;
                                    }
                                    else
                                    {
                                        ops.aiControl.pather.broadsideOption = BroadsideOptions.Starboard;
                                    }
                                }


                                //work out how much we have to rotate to face the target
                                Quaternion originalRotation = ops.myTransform.rotation;
                                // Roll is zeroed only around the InverseTransformPoint call and
                                // restored straight after. The target is measured in a level frame
                                // while the visible rotation is unchanged.
                                ops.myTransform.rotation = Quaternion.Euler(new Vector3(ops.myTransform.eulerAngles.x,
                                    ops.myTransform.eulerAngles.y, 0));
                                Vector3 localTargetLocation =
                                    ops.myTransform.InverseTransformPoint(
                                        ops.aiControl.getSingleTarget().transform.position) - Vector3.zero;
                                ops.myTransform.rotation = originalRotation;

                                // Atan2(y, x) gives the target's angle around the ship's forward
                                // axis in degrees, since 57.29578 converts radians to degrees.
                                float rotationToTarget =
                                    57.29578f * Mathf.Atan2(localTargetLocation.y,
                                        localTargetLocation
                                            .x); // work out how much we have to rotate to face the target

                                //We add or subtract to get us to 90 degrees on the broadside we need
                                if (rotationToTarget < -90)
                                {
                                    // Example: -135 becomes 45 and 120 becomes -60, so the roll
                                    // always ends within -90..90.
                                    rotationToTarget += 180;
                                }
                                else if (rotationToTarget > 90)
                                {
                                    rotationToTarget -= 180;
                                }

                                // Only roll changes; the marker keeps its yaw and pitch.
                                cachedRotationMarker.rotation = Quaternion.Euler(new Vector3(
                                    cachedRotationMarker.eulerAngles.x,
                                    cachedRotationMarker.eulerAngles.y,
                                    rotationToTarget));
                            }
                        }
                    }
                    else if (ops.aiControl.state.GetMoveAction() == MoveActions.Formation &&
                             ops.aiControl.metrics.distanceToTarget < ops.radius * 4)
                    {
                        // In formation and within four radii of the slot, match the slot rotation;
                        // a distance of 0 means no distance limit.
                        if (targetWaypoint.matchRotation &&
                            (ops.aiControl.metrics.distanceToTarget < targetWaypoint.matchRotationDistance ||
                             targetWaypoint.matchRotationDistance == 0))
                        {
                            cachedRotationMarker.rotation = targetWaypoint.getRotation();
                        }
                    }
                    else if (ops.aiControl.state.GetMoveAction() != MoveActions.None &&
                             ops.aiControl.metrics.distanceToTarget < ops.movementPositionBlur &&
                             !targetWaypoint.matchRotation)
                    {
                        // Inside the blur distance the marker takes the ship's own rotation. The
                        // ship holds its heading instead of chasing a LookAt toward a point it is
                        // nearly on.
                        cachedRotationMarker.rotation = ops.myTransform.rotation;
                    }
                }
            }
            else
            {
                // No waypoint levels the marker at the current yaw, the same as the hold-station
                // case.
                rotationMarker.transform.rotation =
                    Quaternion.Euler(new Vector3(0, ops.myTransform.rotation.eulerAngles.y, 0));
            }
        }

        /// <summary>
        /// Each step measures per-axis error, updates per-axis turn rate with acceleration, braking
        /// and a cap, then integrates. Ships whose raw turn speed is 0 return before the marker is
        /// updated, so they never turn.
        /// </summary>
        public void rotateToTarget()
        {
            if (ops.shipData.flightCharacteristics.turnSpeed == 0)
            {
                return;
            }

            workOutRotationToTarget();

            // Cached, possibly buffed, turn speed that caps every axis in degrees per second.
            float turnSpeed = ops.flightCharacteristicsCache.getTurnSpeed();

            //check if we're a target, being played for a capture, and slow our turn accordingly
            OperationsControl captureTargetOps = ops.aiControl.getSingleTargetOps();

            if (captureTargetOps != null &&
                captureTargetOps.databaseShip.shipStock.ops.aiControl.isCapturing(ops))
            {
                // Quarters turn speed, e.g. 60 becomes 15 degrees per second.
                turnSpeed *= 0.25f;
            }

            //work out how many rotations to do per frame to maintain 60fps each gamespeed
            float deltaTime;
            int iterations;

            // Above normal time scale, the step repeats with the real frame time, e.g. scale 3
            // gives three steps of unscaled delta. Each step stays as small as at normal speed; at
            // scale 1 or below, one scaled step is used.
            if (Time.timeScale > 1f)
            {
                deltaTime = Time.unscaledDeltaTime;

                iterations = Mathf.RoundToInt(Time.timeScale);
            }
            else
            {
                deltaTime = Time.deltaTime;
                iterations = 1;
            }

            //and rotate the ship towards its rotation marker
            if (targetWaypoint == null || targetWaypoint.snapRotation == false)
            {
                //cache our rotation marker rotation
                var cachedRotation = rotationMarker.transform.rotation;

                // Rotating the ship drags its child marker's world rotation along with it.
                // Restoring the cached rotation after each step keeps the goal fixed across
                // iterations.
                for (int i = 0; i < iterations; i++)
                {
                    angleToMarker = Quaternion.Angle(rotationMarker.transform.rotation, ops.myTransform.rotation);

                    // Within 1 degree no rate update runs. rotationRateVector keeps its value
                    // unapplied and angleToTargetMarker is zeroed.
                    if (angleToMarker > 1)
                    {
                        Vector3 currentRotationEuler = ops.myTransform.rotation.eulerAngles;
                        Vector3 targetRotationEuler = rotationMarker.transform.eulerAngles;

                        //work out how many degrees we need to rotate to look at our rotation marker
                        for (int xyz = 0; xyz < 3; xyz++)
                        {
                            // Pitch and yaw are measured against the marker, but roll is measured
                            // against zero. The marker's own roll therefore only counts toward
                            // angleToMarker, not this per-axis error.
                            if (xyz < 2)
                            {
                                angleToTargetMarker[xyz] = targetRotationEuler[xyz] - currentRotationEuler[xyz];
                            }
                            else
                            {
                                angleToTargetMarker[2] = 0 - ops.myTransform.rotation.eulerAngles.z;
                            }

                            // Wrapping takes the shorter way round: target 10 and current 350 give
                            // -340, which becomes 20.
                            if (angleToTargetMarker[xyz] > 180)
                            {
                                angleToTargetMarker[xyz] = angleToTargetMarker[xyz] - 360;
                            }
                            else if (angleToTargetMarker[xyz] < -180)
                            {
                                angleToTargetMarker[xyz] = angleToTargetMarker[xyz] + 360;
                            }
                        }

                        if (ops.hasDebugOutput())
                        {
                            Debug.Log("Current:" + currentRotationEuler);
                            Debug.Log("Target:" + targetRotationEuler);
                            Debug.Log("Angle to target marker:" + angleToTargetMarker);
                        }

                        //Work out how many degrees it will take us to stop
                        for (int xyz = 0; xyz < 3; xyz++)
                        {
                            // Braking distance is rate squared times inertia over turn speed, e.g.
                            // rate 30, inertia 2 and turn speed 60 give 30 degrees.
                            float currentRotationRateVectorValue = rotationRateVector[xyz];
                            float angleToTargetMarkerValue = angleToTargetMarker[xyz];

                            float absCurrentRotationRateVectorValue =
                                Mathf.Abs(currentRotationRateVectorValue);
                            float absAngleToTargetMarker = Mathf.Abs(angleToTargetMarkerValue);
                            // Per-step change grows with the current rate but never drops below
                            // turnSpeed / turnInertia. Turn speed 60, inertia 2, rate 0 and a 0.02
                            // s frame add 30 * 0.02 = 0.6 degrees per second.
                            float decelerationAmount =
                                Mathf.Max(absCurrentRotationRateVectorValue,
                                    (turnSpeed / ops.flightCharacteristicsCache.getTurnInertia())) * deltaTime;

                            //find out how many degrees it will take us to stop clockwise
                            degreesToStopVector[xyz] = (absCurrentRotationRateVectorValue / turnSpeed * ops.flightCharacteristicsCache.getTurnInertia()) * absCurrentRotationRateVectorValue;

                            // Settling needs both an error under 0.05 degrees and a rate smaller
                            // than one step's change, so a fast swing through the marker is not
                            // frozen.
                            if (absAngleToTargetMarker < 0.05f && absCurrentRotationRateVectorValue < decelerationAmount)
                            {
                                //if we're pretty much facing our marker, then settle
                                currentRotationRateVectorValue = 0;
                            }
                            else if (absAngleToTargetMarker > degreesToStopVector[xyz])
                            {
                                // Still beyond the braking distance, so accelerate toward the
                                // marker on this axis, capped at plus or minus turnSpeed.
                                if (angleToTargetMarkerValue < 0)
                                {
                                    if (currentRotationRateVectorValue > -turnSpeed)
                                    {
                                        currentRotationRateVectorValue -= decelerationAmount;
                                    }

                                    if (currentRotationRateVectorValue < -turnSpeed)
                                    {
                                        currentRotationRateVectorValue = -turnSpeed;
                                    }
                                }
                                else if (angleToTargetMarkerValue > 0)
                                {
                                    if (currentRotationRateVectorValue < turnSpeed)
                                    {
                                        currentRotationRateVectorValue += decelerationAmount;
                                    }

                                    if (currentRotationRateVectorValue > turnSpeed)
                                    {
                                        currentRotationRateVectorValue = turnSpeed;
                                    }
                                }
                            }
                            else if (angleToTargetMarkerValue >= 0 && currentRotationRateVectorValue > 0)
                            {
                                //clockwise rotation
                                if (currentRotationRateVectorValue > -turnSpeed)
                                {
                                    // Inside the braking distance while still turning toward the
                                    // marker, brake by one step, which may carry the rate past
                                    // zero but not beyond the cap. A rate pointing away from the
                                    // marker here matches no branch and is kept.
                                    currentRotationRateVectorValue -= decelerationAmount;
                                }

                                if (currentRotationRateVectorValue < -turnSpeed)
                                {
                                    currentRotationRateVectorValue = -turnSpeed;
                                }
                            }
                            else if (angleToTargetMarkerValue <= 0 && currentRotationRateVectorValue < 0)
                            {
                                //Anti-Clockwise Rotation
                                if (currentRotationRateVectorValue < turnSpeed)
                                {
                                    currentRotationRateVectorValue += decelerationAmount;
                                }

                                if (currentRotationRateVectorValue > turnSpeed)
                                {
                                    currentRotationRateVectorValue = turnSpeed;
                                }
                            }

                            rotationRateVector[xyz] = currentRotationRateVectorValue;
                        }

                        for (int xyz = 0; xyz < 3; xyz++)
                        {
                            // Integrate each axis and wrap back into -180..180 before building the
                            // quaternion.
                            currentRotationEuler[xyz] += rotationRateVector[xyz] * deltaTime;

                            if (currentRotationEuler[xyz] > 180)
                            {
                                currentRotationEuler[xyz] = currentRotationEuler[xyz] - 360;
                            }
                            else if (currentRotationEuler[xyz] < -180)
                            {
                                currentRotationEuler[xyz] = currentRotationEuler[xyz] + 360;
                            }
                        }

                        ops.myTransform.rotation =
                            Quaternion.Euler(currentRotationEuler);
                    }
                    else
                    {
                        angleToTargetMarker = Vector3.zero;
                    }

                    rotationMarker.transform.rotation = cachedRotation;
                }
            }
            else
            {
                // Snap rotation has no momentum: the ship turns at a constant rotationRate degrees
                // per second straight to the waypoint rotation.
                angleToTargetMarker = Vector3.zero;
                for (int i = 0; i < iterations; i++)
                {
                    ops.myTransform.rotation =
                        Quaternion.RotateTowards(ops.myTransform.rotation,
                            targetWaypoint.getRotation(), rotationRate * deltaTime);
                }
            }
        }

        /// <summary>
        /// True when this frame's desired direction came from flow. Since currentFlow is
        /// normalised, any nonzero flow also passes the 0.95 check, putting every axis on reduced
        /// inertia.
        /// </summary>
        private bool usingFlow;
        /// <summary>
        /// Unit flow direction at the waypoint, or zero, set in ManualUpdate.
        /// </summary>
        public Vector3 currentFlow = Vector3.zero;
        /// <summary>
        /// Largest pitch in degrees, up or down, that flow steering may give the marker.
        /// </summary>
        private float maxFlowPitchAngle = 25;
        /// <summary>
        /// Per-axis inertia recomputed each ApproachTarget call, reduced on axes that must slow or
        /// reverse.
        /// </summary>
        public float modifiedMovementInertiaX;
        public float modifiedMovementInertiaY;
        public float modifiedMovementInertiaZ;
        /// <summary>
        /// Direction of the remaining velocity change; its absolute components share acceleration
        /// between the axes.
        /// </summary>
        private Vector3 normalizedMovementRateDifference;

        /// <summary>
        /// Picks a speed cap and helm speed, builds the desired velocity, then eases
        /// movementRateVector toward it per axis. Finally it translates the ship, folding in any
        /// jump offset.
        /// </summary>
        public void ApproachTarget()
        {
            targetMotionVector = Vector3.zero;

            if (targetWaypoint != null)
            {
                // Cap as a fraction of movement speed, starting at full. It is lowered by waypoint
                // rules, reversing and stopping distance, then raised to the waypoint minimum.
                float autoMaxSpeedLimit = 1;
                float minSpeed = targetWaypoint.minimumSpeed;

                // A speedLimitDistance of 0 applies the waypoint limit everywhere; otherwise it
                // applies only closer than that distance.
                if (targetWaypoint.speedLimitDistance == 0 ||
                    targetWaypoint.speedLimitDistance > ops.aiControl.metrics.distanceToTarget)
                {
                    autoMaxSpeedLimit = targetWaypoint.speedLimit;
                }

                // Reads this frame's angleToMarker. This assignment replaces the previous cap
                // rather than taking the lower, so it can also raise it.
                if (targetWaypoint.approachAngle > 0 && angleToMarker > targetWaypoint.approachAngle)
                {
                    autoMaxSpeedLimit = targetWaypoint.outsideApproachAngleSpeedLimit;
                }

                // Velocity more than 120 degrees from the nose means the ship is largely moving
                // backwards; any cap above 0.5 becomes 0.6.
                if (Vector3.Angle(movementRateVector, ops.myTransform.forward) > 120 && autoMaxSpeedLimit > 0.5f)
                {
                    autoMaxSpeedLimit = 0.6f;
                }

                // Stopping-distance cap from getMaxSpeed, e.g. 0.4 beats a waypoint limit of 0.8.
                float speedLimit = getMaxSpeed();
                if (speedLimit < autoMaxSpeedLimit)
                {
                    autoMaxSpeedLimit = speedLimit;
                }

                // minimumSpeed overrides every earlier cap: a cap of 0.4 with a minimum of 0.5
                // gives 0.5.
                if (minSpeed > autoMaxSpeedLimit)
                {
                    autoMaxSpeedLimit = minSpeed;
                }

                //If we need to interpolate our position
                if (!targetWaypoint.snapPosition)
                {
                    //Work out the Target Motion Vector
                    if (currentFlow != Vector3.zero)
                    {
                        // targetMotionVector is still zero and currentFlow has length 1, so the
                        // lerp and normalise leave just the flow direction.
                        targetMotionVector =
                            Vector3.Normalize(Vector3.Lerp(targetMotionVector, Vector3.Normalize(currentFlow),
                                currentFlow.magnitude));
                        usingFlow = true;
                    }
                    else
                    {
                        targetMotionVector = (targetWaypoint.getPosition() - ops.myTransform.position).normalized;
                        usingFlow = false;
                    }
                    
                    // Missiles always fly nose first at full helm. Fighters and capital ships
                    // compute helm below, and other modes keep the helm from earlier frames.
                    switch (ops.shipData.flightMode)
                    {
                        case FlightModes.Missile:
                            setHelmSpeedNormalised(1.0f);
                            targetMotionVector = ops.myTransform.forward;
                            break;
                        case FlightModes.Fighter:
                        case FlightModes.CapitalShip:
                            //And Work Out How Fast We Want To Go To Get There          
                            if (ops.databaseShip.shipData.flightCharacteristics.movementSpeed > 0)
                            {
                                //Snap To Position 
                                if (ops.aiControl.metrics.distanceToTarget < ops.movementPositionBlur)
                                {
                                    // Inside movementPositionBlur the ship drops to minimum speed,
                                    // and correctPosition nudges it onto the waypoint.
                                    setHelmSpeedNormalised(minSpeed);

                                    if (helmSpeedNormalised < minSpeed + 0.1)
                                    {
                                        correctPosition(targetWaypoint.getPosition());
                                    }
                                }
                                //Work Out How Fast We Want To Go, Based on the Amount We Need to Rotate To Stop By The Time We Get There
                                else
                                {
                                    // Farther out, helm comes from getSpeedForTurnAngle, so a
                                    // large remaining turn slows the approach.
                                    setHelmSpeedNormalised(getSpeedForTurnAngle(autoMaxSpeedLimit));
                                }
                            }
                            break;
                    }

                    //If we are holding station, or are not moving, we should stop ASAP;
                    if ((ops.aiControl.getManeouverBehaviour() == ManeouverBehaviours.HoldStation ||
                         ops.aiControl.getManeouverBehaviour() == ManeouverBehaviours.HoldStationAndRotate ||
                         ops.aiControl.state.GetMoveAction() == MoveActions.None) &&
                        ops.shipData.flightMode != FlightModes.Missile)
                    {
                        // Runs after the switch, so it overrides the helm just chosen.
                        setHelmSpeedNormalised(minSpeed);
                    }
                }
                //Otherwise move to the position ASAP
                else
                {
                    // The ship sits on the waypoint plus an offset shrinking at helm speed, e.g.
                    // an offset of 10 at 5 units per second is gone after 2 seconds.
                    setHelmSpeedNormalised(getSpeedForTurnAngle(autoMaxSpeedLimit));
                    ops.aiControl.snapPositionInterpolateOffset =
                        Vector3.MoveTowards(ops.aiControl.snapPositionInterpolateOffset, Vector3.zero,
                            getHelmSpeed() * Time.deltaTime);
                    ops.myTransform.position = targetWaypoint.getPosition() + ops.aiControl.snapPositionInterpolateOffset;
                }
            }
            else
            {
                // With no waypoint the helm is zero, so the desired velocity is zero and the ship
                // brakes under inertia.
                setHelmSpeedNormalised(0.0f);
            }

            //Correct For When Needing To Stop
            if (targetMotionVector == Vector3.zero &&
                ops.flightCharacteristicsCache.getMovementSpeed() != 0)
            {
                // Supplies a direction when neither flow nor waypoint gave one; a zero helm still
                // leaves it at zero.
                targetMotionVector = ops.myTransform.forward;
            }

            //Add the direction speed to get the target vector to get there
            targetMotionVector *= getHelmSpeed();
            if (targetWaypoint != null)
            {
                //Modify Position to take account for movement of the Grid (for Orbits)
                targetMotionVector += targetWaypoint.movementRateVector;    
            }
            

            //And apply movement inertia to work out how fast we can change our movement rate
            modifiedMovementInertia = ops.flightCharacteristicsCache.getMovementInertia();

            // Zero movement speed or zero inertia skips easing and zeroes velocity, which also
            // avoids dividing by a zero inertia below.
            if (ops.flightCharacteristicsCache.getMovementSpeed() != 0 && modifiedMovementInertia != 0)
            {
                modifiedMovementInertiaX = modifiedMovementInertia;
                modifiedMovementInertiaY = modifiedMovementInertia;
                modifiedMovementInertiaZ = modifiedMovementInertia;

                // An axis gets reduced inertia when its desired component opposes the current one,
                // or has the same sign but is smaller. A desired component of exactly 0 matches
                // none of these, so stopping an axis fully uses full inertia.
                if (usingFlow && currentFlow.magnitude > .95f ||
                    (targetMotionVector.x > 0 && movementRateVector.x < 0) ||
                    (targetMotionVector.x < 0 && movementRateVector.x > 0) ||
                    (targetMotionVector.x > 0 && movementRateVector.x > 0 &&
                     targetMotionVector.x < movementRateVector.x) ||
                    (targetMotionVector.x < 0 && movementRateVector.x < 0 &&
                     targetMotionVector.x > movementRateVector.x))
                {
                    modifiedMovementInertiaX *= decelerationModifier; //decelerate more slowly if stopping
                }

                if (usingFlow && currentFlow.magnitude > .95f ||
                    (targetMotionVector.y > 0 && movementRateVector.y < 0) ||
                    (targetMotionVector.y < 0 && movementRateVector.y > 0) ||
                    (targetMotionVector.y > 0 && movementRateVector.y > 0 &&
                     targetMotionVector.y < movementRateVector.y) ||
                    (targetMotionVector.y < 0 && movementRateVector.y < 0 &&
                     targetMotionVector.y > movementRateVector.y))
                {
                    modifiedMovementInertiaY *= decelerationModifier; //decelerate more slowly if stopping
                }

                if (usingFlow && currentFlow.magnitude > .95f ||
                    (targetMotionVector.z > 0 && movementRateVector.z < 0) ||
                    (targetMotionVector.z < 0 && movementRateVector.z > 0) ||
                    (targetMotionVector.z > 0 && movementRateVector.z > 0 &&
                     targetMotionVector.z < movementRateVector.z) ||
                    (targetMotionVector.z < 0 && movementRateVector.z < 0 &&
                     targetMotionVector.z > movementRateVector.z))
                {
                    modifiedMovementInertiaZ *= decelerationModifier; //decelerate more slowly if stopping
                }

                //get the normalized difference between where we're going and where we are going and use it to throttle accelation/deceleration rate
                normalizedMovementRateDifference = Vector3.Normalize(movementRateVector - targetMotionVector);

                // Each axis moves toward its target by speed / axisInertia * |share| * dt without
                // overshooting. For speed 100, inertia 4 reduced to 1.4, share 1 and 0.02 s, that
                // is 1.43 per frame instead of 0.5. A zero difference normalises to zero and
                // nothing changes.
                setMovementRateVector(new Vector3(
                    Mathf.MoveTowards(
                        movementRateVector.x, targetMotionVector.x,
                        ((ops.flightCharacteristicsCache.getMovementSpeed() / modifiedMovementInertiaX)) *
                        Mathf.Abs(normalizedMovementRateDifference.x) * Time.deltaTime),
                    Mathf.MoveTowards(
                        movementRateVector.y, targetMotionVector.y,
                        ((ops.flightCharacteristicsCache.getMovementSpeed() / modifiedMovementInertiaY)) *
                        Mathf.Abs(normalizedMovementRateDifference.y) * Time.deltaTime),
                    Mathf.MoveTowards(
                        movementRateVector.z, targetMotionVector.z,
                        ((ops.flightCharacteristicsCache.getMovementSpeed() / modifiedMovementInertiaZ)) *
                        Mathf.Abs(normalizedMovementRateDifference.z) * Time.deltaTime)));
            }
            else
            {
                setMovementRateVector(Vector3.zero);
            }

            // Matches the world-space velocity translation below; jump offsets are not counted.
            lastDistanceMoved = Time.deltaTime * movementRate;
            //And Finally Update Position
            //Check for Jump Prep
            if (ops.jumpController.jumpOffset != 0)
            {
                // The two local-z translations differ by the change in offset, e.g. old 5 and new
                // 8 shift the ship 3 units back along its own z on top of normal movement.
                Vector3 jumpOffsetVector = -(new Vector3(0, 0, ops.jumpController.jumpOffset));

                Vector3 oldJumpOffsetVector = new Vector3(0, 0, ops.jumpController.oldJumpOffset);

                ops.myTransform.Translate(oldJumpOffsetVector);

                ops.myTransform.Translate(movementRateVector * Time.deltaTime, Space.World);

                ops.myTransform.Translate(jumpOffsetVector);
            }
            else
            {
                // Outside jump preparation, ships without movement speed are never translated.
                if (ops.flightCharacteristicsCache.getMovementSpeed() != 0)
                {
                    ops.myTransform.Translate(movementRateVector * Time.deltaTime, Space.World);
                }
            }
        }

        /// <summary>
        /// Strict comparison, so exactly at max range this returns false; null is passed instead of
        /// target ship data.
        /// </summary>
        public bool withinWeaponsRange()
        {
            if (ops.aiControl.metrics.distanceToTarget < ops.getMaxWeaponsRange(null))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strict comparison against the ship's maximum engagement range.
        /// </summary>
        public bool withinEngagementRange()
        {
            if (ops.aiControl.metrics.distanceToTarget < ops.getMaxEngagementRange())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calculates the distance for a ship to fly towards its target.
        /// </summary>
        /// <param name="targetOps"></param>
        /// <param name="targetPoint"></param>
        /// <returns></returns>
        public float GetEngagementRange(OperationsControl targetOps, GameObject targetPoint)
        {
            // Collision range is both radii minus how far targetPoint sits from the target's
            // centre. For example, radii 50 and 20 with the point 10 from centre give 60.
            float collisionRange = targetOps.shipData.radius + (ops.shipData.radius -
                                                                Vector3.Distance(targetOps.myTransform.position, targetPoint.transform.position));

            //otherwise we've got to fly into position to attack it
            float targetRange;

            // Ships that can attack or repair use their max or min weapons range against the
            // target's data, less their own radius.
            if (ops.databaseShip.shipStock.canAttack() ||
                ops.databaseShip.shipStock.canRepair())
            {
                if (ops.databaseShip.shipStock.GetAttackRangeMode() == AttackRangeMode.MaxRange)
                {
                    targetRange = ops.getMaxWeaponsRange(targetOps.databaseShip.shipData) - ops.shipData.radius;
                }
                else
                {
                    targetRange = ops.getMinWeaponsRange(targetOps.databaseShip.shipData) - ops.shipData.radius;
                }
            }
            else
            {
                // Ships that can do neither use 1.5 times an armed target's engagement range.
                // Against an unarmed target they use their own radius plus two target radii.
                if (targetOps.databaseShip.shipStock.canAttack())
                {
                    targetRange = targetOps.getMaxEngagementRange() * 1.5f;
                }
                else
                {
                    targetRange = ops.shipData.radius + (targetOps.shipData.radius * 2);
                }
            }

            //if our engagement range is inside our collision range, just use the collision range (we can't get any closer).
            //Otherwise make the ship use the attack range
            if (targetRange < collisionRange)
            {
                // Effectively the larger of the two, e.g. a weapons range of 40 against a
                // collision range of 60 returns 60.
                return collisionRange;
            }

            return targetRange;
        }

        public void correctPosition(Vector3 targetPos)
        {
            // Moves at most 0.1 units per second of scaled time, enough only to trim small
            // residual errors.
            ops.myTransform.position = Vector3.MoveTowards(ops.myTransform.position, targetPos,
                0.1f * Time.deltaTime);
        }

        /// <summary>
        /// Both paths set the same pair of fields; the zero case merely skips computing the
        /// magnitude.
        /// </summary>
        public void setMovementRateVector(Vector3 rate)
        {
            if (rate == Vector3.zero)
            {
                movementRateVector = rate;
                movementRate = 0;
                return;
            }
            movementRateVector = rate;
            movementRate = movementRateVector.magnitude;
        }

        /// <summary>
        /// Uses the current speed and distance to target, with 1 as the upper bound.
        /// </summary>
        public float getMaxSpeed()
        {
            float speedLimit = 1;

            speedLimit = getHelmSpeedForDistance(ops.aiControl.metrics.distanceToTarget, speedLimit, movementRate);

            return speedLimit;
        }

        /// <summary>
        /// The movementRate parameter shadows the field of the same name; callers pass the speed to
        /// test.
        /// </summary>
        public float getHelmSpeedForDistance(float distance, float maxSpeed, float movementRate)
        {
            //how far does it take us to stop?
            tempMaxMovementSpeed = getMovementSpeed();
            // Current speed becomes a fraction of buffed max speed, and distance becomes seconds
            // at max speed. Stopping value is raw movementInertia times that fraction.
            float movementSpeedRate = movementRate / tempMaxMovementSpeed;

            //how many degrees will it take us to get where we need to get to, anyways?
            float distanceToTarget = distance / tempMaxMovementSpeed;

            //if it just doesn't take us that long to get to where we're going:
            float stoppingDistance = ops.shipData.flightCharacteristics.movementInertia * movementSpeedRate;

            // Example: max 100, current 50, inertia 4, distance 100 give 1 second against a
            // stopping value of 2, so the limit is 0.5. At rest with positive distance the
            // stopping value is 0 and maxSpeed is returned.
            if (distanceToTarget > stoppingDistance)
            {
                return maxSpeed;
            }

            float speedLimit = distanceToTarget / stoppingDistance;

            if (speedLimit > maxSpeed)
            {
                speedLimit = maxSpeed;
            }

            return speedLimit;
        }

        /// <summary>
        /// Raw movement speed times the systems max-speed buff. Within this class only
        /// getHelmSpeedForDistance calls it; other movement code reads the flight characteristics
        /// cache.
        /// </summary>
        public float getMovementSpeed()
        {
            return ops.shipData.flightCharacteristics.movementSpeed * ops.databaseShip.shipStock.GetSystems().getMaxSpeedBuff();
        }

        /// <summary>
        /// Raw turn speed times the systems turn-speed buff; rotation in this class uses the cached
        /// turn speed instead.
        /// </summary>
        public float getTurnSpeed()
        {
            return ops.shipData.flightCharacteristics.turnSpeed * ops.databaseShip.shipStock.GetSystems().getMaxTurnSpeedBuff();
        }

        /// <summary>
        /// Unbuffed value straight from the ship's flight characteristics, as is getMovementInertia
        /// below.
        /// </summary>
        public float getTurnInertia()
        {
            return ops.shipData.flightCharacteristics.turnInertia;
        }

        public float getMovementInertia()
        {
            return ops.shipData.flightCharacteristics.movementInertia;
        }

        /// <summary>
        /// Snapshot of eight fields. The marker rotation, rotationRateVector, currentFlow and
        /// per-axis inertia are not included.
        /// </summary>
        public ShipTacticalStateData.ShipControlStateData exportStateData()
        {
            return new ShipTacticalStateData.ShipControlStateData()
            {
                helmSpeed = this.helmSpeed,
                helmSpeedNormalised = this.helmSpeedNormalised,
                angleToMarker = this.angleToMarker,
                rotationRate = this.rotationRate,
                targetMotionVector = this.targetMotionVector,
                movementRate = this.movementRate,
                lastDistanceMoved = this.lastDistanceMoved,
                movementRateVector = this.movementRateVector,
            };
        }

        /// <summary>
        /// Restores the same eight fields. Anything outside the snapshot keeps this instance's
        /// current value, and rotationRate replaces the one set in the constructor.
        /// </summary>
        public void importStateData(ShipTacticalStateData.ShipControlStateData scsd)
        {
            this.helmSpeed = scsd.helmSpeed;
            this.helmSpeedNormalised = scsd.helmSpeedNormalised;
            this.angleToMarker = scsd.angleToMarker;
            this.rotationRate = scsd.rotationRate;
            this.targetMotionVector = scsd.targetMotionVector;
            this.movementRate = scsd.movementRate;
            this.lastDistanceMoved = scsd.lastDistanceMoved;
            this.movementRateVector = scsd.movementRateVector;
        }
    }
}
