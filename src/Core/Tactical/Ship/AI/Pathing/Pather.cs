/*
 * Builds and keeps the waypoint path that one AI-controlled ship follows, setting positions,
 * facings, speed caps and docking flags from the ship's current move action. createAIPath throws
 * the list away and rebuilds it. checkAIPath advances waypointProgress when the ship reaches the
 * first waypoint and then rebuilds, so the progress count decides which docking stages are
 * generated again. Obstacle data is fetched through ObstacleFinder at most once per frame and
 * feeds the flow-box steering in GetFlowDirection. The shared aiControl marker transform is moved
 * and turned over and over as a scratch tool, so its pose at any moment depends on which step last
 * used it.
 */
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship.AI.Pathing;

using JALNERO.Core.Tactical.Ship.Formations;
using JALNERO.Tactical;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Utility;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;

namespace JALNERO.Core.Tactical.Ship.AI.Pathing
{
    /// <summary>
    /// Path state for a single ship, paired with one OperationsControl and its AIControl through
    /// the constructor. The Sweeper and ObstacleFinder it creates both keep a reference back to
    /// this instance.
    /// </summary>
    [Serializable]
    public class Pather
    {
        [HideInInspector]
        public OperationsControl ops;
        [HideInInspector]
        public AIControl aiControl;
        /// <summary>
        /// Ordered path. Index 0 is the waypoint that checkAIPath tests for arrival and that speed
        /// limits are written to. Entries flagged isObstacle are avoidance detours rather than goal
        /// points.
        /// </summary>
        public List<Waypoint> waypoints = new List<Waypoint>();
        /// <summary>
        /// Cleared and then appended to waypoints during each rebuild in createAIPath.
        /// </summary>
        public List<Waypoint> tempWaypoints = new List<Waypoint>();
        /// <summary>
        /// Count of leading waypoints reached since the last reset. checkAIPath increments it, and
        /// the DockHangar and DockSurface cases read it to skip stages already passed. For example,
        /// DockSurface builds three waypoints at 0, two at 1 and only the final dock waypoint from
        /// 2 onward.
        /// </summary>
        public int waypointProgress = 0;
        /// <summary>
        /// Obstacle data from the last rebuild. It is null when shouldAvoid was false at that
        /// rebuild, and GetFlowDirection then treats the obstacle set as empty.
        /// </summary>
        public ObstaclesInfo obstaclesInfo;
        /// <summary>
        /// Rolling window of recent hit points on the same obstacle root, at most
        /// numberOfHitsToAverage long. findBestAvoidVector averages it so the avoidance point does
        /// not jump between frames.
        /// </summary>
        public List<Vector3> obstacleHits = new List<Vector3>();
        /// <summary>
        /// Root object of the obstacle hit last time. A different root restarts the obstacleHits
        /// window.
        /// </summary>
        public GameObject previousObstacleCollider = null;
        /// <summary>
        /// Window size for hit averaging. With 3, hits at x = 10, 12 and 14 average to 12, and a
        /// fourth hit first drops the oldest one.
        /// </summary>
        private int numberOfHitsToAverage = 3;

        /// <summary>
        /// Ships registered through addRepeller, each listed at most once.
        /// </summary>
        [HideInInspector]
        public List<OperationsControl> repellers;
        /// <summary>
        /// Broadside side used by ranged and orbit attacks. Once picked it stays fixed until the
        /// ship leaves weapons range or reset runs, so rebuilds keep presenting the same side.
        /// </summary>
        public BroadsideOptions broadsideOption = BroadsideOptions.Unset;
        private Sweeper sweeper;
        public ObstacleFinder obstacleFinder;
        public FlowProvider flowProvider;
        /// <summary>
        /// Length of the longest extent marker, computed on demand by
        /// findRadiusForMovementDirection; zero means it has not been computed yet.
        /// </summary>
        private float cachedForwardRadius;
        /// <summary>
        /// Ships counted as obstacles, fetched again on each GetFlowDirection call. Flow boxes
        /// whose owner is not in this set are ignored.
        /// </summary>
        private IList<OperationsControl> flowObstacles;
        private List<Vector3> tempOtherVectors;

        /// <summary>
        /// Flow boxes the ship is currently inside. Several can belong to the same other ship.
        /// </summary>
        public List<FlowBox> enteredFlowBoxes = new List<FlowBox>();
        /// <summary>
        /// Result of the per-owner selection in GetFlowDirection: at most one box per other ship,
        /// rebuilt on each call.
        /// </summary>
        public List<FlowBox> flowBoxShortlist = new List<FlowBox>();

        /// <summary>
        /// Applicable entered flow boxes grouped by the ship that owns them, so GetFlowDirection
        /// can choose one box per owner. It is cleared at the start of every call.
        /// </summary>
        private Dictionary<OperationsControl, List<FlowBox>> shipsWeEnteredFlowboxesOf = new Dictionary<OperationsControl, List<FlowBox>>();
        /// <summary>
        /// Movement vectors of the owners whose flow was added rather than reversed in the last
        /// GetFlowDirection call. Their average biases the final direction.
        /// </summary>
        List<Vector3> fbMotionVectors = new List<Vector3>();
        Vector3 fbMotionVectorsAverage = Vector3.zero;

        /// <summary>
        /// Binds this pather to its ship and AI and creates its helpers. repellers starts empty;
        /// the other lists start empty from their initialisers.
        /// </summary>
        public Pather(OperationsControl ops, AIControl aiControl)
        {
            this.ops = ops;
            this.aiControl = aiControl;
            this.repellers = new List<OperationsControl>();
            this.sweeper = new Sweeper(this);
            this.obstacleFinder = new ObstacleFinder(this);
        }

        /// <summary>
        /// Returns a steering direction built from the flow boxes the ship is inside. The result is
        /// zero when avoidance is off or no box contributes, and otherwise has length at most 1.
        /// One box per owning ship is chosen, each contributes its flow added or reversed, and the
        /// normalised average motion of the added owners is summed in.
        /// </summary>
        public Vector3 GetFlowDirection(Vector3 destination)
        {
            Vector3 dir = Vector3.zero;
            if (this.shouldAvoid())
            {
                // Measured from the ship to the destination; used only in the 45 degree angle test
                // below.
                Vector3 destDir = destination - ops.myTransform.position;
                flowBoxShortlist.Clear();
                FlowBox flowBoxShortList;
                shipsWeEnteredFlowboxesOf.Clear();

                // Every entered box is prepared with this call's destination and this ship before
                // ShouldApply and GetDestinationAngle are read, so those reads work from the
                // current destination.
                for (int i = 0; i < enteredFlowBoxes.Count; i++)
                {
                    enteredFlowBoxes[i].Prepare(destination, ops);
                }

                if (obstaclesInfo != null)
                {
                    flowObstacles = obstaclesInfo.getObstacleOps();
                }
                else
                {
                    flowObstacles = new List<OperationsControl>();
                }
                // A box counts only when its owner is in the current obstacle set and ShouldApply
                // allows it. TryAdd creates the owner's list once, and later boxes of the same
                // owner are appended to it.
                for (int i = 0;i<enteredFlowBoxes.Count;i++)
                {
                    if(flowObstacles.Contains(enteredFlowBoxes[i].ops)) // does the ship we are in the flow box for exist?
                    {
                        if(enteredFlowBoxes[i].ShouldApply()) //is it still valid to apply the modifier?
                        {
                            shipsWeEnteredFlowboxesOf.TryAdd(enteredFlowBoxes[i].ops, new List<FlowBox>());
                            shipsWeEnteredFlowboxesOf[enteredFlowBoxes[i].ops].Add(enteredFlowBoxes[i]);
                        }
                    }
                }
                //first parameter is the owning ship, the second is a pool of flowboxes to select from


                foreach (KeyValuePair<OperationsControl,List<FlowBox>> kvp in shipsWeEnteredFlowboxesOf)
                {
                    // Keeps the box with the smallest destination angle for this owner. On equal
                    // angles the earlier box stays, so angles 30, 12 and 12 keep the second box.
                    flowBoxShortList = null;
                    for (int i = 0;i<kvp.Value.Count;i++) //iterate through all the flowboxes that this ship is in
                    {
                        if (i == 0)
                            {
                                flowBoxShortList = kvp.Value[0];
                            }
                        if (kvp.Value[i].GetDestinationAngle() < flowBoxShortList.GetDestinationAngle()) //is this flowbox closer, angle wise, than the last one?
                        {
                            flowBoxShortList = kvp.Value[i]; //use this one shortlists the one flowbox of a pool for each ship that this ship is in
                        }

                    }
                    if (kvp.Value.Count > 0)
                    {
                        flowBoxShortlist.Add(flowBoxShortList); //adds just one flowbox per ship we are in that has a flowbox   
                    }


                }

                Vector3 fbDir = Vector3.zero;
                fbMotionVectors.Clear();
                for (int i = 0;i<flowBoxShortlist.Count;i++)
                {
                    
                    // Each shortlisted box contributes its flow direction. A zero direction adds
                    // nothing, and its owner's motion is not recorded.
                    fbDir = flowBoxShortlist[i].GetFlowDirection(destination, ops);
                    if (fbDir != Vector3.zero)
                    {
                        float a = Vector3.Angle(flowBoxShortlist[i].ops.shipControl.movementRateVector, destDir);
                        float b = Vector3.Angle(flowBoxShortlist[i].ops.shipControl.movementRateVector, fbDir);
                        // The flow is subtracted instead of added when three things hold: the
                        // owner moves more than 45 degrees away from our destination direction,
                        // the flow runs within 45 degrees of that motion, and the owner is above
                        // 0.2 of normalised helm speed. For example, owner motion at 90 degrees to
                        // destDir, flow 10 degrees off that motion and helm 0.5 give -fbDir.
                        if (a > 45 && b<45 && flowBoxShortlist[i].ops.shipControl.getHelmSpeedNormalised() > 0.2f)
                        {
                            dir = dir + -fbDir;
                        }
                        else
                        {
                            // Only added flows record their owner's motion, so reversed boxes take
                            // no part in the average used below.
                            fbMotionVectors.Add(flowBoxShortlist[i].ops.shipControl.movementRateVector);
                            dir = dir + fbDir;
                            
                        }
                        
                    }
                }


            }
            // The normalised average owner motion is added to the flow sum, and the total is
            // clamped to length 1. A flow of (0,0,0.6) with one owner moving along +z gives
            // (0,0,1.6), which is returned as (0,0,1).
            if (dir != Vector3.zero)
            {
                fbMotionVectorsAverage = VectorAverage.get(fbMotionVectors);
                dir += fbMotionVectorsAverage.normalized;
                if (dir.magnitude > 1)
                {
                    return dir.normalized;
                }
                else
                {
                    return dir;
                }
            }
            else
            {
                return dir;
            }

        }

        /// <summary>
        /// Adds a ship to repellers unless it is already there.
        /// </summary>
        public void addRepeller(OperationsControl otherOps)
        {
            if (!repellers.Contains(otherOps))
            {
                repellers.Add(otherOps);
            }
        }

        /// <summary>
        /// Returns the pather to an empty path. Progress restarts at the first docking stage, the
        /// broadside side can be picked again, and ships that checkAIPath excluded from obstacle
        /// checks count as obstacles again.
        /// </summary>
        public void reset()
        {
            waypointProgress = 0;
            waypoints.Clear();
            aiControl.AIObstacleExclude.Clear();
            broadsideOption = BroadsideOptions.Unset;
        }

        /// <summary>
        /// Linear scan for the entry nearest this ship by centre distance. It returns null for an
        /// empty list and keeps the earlier entry on ties.
        /// </summary>
        public OperationsControl getClosest(List<OperationsControl> opsList)
        {
            OperationsControl closest = null;
            float distance = 0;
            for (int i = 0; i < opsList.Count; i++)
            {
                if (closest == null)
                {
                    distance = Vector3.Distance(ops.transform.position, opsList[i].transform.position);
                    closest = opsList[i];
                }
                else
                {
                    float otherShipDistance = Vector3.Distance(ops.transform.position, opsList[i].transform.position);
                    if (otherShipDistance < distance)
                    {
                        distance = otherShipDistance;
                        closest = opsList[i];
                    }
                }
            }
            return closest;
        }

        /// <summary>
        /// Writes a firing position and facing into waypoint. The position is this ship's formation
        /// slot, pushed out along the line from the target point toward the formation's first ship;
        /// the facing looks at the target point.
        /// </summary>
        public void LoadWithRangedAttackPosition(Waypoint waypoint, OperationsControl targetOps, GameObject targetPoint)
        {
            Vector3 basePos = ops.formationNode.getAssignedFormation(FormationType.Formation).getWorldDestinationInFormation(ops);
            // The direction comes from the formation's first ship, not from this ship, so every
            // member that shares the target point is pushed along the same line.
            Vector3 firePositionVectorNormalised = Vector3.Normalize(ops.formationNode.getAssignedFormation(FormationType.Formation).GetFirst().myTransform.position - targetPoint.transform.position);
            Vector3 firePositionVector = Vector3.zero;

            float engagementRange = ops.shipControl.GetEngagementRange(targetOps, targetPoint);
            // The default push is 0.8 of engagement range, so a range of 1000 moves the slot 800
            // units out.
            firePositionVector = firePositionVectorNormalised * ((engagementRange) * 0.8f); //at the moment this brings back to the engagement range
            // Outside MaxRange mode, a ship already nearer its slot than that push uses its own
            // distance to the slot instead. With range 1000 and the ship 300 from its slot, the
            // push becomes 300.
            if (ops.databaseShip.shipStock.GetAttackRangeMode() != AttackRangeMode.MaxRange)
            {
                float distanceToBase = Vector3.Distance(ops.myTransform.position, basePos);
                if (distanceToBase < engagementRange * 0.8f)
                {
                    firePositionVector = firePositionVectorNormalised * (distanceToBase);
                }
            }
            basePos = basePos + firePositionVector;


            waypoint.setPosition(basePos);
            waypoint.setRotation(Quaternion.LookRotation(targetPoint.transform.position - basePos, Vector3.up));
            // Rotation matching is requested only when the target point is within 1.2 times
            // engagement range of the ship, which is 1200 units for a range of 1000. Farther away,
            // the waypoint carries the facing but does not demand it.
            if (Vector3.Distance(targetPoint.transform.position, ops.myTransform.position) < ((engagementRange) * 1.2f))
            {
                waypoint.matchRotation = true;
            }
            else
            {
                waypoint.matchRotation = false;
            }
        }

        /// <summary>
        /// Rebuilds waypoints for the current move action. It reads the old path end first,
        /// refreshes obstacle data, clears the list and adds the stage waypoints for the action. It
        /// then copies rotations onto avoidance waypoints and caps the speed limit on the first
        /// waypoint. checkAIPath calls it again after each arrival.
        /// </summary>
        public void createAIPath()
        {

            this.aiControl.clearDestinationPointCache();


            // These capture the previous path end before the list is cleared below. Only
            // AttackRunDecay reads them, to keep heading to the old end whenever a path existed.
            bool useOldPathFindingFirst = true;
            Vector3 firstPoint = new Vector3(0, 0, 0);

            Quaternion firstRot = Quaternion.identity;



            if (waypoints.Count > 0)
            {
                firstPoint = waypoints[waypoints.Count - 1].getPosition();//end position 
            }
            else
            {
                useOldPathFindingFirst = false;
            }
            tempWaypoints.Clear();
            getNextWaypoint(false);


            // shouldAvoid runs before the list is cleared, so a squadron owner's decision reads
            // disableAvoidance from the old path's next goal waypoint. Obstacle data is fetched
            // only if the finder built its list before this frame; a second rebuild in the same
            // frame keeps the previous obstaclesInfo.
            if (shouldAvoid())
            {
                if (obstacleFinder.aiObstaclesListCreated < Time.frameCount)
                {
                    obstaclesInfo = obstacleFinder.getObstaclesInfo();
                }
            }
            else
            {
                obstaclesInfo = null;
            }

            
            // Rebuilding starts from an empty list: every case below adds its own waypoints from
            // the current state instead of editing the old ones.
            clearWaypoints();
            waypoints.AddRange(tempWaypoints);
            // Lowest formation the ship is assigned to. The AttackRanged and Formation cases take
            // the first ship and the owner from it.
            Formation formation = ops.formationNode.getLowestFormationAssignment();

            switch (aiControl.state.GetMoveAction())
            {
                case MoveActions.None:
                    // A missile with no move action gets one waypoint 1000 units straight ahead
                    // along its current facing.
                    if (this.ops.shipData.flightMode == FlightModes.Missile)
                    {
                        this.aiControl.marker.transform.position = ops.transform.position;
                        this.aiControl.marker.transform.rotation = ops.transform.rotation;
                        this.aiControl.marker.transform.Translate(0, 0, 1000);
                        Waypoint waypoint = new Waypoint();
                        waypoint.setPosition(this.aiControl.marker.transform.position);
                        waypoints.Add(waypoint);
                    }
                    break;
                case MoveActions.Guard:
                    {
                        OperationsControl targetOpsGuard = aiControl.getSingleTargetOps();
                        GameObject targetPointGuard = aiControl.GetSingleTargetPoint();
                        Waypoint waypoint = new Waypoint();
                        // Standoff distance from the guarded ship: both radii plus 0.8 of minimum
                        // weapons range, for example 50 + 30 + 0.8 * 500 = 480. Inside that
                        // distance the ship holds its current position; outside it, the sweeper
                        // supplies a position around the guarded ship using that spacing.
                        float space = targetOpsGuard.radius + ops.radius + (ops.getMinWeaponsRange() * 0.8f);
                        if (Vector3.Distance(aiControl.getSingleTarget().transform.position, ops.transform.position) < space)
                        {
                            waypoint.setPosition(ops.transform.position);
                        }
                        else
                        {
                            waypoint.setPosition(sweeper.sweepAroundTargetForSpace(targetOpsGuard, targetOpsGuard.gameObject, space));
                        }

                        // A facing is fixed only when the guarded ship is not moving, meaning it
                        // has no move action or zero movement speed. The waypoint keeps just the
                        // yaw of the marker after its 180 degree turn, drops pitch and roll, and
                        // matches rotation from distance 1.
                        if (targetOpsGuard.aiControl.state.GetMoveAction() == MoveActions.None || 
                            targetOpsGuard.databaseShip.shipData.flightCharacteristics.movementSpeed == 0)
                        {
                            aiControl.marker.transform.localPosition = Vector3.zero;
                            aiControl.marker.transform.LookAt(aiControl.getSpecificTarget().transform);
                            aiControl.marker.transform.Rotate(0, 180, 0);//since forwards is really down the nose we rotate 180 so that we orient towards the ship we are guarding
                            waypoint.setRotation(Quaternion.Euler(0, aiControl.marker.transform.rotation.eulerAngles.y, 0));
                            waypoint.matchRotation = true;
                            waypoint.matchRotationDistance = 1;
                        }
                        waypoints.Add(waypoint);
                        break;
                    }

                case MoveActions.AttackRanged:
                    OperationsControl targetOpsRanged = aiControl.getSingleTargetOps();
                    GameObject targetPointRanged = aiControl.GetSingleTargetPoint();

                    // Positions come from the formation's first ship's target, so nothing is added
                    // in this case when that ship has no single target ops.
                    OperationsControl targetOpsLead = formation.GetFirst().aiControl.getSingleTargetOps();
                    GameObject targetPointLead = formation.GetFirst().aiControl.GetSingleTargetPoint();



                    if (aiControl.outputStateInfo)
                    {
                        Debug.Log(targetPointRanged.transform.position);
                        Debug.Log(aiControl.getTargettedPart());
                    }



                    if (targetOpsLead != null)
                    {
                        Waypoint waypoint;
                        // With no targeted part, the ship takes its formation firing slot from
                        // LoadWithRangedAttackPosition. With a part, it builds a standoff point
                        // around the part itself.
                        if (aiControl.getTargettedPart() == null)
                        {
                            waypoint = new Waypoint();

                            //fire position
                            LoadWithRangedAttackPosition(waypoint, formation.GetFirst().aiControl.getSingleTargetOps(), formation.GetFirst().aiControl.GetSingleTargetPoint());


                            waypoints.Add(waypoint);
                        }
                        else
                        {
                            waypoint = new Waypoint();
                            //adjust target projection point
                            aiControl.marker.transform.SetParent(aiControl.getSpecificTarget().transform);
                            aiControl.marker.transform.localPosition = Vector3.zero;
                            aiControl.marker.transform.localRotation = Quaternion.identity;
                            // The marker is pitched 50 degrees in the part's frame, turned at most
                            // 25 degrees toward the ship, then pushed out. The push is the target
                            // distance clamped between half and full engagement range: with range
                            // 1000, distances of 300, 700 and 1500 give 500, 700 and 1000.
                            aiControl.marker.transform.Rotate(-50, 0, 0);
                            aiControl.marker.transform.rotation = Quaternion.RotateTowards(aiControl.marker.transform.rotation, Quaternion.LookRotation(aiControl.marker.transform.InverseTransformPoint(ops.transform.position), aiControl.marker.transform.forward), 25);
                            aiControl.marker.transform.Translate(0, 0, Mathf.Min(Mathf.Max(ops.shipControl.GetEngagementRange(targetOpsRanged, targetPointRanged) * 0.5f, ops.aiControl.metrics.distanceToTarget), ops.shipControl.GetEngagementRange(targetOpsRanged, targetPointRanged)));


                            waypoint.setPosition(aiControl.marker.transform.position);

                            // The marker is put back under the ship and aimed at the part, so the
                            // waypoint facing points from the ship toward the part.
                            aiControl.marker.transform.SetParent(ops.transform);
                            aiControl.marker.transform.localPosition = Vector3.zero;
                            aiControl.marker.transform.LookAt(aiControl.getSpecificTarget().transform);
                            waypoint.setRotation(aiControl.marker.transform.rotation);
                            // When turret bias and target height agree (bias above 0.5 with the
                            // target higher, or below 0.5 with the target lower), pitch is removed
                            // from the facing and only yaw and roll remain.
                            if ((ops.assembler.turretBias.y > 0.5f && aiControl.getSpecificTarget().transform.position.y > ops.transform.position.y) ||
                            (ops.assembler.turretBias.y < 0.5f && aiControl.getSpecificTarget().transform.position.y < ops.transform.position.y))
                            {
                                //this is used if ships are in line and for some reason we are doing a broadside, as this will orient us better, I think the 0.5 is here so that it isn't triggered just because not all the engines are mounted to one side 
                                waypoint.setRotation(Quaternion.Euler(0, aiControl.marker.transform.rotation.eulerAngles.y, aiControl.marker.transform.rotation.eulerAngles.z));
                            }
                            waypoint.matchRotation = true;
                            // Rotation matching begins at twice engagement range, which is 2000
                            // units for a range of 1000.
                            waypoint.matchRotationDistance = ops.shipControl.GetEngagementRange(targetOpsRanged, targetPointRanged) * 2f;
                        }

                        // Broadside ships pick a side once. The side resets to Unset outside
                        // weapons range and is chosen only inside engagement range while unset.
                        // The choice uses the target's bearing as the marker's local yaw: below
                        // 180 degrees gives Port, otherwise Starboard.
                        if (ops.shipData.attackBroadside)
                        {
                            if (ops.shipControl.withinWeaponsRange() == false)
                            {
                                broadsideOption = BroadsideOptions.Unset;
                            }
                            else
                            if (ops.shipControl.withinEngagementRange() == true && broadsideOption == BroadsideOptions.Unset)
                            {
                                aiControl.marker.transform.localPosition = Vector3.zero;
                                aiControl.marker.transform.LookAt(aiControl.GetSingleTargetPoint().transform);
                                if (aiControl.marker.transform.localRotation.eulerAngles.y < 180)
                                {
                                    broadsideOption = BroadsideOptions.Port;
                                }
                                else
                                {
                                    broadsideOption = BroadsideOptions.Starboard;
                                }
                            }
                            // For a chosen side, the facing is the look from the waypoint to the
                            // target turned 90 degrees, negative yaw for Port and positive for
                            // Starboard, so the ship ends side-on to the target.
                            if (broadsideOption == BroadsideOptions.Port)
                            {
                                aiControl.marker.transform.position = waypoint.getPosition();
                                aiControl.marker.transform.LookAt(targetPointRanged.transform);
                                aiControl.marker.transform.Rotate(new Vector3(0, -90, 0));
                                waypoint.setRotation(aiControl.marker.transform.rotation);
                                waypoint.matchRotation = true;
                            }
                            else
                            {
                                if (broadsideOption == BroadsideOptions.Starboard)
                                {
                                    aiControl.marker.transform.position = waypoint.getPosition();
                                    aiControl.marker.transform.LookAt(targetPointRanged.transform);
                                    aiControl.marker.transform.Rotate(new Vector3(0, 90, 0));
                                    waypoint.setRotation(aiControl.marker.transform.rotation);
                                    waypoint.matchRotation = true;
                                }
                            }
                        }
                    }
                    break;
                case MoveActions.AttackRun:
                case MoveActions.AttackHoming:
                    {
                        // Starts from the aimed object's current position and replaces it with a
                        // led position when a target ship can be found.
                        Waypoint waypoint = new Waypoint();
                        Vector3 targetPos = aiControl.getSpecificTarget().transform.position;

                        OperationsControl targetShip = null;
                        if (aiControl.getTargettedPart() == null)
                        {
                            targetShip = aiControl.getSingleTargetOps();
                        }
                        else
                        {
                            targetShip = aiControl.getTargettedPart().getOps();
                        }
                        if (targetShip != null)
                        {
                            Vector3 dir = Vector3.forward;
                            if (aiControl.getTargettedPart() != null)
                            {
                                dir = aiControl.getSpecificTarget().transform.InverseTransformDirection(targetShip.transform.forward);
                            }
                            // The lead is the target's movement rate times the shot travel time
                            // (distance divided by unguided weapon speed), applied along dir in
                            // the aimed object's frame. A rate of 20, distance 600 and weapon
                            // speed 300 give 2 seconds and 40 units of lead. dir is local forward
                            // for a ship, or the ship's forward expressed in the part's frame for
                            // a part.
                            if (aiControl.metrics.averageUnguidedWeaponSpeed > 0)
                            {
                                targetPos = aiControl.getSpecificTarget().transform.TransformPoint(dir * aiControl.getSingleTargetOps().shipControl.movementRate * (aiControl.metrics.distanceToTarget / aiControl.metrics.averageUnguidedWeaponSpeed));
                            }
                            else
                            {
                                targetPos = aiControl.getSpecificTarget().transform.position;
                            }
                        }


                        waypoint.setPosition(targetPos);
                        waypoints.Add(waypoint);
                    }
                    break;
                case MoveActions.AttackOrbit:
                    {
                        Waypoint waypoint = new Waypoint();
                        // The ship heads straight for the target while beyond max engagement range
                        // or while no side is chosen. Otherwise it steps sideways from a marker at
                        // the ship that faces the target, by movement speed times inertia. Speed
                        // 50 with inertia 2 gives 100 units, along negative local x for Port and
                        // positive for Starboard.
                        if (aiControl.metrics.distanceToTarget > ops.getMaxEngagementRange() || broadsideOption == BroadsideOptions.Unset)
                        {
                            //close the gap

                            waypoint.setPosition(aiControl.getSingleTarget().transform.position);
                        }
                        else
                        {
                            //adjust target projection point
                            ops.aiControl.marker.transform.position = ops.transform.position;
                            ops.aiControl.marker.transform.LookAt(aiControl.getSingleTarget().transform);
                            if (broadsideOption == BroadsideOptions.Port)
                            {
                                ops.aiControl.marker.transform.Translate(-ops.flightCharacteristicsCache.getMovementSpeed() * ops.flightCharacteristicsCache.getMovementInertia(), 0, 0);//move sideways pending inertia
                            }
                            else
                            {
                                if (broadsideOption == BroadsideOptions.Starboard)
                                {
                                    ops.aiControl.marker.transform.Translate(ops.flightCharacteristicsCache.getMovementSpeed() * ops.flightCharacteristicsCache.getMovementInertia(), 0, 0);//move sideways pending inertia

                                }
                            }




                            waypoint.setPosition(ops.aiControl.marker.transform.position);
                        }
                        waypoints.Add(waypoint);
                        break;
                    }
                case MoveActions.AttackRunDecay:
                    {
                        Waypoint decayWaypoint = new Waypoint();
                        // firstPoint is the end of the path that existed before this rebuild.
                        // While any path existed the ship keeps going there; only when the list
                        // was empty at the start of the rebuild is a new hang-back point built.
                        if (useOldPathFindingFirst) //still travelling in old direction
                        {
                            decayWaypoint.setPosition(firstPoint);
                        }
                        else // begin decay path
                        {
                            //adjust target projection point
                            ops.aiControl.marker.transform.position = aiControl.getSpecificTarget().transform.position;

                            // Without a part, the marker at the target looks at the ship, pitches
                            // 90 degrees and spins to a random whole-degree yaw. With a part, it
                            // takes the parent's rotation, pitches -50 degrees and adds random
                            // jitter. Either way the point is then set 1.2 times max weapons range
                            // out, which is 1200 for a range of 1000.
                            if (aiControl.getTargettedPart() == null)
                            {
                                aiControl.marker.transform.LookAt(ops.transform); //start by looking at the ship
                                ops.aiControl.marker.transform.Rotate(90, 0, 0);//force rotate up
                                ops.aiControl.marker.transform.Rotate(0, Random.Range(0, 360), 0);//rotate randomly on its own axis
                            }
                            else
                            {

                                ops.aiControl.marker.transform.rotation = aiControl.getSpecificTarget().transform.parent.rotation;
                                ops.aiControl.marker.transform.Rotate(-50, 0, 0);//force rotate up
                                ops.aiControl.marker.transform.Rotate(Random.Range(-20, 20), Random.Range(-25, 25), 0);//rotate randomly on its own axis

                            }
                            ops.aiControl.marker.transform.Translate(0, 0, ops.getMaxWeaponsRange() * 1.2f); //decide how far to hang back

                            decayWaypoint.setPosition(ops.aiControl.marker.transform.position);

                            // If the hang-back point lands inside another ship, it is moved just
                            // outside that ship, as in the ToPosition case.
                            var obstructionForDecayPath = findDestinationObstruction(decayWaypoint);

                            if (obstructionForDecayPath != null)
                            {
                                Vector3 obstructedDecayVector = getDestinationWaypointForObstruction(decayWaypoint, obstructionForDecayPath);
                                decayWaypoint.setPosition(obstructedDecayVector);
                            }
                        }
                        waypoints.Add(decayWaypoint);
                        break;
                    }
                case MoveActions.ToPosition:
                case MoveActions.ToPositionBackwards:
                    {
                        Waypoint waypoint = new Waypoint();
                        // ToPosition aims for the ship's slot in its own formation. If the active
                        // goal has a target ship the waypoint faces that ship, otherwise it uses
                        // the goal's rotation.
                        waypoint.setPosition(ops.formationNode.getMyFormation(FormationType.Formation).getWorldDestinationInFormation(ops));
                        if (aiControl.GetActiveGoal().singleTargetOps != null)
                        {
                            // Facing a goal target starts rotation matching at distance 0. A goal
                            // rotation uses 0 for Force and otherwise twice the radius, so a
                            // radius of 40 gives 80.
                            waypoint.setRotation(Quaternion.LookRotation(aiControl.GetActiveGoal().singleTargetOps.myTransform.position - ops.myTransform.position));
                            waypoint.matchRotation = true;
                            waypoint.matchRotationDistance = 0;
                        }
                        else
                        {
                            waypoint.setRotation(aiControl.GetActiveGoal().targetRotation);
                            waypoint.matchRotation = true;
                            if (aiControl.GetActiveGoal().targetRotationType == Goal.TargetRotationType.Force)
                            {
                                waypoint.matchRotationDistance = 0;
                            }
                            else
                            {
                                waypoint.matchRotationDistance = ops.radius * 2;
                            }
                        }

                        // Avoidance follows the AI state here. shouldAvoid later reads this flag
                        // back from the next goal waypoint for squadron owners.
                        waypoint.disableAvoidance = !aiControl.state.avoidance;
                        // If another ship's pathfinding collider overlaps a ship-sized box at the
                        // destination, the point is moved to just outside that ship.
                        OperationsControl obstruction = findDestinationObstruction(waypoint);

                        if (obstruction != null)
                        {
                            Vector3 newObstructedVector = getDestinationWaypointForObstruction(waypoint, obstruction);
                            waypoint.setPosition(newObstructedVector);
                        }

                        waypoints.Add(waypoint);
                        break;
                    }
                case MoveActions.Intercept:
                    {
                        Waypoint waypoint = new Waypoint();
                        // Intercept copies the position and rotation of the targeted part when
                        // there is one, otherwise those of the single target.
                        if (aiControl.getTargettedPart() == null)
                        {
                            waypoint.setPosition(aiControl.getSingleTarget().transform.position);
                            waypoint.setRotation(aiControl.getSingleTarget().transform.rotation);
                        }
                        else
                        {
                            waypoint.setPosition(aiControl.getTargettedPart().getGameObject().transform.position);
                            waypoint.setRotation(aiControl.getTargettedPart().getGameObject().transform.rotation);

                        }


                        waypoints.Add(waypoint);
                        break;
                    }

                case MoveActions.Formation:

                    Waypoint waypointForm = new Waypoint();

                    Vector3 targetShipPos = Vector3.zero;

                    // Squadron formations follow a target point on the owner and copy the owner's
                    // velocity, so the ships move with the carrier instead of chasing it.
                    if (formation.formationType == FormationType.Squadron)
                    {
                        targetShipPos = formation.getFormationTargetPoint(ops);
                        waypointForm.setPosition(targetShipPos);
                        waypointForm.setRotation(formation.GetOwner().transform.rotation);
                        waypointForm.matchRotation = true;
                        //in the case of formation types we need to copy the speed of the owning ship

                        if (ops != formation.GetOwner() && formation.GetOwner() != null) //ducks should assume the velocity of the ducked ship
                        {
                            waypointForm.movementRateVector = formation.GetOwner().shipControl.movementRateVector;
                        }
                    }
                    else
                    if (formation.GetOwner().aiControl.state.GetMoveAction() == MoveActions.AttackRanged && formation.GetFirst().aiControl.getSingleTargetOps() != null)
                    {
                        LoadWithRangedAttackPosition(waypointForm, formation.GetFirst().aiControl.getSingleTargetOps(), formation.GetFirst().aiControl.GetSingleTargetPoint());
                    }
                    else
                    {
                        Vector3 posInForm = formation.getWorldPositionInFormation(ops);
                        Vector3 destInForm = formation.getWorldDestinationInFormation(ops);


                        bool avoidance = true;

                        // A ship not yet locked into the formation heads straight for its slot
                        // destination and matches rotation unless it is a fighter. A locked-in
                        // ship with nonzero speed moves its point from its current slot toward the
                        // destination, capped at 80 times speed over inertia. Speed 50 with
                        // inertia 2 caps the step at 2000; this branch also turns off the
                        // obstruction check.
                        if (formation.shipLockedIn(ops) == false)
                        {
                            posInForm = destInForm;
                            if (ops.databaseShip.shipData.flightMode != FlightModes.Fighter)
                            {
                                waypointForm.matchRotation = true;
                            }
                        }
                        else
                        {
                            if (ops.flightCharacteristicsCache.getMovementSpeed() > 0)
                            {
                                posInForm = Vector3.MoveTowards(posInForm, destInForm, Mathf.Min(Vector3.Distance(posInForm, destInForm), 80 * (ops.flightCharacteristicsCache.getMovementSpeed() / ops.flightCharacteristicsCache.getMovementInertia())));
                                avoidance = false;
                            }
                            // Locked-in ships match rotation only when the owner's active goal
                            // forces rotation.
                            if (formation.GetOwner().aiControl.GetActiveGoal() != null && formation.GetOwner().aiControl.GetActiveGoal().targetRotationType == Goal.TargetRotationType.Force)
                            {
                                waypointForm.matchRotation = true;
                            }
                            else
                            {
                                waypointForm.matchRotation = false;
                            }
                        }
                        waypointForm.setPosition(posInForm);
                        // The facing is chosen in this order: the ship's own goal target; the
                        // owner's destination rotation when the owner has no goal; otherwise the
                        // owner's goal rotation. That last one matches from 0 under Force, or else
                        // from min(6 * radius, 400), so radius 50 gives 300 and radius 100 gives
                        // 400.
                        if (aiControl.GetActiveGoal() != null && aiControl.GetActiveGoal().singleTargetOps != null)
                        {
                            waypointForm.setRotation(Quaternion.LookRotation(aiControl.GetActiveGoal().singleTargetOps.myTransform.position - ops.myTransform.position));
                            waypointForm.matchRotation = true;
                            waypointForm.matchRotationDistance = 0;
                        }
                        else
                        {
                            if (formation.GetOwner().aiControl.GetActiveGoal() == null)
                            {
                                waypointForm.setRotation(formation.GetOwner().aiControl.getDestinationRotation());
                                waypointForm.matchRotation = true;
                                waypointForm.matchRotationDistance = ops.radius * 2;
                            }
                            else
                            {
                                waypointForm.setRotation(formation.GetOwner().aiControl.GetActiveGoal().targetRotation);
                                if (formation.GetOwner().aiControl.GetActiveGoal().targetRotationType == Goal.TargetRotationType.Force)
                                {
                                    waypointForm.matchRotationDistance = 0;

                                }
                                else
                                {
                                    //in the case range of the goal is 0 then we have an instant direction switch, so to avoid that we need to match rotation over the target period.
                                    waypointForm.matchRotationDistance = Mathf.Min(ops.radius * 6, 400);

                                }
                                waypointForm.matchRotation = true;
                            }


                        }

                        // Only points that were not advanced along a locked-in slot are checked
                        // for overlap with another ship and moved clear of it.
                        if (avoidance)
                        {
                            var obstructionForForm = findDestinationObstruction(waypointForm);

                            if (obstructionForForm != null)
                            {
                                Vector3 obstructedFormVector = getDestinationWaypointForObstruction(waypointForm, obstructionForForm);

                                waypointForm.setPosition(obstructedFormVector);
                            }
                        }


                    }
                    waypoints.Add(waypointForm);
                    break;
                case MoveActions.DockHangar:
                    // The first hangar stage is added only while waypointProgress is 0: a point 50
                    // units behind the hangar point along its backward axis, at speed limit 0.7
                    // with avoidance off. The final waypoint at the hangar point, flagged dock, is
                    // added on every rebuild, so after the first arrival it is the only one left.
                    if (waypointProgress == 0)
                    {
                        Waypoint waypointPark = new Waypoint();

                        ops.aiControl.marker.transform.position = aiControl.GetActiveGoal().targettedPart.getGameObject().transform.position;
                        ops.aiControl.marker.transform.rotation = aiControl.GetActiveGoal().targettedPart.getGameObject().transform.rotation;
                        ops.aiControl.marker.transform.Translate(0, 0, -50);
                        waypointPark.setPosition(ops.aiControl.marker.transform.position);
                        waypointPark.speedLimit = 0.7f;
                        waypointPark.approachDistance = 20;
                        waypointPark.approachAngle = 15;
                        waypointPark.outsideApproachAngleSpeedLimit = 0.05f;
                        waypointPark.disableAvoidance = true;
                        waypoints.Add(waypointPark);
                    }
                    Waypoint waypointPark2 = new Waypoint();
                    waypointPark2.setPosition(aiControl.GetActiveGoal().targettedPart.getGameObject().transform.position);
                    waypointPark2.speedLimit = 0.5f;
                    waypointPark2.dock = true;
                    waypointPark2.approachDistance = 20;
                    waypointPark2.approachAngle = 10;
                    waypointPark2.outsideApproachAngleSpeedLimit = 0.1f;
                    waypointPark2.disableAvoidance = true;

                    waypoints.Add(waypointPark2);
                    break;
                case MoveActions.DockHangarQueue:
                    // The queue slot adds 100 units per queue position. The marker goes 300 units
                    // behind the hangar point, turns to face the hangar ship and then backs away
                    // by that amount, so queue position 2 sits 200 units farther back along the
                    // line away from the ship.
                    float z = aiControl.getSingleTargetOps().hangar.getDockingQueuePosition(aiControl.getTargettedPart().getGameObject(), ops) * 100;
                    Waypoint waypointPark3 = new Waypoint();
                    ops.aiControl.marker.transform.position = aiControl.getTargettedPart().getGameObject().transform.position;
                    ops.aiControl.marker.transform.rotation = aiControl.getTargettedPart().getGameObject().transform.rotation;
                    ops.aiControl.marker.transform.Translate(0, 0, -300);
                    ops.aiControl.marker.transform.LookAt(aiControl.getSingleTarget().transform);
                    ops.aiControl.marker.transform.Translate(0, 0, 0 - z);
                    waypointPark3.setPosition(ops.aiControl.marker.transform.position);
                    waypointPark3.setRotation(ops.aiControl.marker.transform.rotation);
                    waypointPark3.speedLimit = 0.3f;
                    waypointPark3.speedLimitDistance = 200;
                    waypointPark3.approachDistance = 50;
                    waypointPark3.approachAngle = 15;
                    waypointPark3.outsideApproachAngleSpeedLimit = 0.1f;
                    waypointPark3.disableAvoidance = false;
                    waypointPark3.matchRotation = true;
                    waypointPark3.matchRotationDistance = 50;
                    waypoints.Add(waypointPark3);
                    break;
                case MoveActions.DockSurfaceQueue:
                    // The queue point is 100 units plus radius * 2.2 * queue position along the
                    // approach vector, then radius * queue position back along local -z. Radius 20
                    // at position 3 gives 232 along the approach and 60 back. A null part adds no
                    // waypoint.
                    SurfaceDockPoint surfaceDockerQ = ((SurfaceDockPoint)aiControl.getTargettedPart());
                    if (surfaceDockerQ != null)
                    {
                        Vector3 dirPoint = surfaceDockerQ.getBaseApproachVector();
                        float z2 = 100;
                        Waypoint waypointPark3Q = new Waypoint();
                        ops.aiControl.marker.transform.position = surfaceDockerQ.transform.position;
                        ops.aiControl.marker.transform.rotation = surfaceDockerQ.transform.rotation;
                        ops.aiControl.marker.transform.Translate(dirPoint * z2 + (dirPoint*(ops.radius * 2.2f * surfaceDockerQ.GetQueuePosition(ops))));
                        ops.aiControl.marker.transform.Translate(new Vector3(0,0,-1)*(ops.radius * surfaceDockerQ.GetQueuePosition(ops) ) );
                        waypointPark3Q.setPosition(ops.aiControl.marker.transform.position);
                        waypointPark3Q.speedLimit = 0.3f;
                        waypointPark3Q.speedLimitDistance = 200;
                        waypointPark3Q.approachDistance = 50;
                        waypointPark3Q.approachAngle = 15;
                        waypointPark3Q.outsideApproachAngleSpeedLimit = 0.1f;
                        waypointPark3Q.disableAvoidance = false;
                        waypointPark3Q.matchRotation = false;
                        waypointPark3Q.matchRotationDistance = 50;
                        waypoints.Add(waypointPark3Q);

                    }
                    break;
                case MoveActions.JumpOut:
                    // The marker takes the target's pose and is offset by the exit position's x
                    // and y, with z fixed at 1. It is then turned 180 degrees about its up axis,
                    // and the waypoint copies that pose and matches rotation.
                    Waypoint waypointJump = new Waypoint();

                    ops.aiControl.marker.transform.position = aiControl.getSingleTarget().transform.position;
                    ops.aiControl.marker.transform.rotation = aiControl.getSingleTarget().transform.rotation;
                    var pos = aiControl.getSingleTargetOps().wormholeTraffic.exitTraffic.getJumpOutPosition(ops);
                    ops.aiControl.marker.transform.Translate(pos.x, pos.y, 1);
                    ops.aiControl.marker.transform.Rotate(0, 180, 0);
                    waypointJump.setPosition(ops.aiControl.marker.transform.position);
                    waypointJump.setRotation(ops.aiControl.marker.transform.rotation);
                    waypointJump.matchRotation = true;


                    waypoints.Add(waypointJump);
                    break;
                case MoveActions.JumpOutQueue:
                    // The ship is registered in the exit queue before its position is read. Unlike
                    // JumpOut, the whole offset including z is applied, and rotation matching
                    // starts within twice the ship's radius.
                    aiControl.getSingleTargetOps().wormholeTraffic.exitTraffic.addToQueueIfNotPresent(ops); //if a ship moves out of a jump queue and then needs to add back in then this will stop moved ships get double added into the queue.
                    Waypoint waypointJumpQ = new Waypoint();
                    ops.aiControl.marker.transform.position = aiControl.getSingleTarget().transform.position;
                    ops.aiControl.marker.transform.rotation = aiControl.getSingleTarget().transform.rotation;

                    ops.aiControl.marker.transform.Translate(aiControl.getSingleTargetOps().wormholeTraffic.exitTraffic.getJumpOutPosition(ops));
                    ops.aiControl.marker.transform.Rotate(0, 180, 0);

                    waypointJumpQ.setPosition(ops.aiControl.marker.transform.position);
                    waypointJumpQ.setRotation(ops.aiControl.marker.transform.rotation);
                    waypointJumpQ.speedLimit = 1f;
                    waypointJumpQ.speedLimitDistance = 200;
                    waypointJumpQ.approachDistance = 50;
                    waypointJumpQ.approachAngle = 15;
                    waypointJumpQ.outsideApproachAngleSpeedLimit = 0.5f;
                    waypointJumpQ.disableAvoidance = false;
                    

                    waypointJumpQ.matchRotation = true;
                    waypointJumpQ.matchRotationDistance = ops.databaseShip.shipData.radius*2;


                    waypoints.Add(waypointJumpQ);
                    break;
                case MoveActions.DockSurface:

                    // vectorFromBase is our compatible airlock's local offset carried through the
                    // dock point's transform and taken relative to the dock point. Subtracting it
                    // from a dock-relative point places the airlock on the dock line when the ship
                    // holds the dock rotation, which the later stages request.
                    var surfaceDock = aiControl.GetActiveGoal().targettedPart.getGameObject().GetComponent<SurfaceDockPoint>();
                    var surfaceDocker = ops.surfaceDock.getCompatibleAirlock(surfaceDock.pointType);
                    Vector3 vectorFromBase = surfaceDock.transform.TransformPoint(surfaceDocker.transform.localPosition) - surfaceDock.transform.position;
                    
                    Vector3 dirPointForward = surfaceDock.getBaseApproachVector();



                    // Docking stages are a point 100 along the approach vector (progress 0), a
                    // point 50 along it with the dock rotation and speed 0.6 (progress 1 or less),
                    // and the dock point itself, flagged dock. The last two copy the dock owner's
                    // movement vector so the ship keeps pace with it.
                    if (waypointProgress == 0)
                    {
                        Waypoint waypointDock = new Waypoint();

                        ops.aiControl.marker.transform.position = aiControl.GetActiveGoal().targettedPart.getGameObject().transform.position;
                        ops.aiControl.marker.transform.rotation = aiControl.GetActiveGoal().targettedPart.getGameObject().transform.rotation;
                        ops.aiControl.marker.transform.Translate(dirPointForward * 100 - vectorFromBase);
                        waypointDock.setPosition(ops.aiControl.marker.transform.position);
                        waypointDock.approachDistance = 50;
                        waypoints.Add(waypointDock);
                    }

                    if (waypointProgress <= 1)
                    {
                        Waypoint waypointDock2 = new Waypoint();

                        ops.aiControl.marker.transform.position = aiControl.GetActiveGoal().targettedPart.getGameObject().transform.position;
                        ops.aiControl.marker.transform.rotation = aiControl.GetActiveGoal().targettedPart.getGameObject().transform.rotation;
                        ops.aiControl.marker.transform.Translate(dirPointForward * 50 - vectorFromBase);
                        waypointDock2.setPosition(ops.aiControl.marker.transform.position);
                        waypointDock2.setRotation(aiControl.GetActiveGoal().targettedPart.getGameObject().transform.rotation);
                        waypointDock2.speedLimit = 0.6f;
                        waypointDock2.approachDistance = 20;
                        waypointDock2.disableAvoidance = true;
                        waypointDock2.matchRotation = true;
                        waypointDock2.movementRateVector = surfaceDock.ops.shipControl.movementRateVector;
                        waypoints.Add(waypointDock2);
                    }
                    Waypoint waypointDock3 = new Waypoint();
                    waypointDock3.setPosition(aiControl.GetActiveGoal().targettedPart.getGameObject().transform.position - vectorFromBase); 
                    waypointDock3.setRotation(aiControl.GetActiveGoal().targettedPart.getGameObject().transform.rotation);
                    waypointDock3.speedLimit = 0.4f;
                    waypointDock3.dock = true;
                    waypointDock3.approachDistance = 5;
                    waypointDock3.disableAvoidance = true;
                    waypointDock3.matchRotation = true;
                    waypointDock3.movementRateVector = surfaceDock.ops.shipControl.movementRateVector;
                    waypoints.Add(waypointDock3);
                    break;
                case MoveActions.DockedSurface:
                    // Once docked, one waypoint at the airlock-aligned dock point snaps position
                    // and rotation, copies its rotation from the part and keeps its offset stuck
                    // to the part.
                    var surfaceDock2 = aiControl.GetActiveGoal().targettedPart.getGameObject().GetComponent<SurfaceDockPoint>();
                    var surfaceDocker2 = ops.surfaceDock.getCompatibleAirlock(surfaceDock2.pointType); 
                    Vector3 vec2 = surfaceDock2.transform.TransformPoint(surfaceDocker2.transform.localPosition) - surfaceDock2.transform.position;

                    Waypoint waypointDock4 = new Waypoint();
                    waypointDock4.setPosition(aiControl.GetActiveGoal().targettedPart.getGameObject().transform.position - vec2);
                    waypointDock4.setRotation(aiControl.GetActiveGoal().targettedPart.getGameObject().transform.rotation);
                    waypointDock4.speedLimit = 0.4f;
                    waypointDock4.approachDistance = 20;
                    waypointDock4.disableAvoidance = true;
                    waypointDock4.snapPosition = true;
                    waypointDock4.snapRotation = true;
                    waypointDock4.setCopyRotationFrom(aiControl.GetActiveGoal().targettedPart.getGameObject());
                    waypointDock4.setOffsetStickTo(aiControl.GetActiveGoal().targettedPart.getGameObject());

                    waypoints.Add(waypointDock4);
                    break;
                case MoveActions.UnDockSurface:
                    // Undocking backs out to 50 units along the approach vector with the dock
                    // rotation and avoidance on. This runs only while the targeted part still
                    // exists.
                    if (aiControl.getTargettedPart() != null) //we need to make sure a part hasn't been lost in the meantime - probably because it is destroyed
                    {

                        var surfaceDock3 = aiControl.GetActiveGoal().targettedPart.getGameObject().GetComponent<SurfaceDockPoint>();
                        var surfaceDocker3 = ops.surfaceDock.getCompatibleAirlock(surfaceDock3.pointType);
                        Vector3 vec3 = surfaceDock3.transform.TransformPoint(surfaceDocker3.transform.localPosition) - surfaceDock3.transform.position;

                        Vector3 dirPointForward2 = surfaceDock3.getBaseApproachVector();

                        Waypoint waypointDock5 = new Waypoint();
                        ops.aiControl.marker.transform.position = aiControl.GetActiveGoal().targettedPart.getGameObject().transform.position;
                        ops.aiControl.marker.transform.rotation = aiControl.GetActiveGoal().targettedPart.getGameObject().transform.rotation;
                        ops.aiControl.marker.transform.Translate(dirPointForward2 * 50 - vec3);
                        waypointDock5.setPosition(ops.aiControl.marker.transform.position);
                        waypointDock5.setRotation(aiControl.GetActiveGoal().targettedPart.getGameObject().transform.rotation);
                        waypointDock5.approachDistance = 20;
                        waypointDock5.disableAvoidance = false;
                        waypoints.Add(waypointDock5);
                    }
                    break;
                default:
                    break;
            }
            if (waypoints.Count > 0)
            {

                // The loop ends holding the last non-obstacle waypoint. When that waypoint matches
                // rotation, every obstacle waypoint takes its rotation and matching distance.
                if (obstaclesInfo != null && waypoints.Count > 0)
                {
                    Waypoint originWaypoint = null;
                    for (int i = 0; i < waypoints.Count; i++)
                    {
                        if (waypoints[i].isObstacle == false)
                        {
                            originWaypoint = waypoints[i];
                        }
                    }
                    if (originWaypoint != null)
                    {
                        if (originWaypoint.matchRotation)
                        {
                            for (int i = 0; i < waypoints.Count; i++)
                            {
                                if (waypoints[i].isObstacle) //at the moment the second in the path is the obstacle avoidance one and we want to match that
                                {
                                    waypoints[i].matchRotation = originWaypoint.matchRotation;
                                    waypoints[i].matchRotationDistance = originWaypoint.matchRotationDistance;
                                    waypoints[i].setRotation(originWaypoint.getRotation());
                                }
                            }
                        }
                    }
                }

                // The obstacle speed limit is expressed as a fraction of movement speed: a limit
                // of 30 at speed 60 gives 0.5, and a fraction above 1 leaves the waypoint
                // untouched. Without that limiter, a squadron owner whose squadron is not locked
                // in halves the first waypoint's limit.
                if (obstaclesInfo != null && obstaclesInfo.speedLimiterActive())
                {
                    Waypoint w = waypoints[0];
                    float f = obstaclesInfo.getSpeedLimit() / ops.shipControl.getMovementSpeed();
                    if (f <= 1.0f)
                    {
                        w.speedLimit = f;
                        w.speedLimitDistance = 0;
                        if (ops.hasDebugOutput())
                        {
                            Debug.Log("Speed limit due to avoidance");
                        }
                    }
                }
                else if (ops.formationNode.isAssignedToOwn(FormationType.Squadron) && ops.formationNode.getAssignedFormation(FormationType.Squadron).lockedIn() == false)
                {
                    waypoints[0].speedLimit *= 0.5f;
                    if (ops.hasDebugOutput())
                    {
                        Debug.Log("Speed limit due to squadron");
                    }
                }
                



                // A locked-in ship is capped at the slowest locked-in ship's speed as a fraction
                // of its own. Own speed 60 with the slowest at 45 gives 0.75, applied only if it
                // is lower than the limit already set.
                List<OperationsControl> lockedInShips = ops.formationNode.getAssignedFormation(FormationType.Formation).GetLockedInShips();
                float anchor = ops.shipControl.getMovementSpeed();
                if (lockedInShips.Contains(ops))
                {
                    for (int i = 0; i < lockedInShips.Count; i++)
                    {
                        if (lockedInShips[i].shipControl.getMovementSpeed() < anchor)
                        {
                            anchor = lockedInShips[i].shipControl.getMovementSpeed();
                        }
                    }

                    Waypoint w = waypoints[0];
                    float f = anchor / ops.shipControl.getMovementSpeed();
                    if (w.speedLimit > f)
                    {
                        w.speedLimit = f;
                    }

                }
                else
                {
                    if (waypoints.Count > 0)//we might not actually have a path at this point due to the formation check in Interpret.
                    {
                        // Ships that are not locked in have the limit on the first waypoint capped
                        // at full speed, keeping any lower limit set above.
                        if (waypoints[0].speedLimit > 1.0f)
                        {
                            waypoints[0].speedLimit = 1.0f;
                        }
                    }
                }
            }


        }
        
        /// <summary>
        /// Looks for another ship's collider inside a box of the ship's extents at the waypoint's
        /// pose, on the pathfinding layers, with triggers included. It returns the nearest other
        /// ship by centre distance, ignores this ship's own colliders, and returns null when
        /// nothing overlaps.
        /// </summary>
        private OperationsControl findDestinationObstruction(Waypoint targetWaypoint)
        {
            Collider[] hitInfoForm = Physics.OverlapBox(targetWaypoint.getPosition(), ops.extents, targetWaypoint.getRotation(),
              GameManager.layers.pathfindingColliders, QueryTriggerInteraction.Collide);
            OperationsControl destObs = null; //the obstruction that we might need to go around
            float prevDistance = 0;
            for (int i = 0; i < hitInfoForm.Length; i++)
            {

                OperationsControl destC = hitInfoForm[i].GetComponentInParent<OperationsControl>();


                if (destC != null && destC != ops)
                {

                    float hitDistance = Vector3.Distance(targetWaypoint.getPosition(), destC.transform.position);
                    if (destObs == null)
                    {
                        prevDistance = hitDistance;
                        destObs = destC;
                    }
                    else
                    {
                        if (hitDistance < prevDistance) //this checks to see if this is the closest - this can go wrong because it doesn't check other of the hits from the same ship
                        {
                            prevDistance = hitDistance;
                            destObs = destC;
                        }
                    }
                }
            }
            return destObs;
        }

        /// <summary>
        /// The marker goes to the waypoint, turns to the ship and steps destObs.radius toward it. A
        /// ray then runs back toward the waypoint over that same length. With obstacle radius 200
        /// the ray spans the 200 units on the ship side of the waypoint. A hit on destObs returns
        /// the hit point pushed out along the surface normal by our radius; with no such hit, the
        /// waypoint position is returned unchanged.
        /// </summary>
        public Vector3 getDestinationWaypointForObstruction(Waypoint waypoint, OperationsControl destObs)
        {


            aiControl.marker.transform.position = waypoint.getPosition();
            aiControl.marker.transform.LookAt(ops.transform);
            aiControl.marker.transform.Translate(new Vector3(0, 0, destObs.radius));

            RaycastHit[] hitRay = Physics.RaycastAll(aiControl.marker.transform.position, waypoint.getPosition() - aiControl.marker.transform.position, destObs.radius,
              GameManager.layers.pathfindingColliders, QueryTriggerInteraction.Collide);

            // RaycastAll results come in no set order, so the hit used is the first one returned
            // on that ship, not necessarily the nearest.
            for (int i = 0; i < hitRay.Length; i++)
            {
                if (hitRay[i].collider.gameObject.GetComponentInParent<OperationsControl>() == destObs)//does this ray touch the same ship obstruction from the overlap box?
                {
                    aiControl.marker.transform.position = hitRay[i].point;

                    aiControl.marker.transform.position = aiControl.marker.transform.position + hitRay[i].normal * ops.radius;


                    return aiControl.marker.transform.position;
                }
            }
            return waypoint.getPosition();
        }



        public void clearWaypoints()
        {
            waypoints.Clear();
        }

        /// <summary>
        /// Returns the last waypoint, or null for an empty path.
        /// </summary>
        public Waypoint getLastWaypoint()
        {
            if (waypoints.Count > 0)
            {
                return waypoints[waypoints.Count - 1];

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// With includeAvoidanceWaypoint set, returns the first waypoint. Otherwise it returns the
        /// first non-obstacle waypoint, falling back to the last one when every waypoint is an
        /// obstacle. It returns null for an empty path.
        /// </summary>
        public Waypoint getNextWaypoint(bool includeAvoidanceWaypoint)
        {
            if (waypoints.Count > 0)
            {
                if (includeAvoidanceWaypoint)
                {
                    return waypoints[0];
                }
                else
                {
                    for (int i = 0; i < waypoints.Count; i++)
                    {
                        if (waypoints[i].isObstacle == false)
                        {
                            ops.hasDebugOutput();
                            return waypoints[i];
                        }
                    }
                    return waypoints[waypoints.Count - 1]; //will return the last waypoint if there is no non-obstacle waypoint
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same result as getLastWaypoint: the last waypoint, or null when empty.
        /// </summary>
        public Waypoint getLastAIPath()
        {
            if (waypoints.Count > 0)
            {
                return waypoints[waypoints.Count - 1];

            }
            else
            {
                return null;
            }
        }

        //For checking that obstacles are valid and avoidance can still occur
        public bool shouldAvoid()
        {
            //check if move action is of set types
            MoveActions moveAction = ops.aiControl.state.GetMoveAction();
            bool avoidanceState;
            // A ship that owns its squadron takes avoidance from the next goal waypoint's
            // disableAvoidance, or from the AI state when the path is empty. Every other ship gets
            // false, so for it the method returns false whatever the move action.
            if (ops.formationNode.isAssignedToOwn(FormationType.Squadron) == true)
            {
                //get the next way point and the task in it should be used to determine avoidance - the later task can change things 
                Waypoint nextWayPoint = getNextWaypoint(false);
                if (nextWayPoint != null)
                {
                    avoidanceState = !nextWayPoint.disableAvoidance;
                }
                else
                {
                    avoidanceState = aiControl.state.avoidance;
                }
            }
            else
            {
                moveAction = ops.formationNode.getAssignedFormation(FormationType.Squadron).GetOwner().aiControl.state.GetMoveAction();
                avoidanceState = false; //this affects the proximity to destination variable, as it is set once avoidanceState is true
            }
            // True only when avoidance is on and the move action is not DockHangar, Launch or
            // None.
            return (moveAction != MoveActions.DockHangar && moveAction != MoveActions.Launch && avoidanceState && moveAction != MoveActions.None);
        }



        /// <summary>
        /// Returns the ship position followed by at most one point. That point is the formation
        /// destination when the ship is in a formation it does not own and is flying Formation;
        /// otherwise it is the path end, unless the job is Guard or the path is empty.
        /// </summary>
        public List<Vector3> getAIVectors()
        {
            List<Vector3> output = new List<Vector3>();

            //origin of path

            output.Add(ops.transform.position);


            if (ops.formationNode.isAssignedToOwn(FormationType.Formation) == false && ops.aiControl.state.GetMoveAction() == MoveActions.Formation)
            {
                output.Add(ops.formationNode.getLowestFormationAssignment().getWorldDestinationInFormation(ops));
            }
            else
            {

                if (aiControl.state.GetJob() != Job.Guard)
                {
                    Waypoint waypoint1 = aiControl.pather.getLastAIPath();
                    if (waypoint1 != null)
                    {
                        output.Add(waypoint1.getPosition());
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Returns no lists when there is no specific target. Otherwise it returns one list holding
        /// the ship position and the target position.
        /// </summary>
        public List<List<Vector3>> getAIAttackVectors()
        {
            List<List<Vector3>> output = new List<List<Vector3>>();
            if (aiControl.getSpecificTarget() != null)
            {
                output.Add(new List<Vector3>());
                output[0].Add(ops.transform.position);
                output[0].Add(aiControl.getSpecificTarget().transform.position);

                aiControl.getAllTargets();
            }

            return output;
        }

        /// <summary>
        /// Tests arrival at the first waypoint when the path has two or more waypoints, or one
        /// under Formation, DockSurface or DockHangar. The arrival radius is 1.5 times the ship
        /// radius, 60 for radius 40, unless approachDistance is set. Obstacle waypoints never count
        /// as arrived. Arrival increments progress and triggers a rebuild at the end.
        /// </summary>
        public void checkAIPath()
        {
            Waypoint waypoint = null;
            bool checkComplete = false;
            if (waypoints.Count > 1 || (waypoints.Count > 0 && aiControl.state.GetMoveAction() == MoveActions.Formation)
                || (waypoints.Count > 0 && aiControl.state.GetMoveAction() == MoveActions.DockSurface
                || (waypoints.Count > 0 && aiControl.state.GetMoveAction() == MoveActions.DockHangar))
                )
            {
                //so this renders the following waypoint as the current destination
                waypoint = waypoints[0];
                float arrivalDistance = ops.radius * 1.5f;
                if (waypoint.approachDistance != 0)
                {
                    arrivalDistance = waypoint.approachDistance;
                }
                if (Vector3.Distance(ops.transform.position, waypoint.getPosition()) < arrivalDistance && waypoint.isObstacle == false)
                {
                    aiControl.pather.waypointProgress = aiControl.pather.waypointProgress + 1;
                    checkComplete = true; //we need this flag so that we can override the checkcomplete statement to allow us to createAiPath on sps. At that point we don't have a destination move movement processor triggers.
                }
            }
            switch (aiControl.state.GetMoveAction())
            {
                case MoveActions.DockHangar:
                    //this stops further destination updates to avoid issues with the ship disappearing before docking
                    if (aiControl.pather.waypointProgress>0)
                    {
                        // After the first hangar stage, the hangar ship is excluded from obstacle
                        // checks, and it is added only once.
                        if (aiControl.AIObstacleExclude.Contains(aiControl.GetActiveGoal().activeJob.jobQueueItem.targetOps.First().gameObject) == false)
                        {
                            aiControl.AIObstacleExclude.Add(aiControl.GetActiveGoal().activeJob.jobQueueItem.targetOps.First().gameObject);
                        }
                    }

                    // When a squadron owner reaches the dock waypoint, the hangar docks the
                    // squadron, and each squadron ship leaves the game area, fires the leave event
                    // and is destroyed. The loop runs over a copy of the squadron's ship list, so
                    // changes to that list while ships leave do not affect it.
                    if (waypoint != null && checkComplete && waypoint.dock == true && ops.formationNode.isAssignedToOwn(FormationType.Squadron) == true)
                    {
                        aiControl.GetActiveGoal().activeJob.jobQueueItem.targetOps.First().hangar.dockSquadron(ops);

                        List<OperationsControl> shipsToRemove = new List<OperationsControl>();
                        shipsToRemove.AddRange(ops.formationNode.getMyFormation(FormationType.Squadron).ships);
                        for (int i = 0; i < shipsToRemove.Count; i++)
                        {
                            shipsToRemove[i].leaveGameArea(true);
                            Service<SupervisorService>.GetInstance().events.FireShipLeave(shipsToRemove[i]);

                            GameObject.Destroy(shipsToRemove[i].gameObject);
                        }
                    }
                    break;
                case MoveActions.DockSurface:
                    if (waypoint != null)
                    {
                        
                        // Reaching the dock waypoint switches the move action to DockedSurface and
                        // stores the ship's offset from the waypoint. The rebuild below then runs
                        // the DockedSurface case, which produces the snapping waypoint.
                        if (checkComplete && waypoint.dock == true)
                        {
                            aiControl.state.SetMoveAction(MoveActions.DockedSurface);
                            aiControl.snapPositionInterpolateOffset = ops.transform.position - waypoint.getPosition();
                        }
                    }
                    
                    break;
                default:
                    break;
            }
            // During an attack run, the goal's target ship is excluded from obstacle checks, added
            // once.
            if (aiControl.state.GetMoveAction() == MoveActions.AttackRun && aiControl.AIObstacleExclude.Contains(aiControl.GetActiveGoal().singleTargetOps.gameObject) == false)
            {
                aiControl.AIObstacleExclude.Add(aiControl.GetActiveGoal().singleTargetOps.gameObject);
            }

            if (checkComplete)
            {
                //so if we are continuing from the end point of the planned path (more being added) 
                createAIPath();
            }
        }

        /// <summary>
        /// Returns at most one obstacle waypoint at the avoidance point found for destination. Its
        /// facing is yaw only, toward the AI destination point; it matches rotation from twice the
        /// radius and counts as arrived within a quarter radius. The list is empty when no point is
        /// found.
        /// </summary>
        private List<Waypoint> createAvoidancePath(ObstaclesInfo obstaclesInfo, Vector3 destination, GameObject avoidanceMarker = null)
        {
            Vector3 destinationPoint = aiControl.getDestinationPoint();
            List<Waypoint> tempWaypoints = new List<Waypoint>();

            Vector3 posMarker = findBestAvoidVector(obstaclesInfo, destination);
            if (posMarker != Vector3.zero)
            {
                Waypoint way = new Waypoint();
                way.isObstacle = true;

                way.setPosition(posMarker);
                way.matchRotation = true;
                Quaternion rot = Quaternion.LookRotation(destinationPoint - posMarker);
                rot.eulerAngles = new Vector3(0, rot.eulerAngles.y, 0); //prevents ships doing the weird dance when facing forwards
                
                way.setRotation(rot);
                way.matchRotationDistance = ops.radius * 2;
                way.approachDistance = ops.radius * 0.25f;

                tempWaypoints.Add(way);
                if (ops.hasDebugOutput())
                {
                    Debug.Log("Waypoint added: " + posMarker);
                }
            }
            else
            {
                if (ops.hasDebugOutput())
                {
                    Debug.Log("Nothing");
                }
            }
            return tempWaypoints;
        }

        //finds the point around the obstacle bounds that is closest to the destination
        private Vector3 findBestAvoidVector(ObstaclesInfo obstaclesInfo, Vector3 destination)
        {

            // Picks a detour point outside the nearest obstacle's box, or outside the combined box
            // of several obstacles. The point is on the face nearest the averaged hit and pushed
            // toward the edge nearest the destination. The clearance is 1.1 times our radius, or
            // 1.1 times the squadron radius for fighters.
            IList<OperationsControl> obstacles = obstaclesInfo.getObstacleOps();

            OperationsControl nearestObstacle = obstaclesInfo.getNearestObstacle();//the nearest obstacle which is used to work out which angle might be best to pass through.

            RaycastHit hit = obstaclesInfo.getHitForObstacle(nearestObstacle.gameObject);


            Vector3 hitPoint = hit.point;
            if (hitPoint == Vector3.zero)//if the pos is zero then this is a calculated check where we are inside the collider. We use the coords of the object itself in this case. 
            {
                hitPoint = obstaclesInfo.getOrigin();
            }
            Vector3 hitPointLocal = Vector3.zero;
            Vector3 hitPointFixed = Vector3.zero;
            // A new obstacle root restarts the window with this hit alone. The same root rolls the
            // window and uses the average of up to numberOfHitsToAverage hits.
            if (previousObstacleCollider == null || previousObstacleCollider != hit.collider.transform.root.gameObject)
            {
                hitPointLocal = nearestObstacle.transform.InverseTransformPoint(hitPoint);
                hitPointFixed = hitPoint;
                previousObstacleCollider = hit.collider.transform.root.gameObject;
                obstacleHits.Clear();
                obstacleHits.Add(hitPoint);
                GizmoDisplayer.gizmoPoint(hitPoint, ops.GetHashCode().ToString() + "pfhit");
            }
            else if (previousObstacleCollider == hit.collider.transform.root.gameObject)
            {
                if (obstacleHits.Count >= numberOfHitsToAverage)
                {
                    obstacleHits.Remove(obstacleHits.First()); //now continuously averaging hits
                }
                obstacleHits.Add(hitPoint);
                Vector3 hitHitAverage = Vector3.zero;

                for (int i = 0; i< obstacleHits.Count; i++)
                {
                    hitHitAverage = hitHitAverage + obstacleHits[i];
                }
                hitPointLocal = nearestObstacle.transform.InverseTransformPoint(hitHitAverage / obstacleHits.Count);//regular hit during average
                hitPointFixed = hitHitAverage / obstacleHits.Count;

                GizmoDisplayer.gizmoPoint((hitHitAverage / obstacleHits.Count), ops.GetHashCode().ToString() + "pfhit");
            }

            if (obstacles.Count == 1)
            {
                int indexForSmallestDistance = 0;
                bool sign = false;
                float distanceFromExtent = -1;
                Vector3 ext;
                // Half-sizes come from the prefab's pathfinding collider bounds when it has one,
                // otherwise from the ship's extents.
                if (nearestObstacle.unitPrefabInfo.pathfindingCollider == null)
                {
                    ext = nearestObstacle.extents;
                }
                else
                {
                    ext = nearestObstacle.unitPrefabInfo.pathfindingCollider.bounds.extents;
                }

                //work out which face of the bounds the hit is closest to
                for (int i = 0; i < 3; i++)
                {
                    // For each axis, the gap between the extent and the hit coordinate decides the
                    // nearest face. With extents (10,5,20) and hit (9,1,3) the gaps are 1, 4 and
                    // 17, so x wins with a positive sign, and a radius of 4 puts x at 10 + 4.4 =
                    // 14.4.
                    float dist = Mathf.Abs(Mathf.Abs(ext[i]) - Mathf.Abs(hitPointLocal[i]));
                    if (distanceFromExtent > dist || distanceFromExtent < 0)
                    {
                        distanceFromExtent = dist;
                        indexForSmallestDistance = i;
                        sign = (hitPointLocal[i] > 0.0f);
                    }
                }
                if (sign)
                {
                    if (ops.shipData.flightMode != FlightModes.Fighter)
                    {
                        hitPointLocal[indexForSmallestDistance] = ext[indexForSmallestDistance] + ops.radius * 1.1f;
                    }
                    else
                    {
                        hitPointLocal[indexForSmallestDistance] = ext[indexForSmallestDistance] + ops.formationNode.getAssignedFormation(FormationType.Squadron).squadronRadius * 1.1f;
                    }
                }
                else
                {
                    if (ops.shipData.flightMode != FlightModes.Fighter)
                    {
                        hitPointLocal[indexForSmallestDistance] = -(ext[indexForSmallestDistance] + ops.radius * 1.1f);
                    }
                    else
                    {
                        hitPointLocal[indexForSmallestDistance] = -(ext[indexForSmallestDistance] + ops.formationNode.getAssignedFormation(FormationType.Squadron).squadronRadius * 1.1f);
                    }
                }

                //of the remaining axes, pick the edge closest to the destination
                List<int> remainingAxes = new List<int>() { 0, 1, 2 };
                remainingAxes.Remove(indexForSmallestDistance);
                int edgeIndex = 0;
                distanceFromExtent = -1;
                // Of the two remaining axes, each edge candidate takes the pushed face coordinate
                // plus that axis at plus or minus its extent, by the destination's sign. The
                // candidate nearest the destination wins and that coordinate is pushed out the
                // same way; the third axis keeps the hit value.
                Vector3 destinationLocal = nearestObstacle.transform.InverseTransformPoint(destination);
                for (int i = 0; i < remainingAxes.Count; i++)
                {
                    int axis = remainingAxes[i];
                    Vector3 edgePoint = Vector3.zero;
                    edgePoint[indexForSmallestDistance] = hitPointLocal[indexForSmallestDistance];
                    if (destinationLocal[axis] < 0)
                    {
                        edgePoint[axis] = -ext[axis];
                    }
                    else
                    {
                        edgePoint[axis] = ext[axis];
                    }
                    float dist = Vector3.Distance(destinationLocal, edgePoint);
                    if (distanceFromExtent > dist || distanceFromExtent < 0)
                    {
                        distanceFromExtent = dist;
                        edgeIndex = axis;
                        sign = (destinationLocal[axis] > 0.0f);
                    }
                    GizmoDisplayer.gizmoPoint(nearestObstacle.transform.TransformPoint(edgePoint), ops.GetHashCode().ToString() + "pfedgetest" + i.ToString());
                }
                if (sign)
                {
                    if (ops.shipData.flightMode != FlightModes.Fighter)
                    {
                        hitPointLocal[edgeIndex] = ext[edgeIndex] + ops.radius * 1.1f;
                    }
                    else
                    {
                        hitPointLocal[edgeIndex] = ext[edgeIndex] + ops.formationNode.getAssignedFormation(FormationType.Squadron).squadronRadius * 1.1f;
                    }
                }
                else
                {
                    if (ops.shipData.flightMode != FlightModes.Fighter)
                    {
                        hitPointLocal[edgeIndex] = -(ext[edgeIndex] + ops.radius * 1.1f);
                    }
                    else
                    {
                        hitPointLocal[edgeIndex] = -(ext[edgeIndex] + ops.formationNode.getAssignedFormation(FormationType.Squadron).squadronRadius * 1.1f);
                    }
                }
                if (ops.hasDebugOutput())
                {
                    Debug.Log(hitPointLocal);
                }

                // The detour point is turned back into world space from the obstacle's frame
                // before it is returned.
                Vector3 finalPosition = nearestObstacle.transform.TransformPoint(hitPointLocal);
                Vector3 finalPositionRelative = ops.shipControl.rotationMarker.transform.InverseTransformPoint(finalPosition);
                if (finalPositionRelative.z < 0) //the avoidance point is behind us
                {
                    ops.aiControl.getDestinationPoint();
                }
                return finalPosition;
            }
            else if (obstacles.Count > 1)
            {
                // The first two bound positions are taken as opposite corners of a world-axis box.
                // Corners (0,0,0) and (100,40,60) give centre (50,20,30) and half-sizes
                // (50,20,30). Face and edge pushes then work on that box, and the centre is added
                // back on return.
                List<Vector3> boundPositions = obstaclesInfo.getBoundPositions();
                Vector3 boundsCentre = Vector3.Lerp(boundPositions[0], boundPositions[1], 0.5f);
                Vector3 boundsExtents = (boundPositions[1] - boundPositions[0]) * 0.5f;
                GizmoDisplayer.gizmoCube(boundsCentre, boundsExtents * 2);
                // The hit is expressed relative to the combined bounds centre in world axes, not
                // in nearestObstacle's local space.
                hitPointLocal = hitPointFixed - boundsCentre;

                int indexForSmallestDistance = 0;
                bool sign = false;
                float distanceFromExtent = -1;

                //work out which face of the combined bounds the hit is closest to
                for (int i = 0; i < 3; i++)
                {
                    float dist = Mathf.Abs(Mathf.Abs(boundsExtents[i]) - Mathf.Abs(hitPointLocal[i]));
                    if (distanceFromExtent > dist || distanceFromExtent < 0)
                    {
                        distanceFromExtent = dist;
                        indexForSmallestDistance = i;
                        sign = (hitPointLocal[i] > 0.0f);
                    }
                }
                if (sign)
                {
                    if (ops.shipData.flightMode != FlightModes.Fighter)
                    {
                        hitPointLocal[indexForSmallestDistance] = boundsExtents[indexForSmallestDistance] + ops.radius * 1.1f;
                    }
                    else
                    {
                        hitPointLocal[indexForSmallestDistance] = boundsExtents[indexForSmallestDistance] + ops.formationNode.getAssignedFormation(FormationType.Squadron).squadronRadius * 1.1f;
                    }
                }
                else
                {
                    if (ops.shipData.flightMode != FlightModes.Fighter)
                    {
                        hitPointLocal[indexForSmallestDistance] = -(boundsExtents[indexForSmallestDistance] + ops.radius * 1.1f);
                    }
                    else
                    {
                        hitPointLocal[indexForSmallestDistance] = -(boundsExtents[indexForSmallestDistance] + ops.formationNode.getAssignedFormation(FormationType.Squadron).squadronRadius * 1.1f);
                    }
                }

                //of the remaining axes, pick the edge closest to the destination
                List<int> remainingAxes = new List<int>() { 0, 1, 2 };
                remainingAxes.Remove(indexForSmallestDistance);
                int edgeIndex = 0;
                distanceFromExtent = -1;
                // destinationLocal is taken in nearestObstacle's local space and the edge extents
                // come from nearestObstacle.extents, while the hit uses the world-axis combined bounds.
                Vector3 destinationLocal = nearestObstacle.transform.InverseTransformPoint(destination);
                for (int i = 0; i < remainingAxes.Count; i++)
                {
                    int axis = remainingAxes[i];
                    Vector3 edgePoint = Vector3.zero;
                    if (destinationLocal[axis] < 0)
                    {
                        edgePoint[axis] = -nearestObstacle.extents[axis];
                    }
                    else
                    {
                        edgePoint[axis] = nearestObstacle.extents[axis];
                    }
                    float dist = Vector3.Distance(destinationLocal, boundsCentre + edgePoint);
                    if (distanceFromExtent > dist || distanceFromExtent < 0)
                    {
                        distanceFromExtent = dist;
                        edgeIndex = axis;
                        sign = (destinationLocal[axis] > 0.0f);
                    }
                }
                if (sign)
                {
                    if (ops.shipData.flightMode != FlightModes.Fighter)
                    {
                        hitPointLocal[edgeIndex] = boundsExtents[edgeIndex] + ops.radius * 1.1f;
                    }
                    else
                    {
                        hitPointLocal[edgeIndex] = boundsExtents[edgeIndex] + ops.formationNode.getAssignedFormation(FormationType.Squadron).squadronRadius * 1.1f;
                    }
                }
                else
                {
                    if (ops.shipData.flightMode != FlightModes.Fighter)
                    {
                        hitPointLocal[edgeIndex] = -(boundsExtents[edgeIndex] + ops.radius * 1.1f);
                    }
                    else
                    {
                        hitPointLocal[edgeIndex] = -(boundsExtents[edgeIndex] + ops.formationNode.getAssignedFormation(FormationType.Squadron).squadronRadius * 1.1f);
                    }
                }
                if (ops.hasDebugOutput())
                {
                    Debug.Log(hitPointLocal);
                }
                return hitPointLocal + boundsCentre;
            }

            // With no obstacles the result is the zero vector, which createAvoidancePath treats as
            // no detour.
            Debug.Log("No hits found");
            return Vector3.zero;
        }

        /// <summary>
        /// Returns the local distance of the farthest extent marker, caching it after the first
        /// nonzero result. Markers at (3,0,4) and (0,0,6) give 6. With no markers, or all at the
        /// origin, it finds zero again on every call.
        /// </summary>
        public float findRadiusForMovementDirection()
        {
            if (cachedForwardRadius == 0)
            {

                float longestMarkerMagnitude = 0;
                for (int i = 0; i < ops.extentMarkers.Length; i++)
                {
                    float newMagnitude = ops.extentMarkers[i].localPosition.magnitude;
                    if (longestMarkerMagnitude < newMagnitude) //here we just get the extent for the longest axis which would probably be within the comfort range of enough space for the ship to manouvre on the shortest axes
                    {
                        longestMarkerMagnitude = newMagnitude;
                    }
                }

                cachedForwardRadius = longestMarkerMagnitude;
            }


            return cachedForwardRadius;
        }
    }
}
