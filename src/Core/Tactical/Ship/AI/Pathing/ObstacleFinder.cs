/*
 * Finds the ships between this ship and its next waypoint by sweeping a cast along that path, and
 * fills one reused ObstaclesInfo with them. Each call first resets that object to the current
 * position, so a result kept from an earlier call changes as well. aiObstaclesListCreated records
 * the frame of the latest call. With detection disabled or no waypoint, the info comes back empty.
 */
using JALNERO.Core.Tactical.Ship.Formations;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.AI.Pathing
{
    public class ObstacleFinder
    {
        private Pather pather;
        private OperationsControl ops;
        private AIControl aiControl;
        public int aiObstaclesListCreated;

        private Transform myTransform;
        private Transform foundTransform;
        private GameObject foundGameObject;
        private OperationsControl otherOps;
        public ObstaclesInfo obstaclesInfo;

        public ObstacleFinder(Pather pather)
        {
            this.pather = pather;
            ops = pather.ops;
            aiControl = pather.aiControl;
            myTransform = ops.myTransform;
            obstaclesInfo = new ObstaclesInfo();
        }


        private RaycastHit[] obstacleRaycastHits;
        public ObstaclesInfo getObstaclesInfo()
        {
            Waypoint waypoint = pather.getNextWaypoint(false);
            Vector3 origin = myTransform.position;

            obstaclesInfo.reset(origin);

            float distanceToStop = aiControl.metrics.distanceToStop;
            float distanceToTurn = aiControl.metrics.turnDistance;
            if (ops.databaseShip.shipData.AIObstacleDetectionEnabled)
            {
                float radius = pather.findRadiusForMovementDirection();

                if (waypoint != null)
                {
                    Vector3 destination = waypoint.getPosition();
                    if (ops.databaseShip.shipData.weightClass == WeightClass.Missile)
                    {
                        // Missiles cast a ray reaching ten times their speed plus the radius,
                        // capped at the waypoint distance. Speed 20, radius 5 and a waypoint 100
                        // away give min(205, 100) = 100.
                        obstacleRaycastHits = Physics.RaycastAll(
                            origin,
                            (destination - origin),
                            Mathf.Min((ops.flightCharacteristicsCache.getMovementSpeed() * 10f) + radius, Vector3.Distance(destination, origin)), (int)GameManager.layers.pathfindingColliders,
                            QueryTriggerInteraction.Collide);
                    }
                    else
                    {
                        // Other ships sweep a box turned like the rotation marker over three times
                        // their speed plus the radius; with the same numbers that is min(65, 100)
                        // = 65. Fighters sweep their squadron's extents around the formation
                        // center, offset by their own position.
                        obstacleRaycastHits = Physics.BoxCastAll(
                            ops.databaseShip.shipData.weightClass == WeightClass.Fighter ? (ops.formationNode.getAssignedFormation(FormationType.Squadron).getFormationCenter() + origin ) : origin,
                            ops.databaseShip.shipData.weightClass == WeightClass.Fighter ? (ops.formationNode.getAssignedFormation(FormationType.Squadron).getSquadronExtents()) : ops.extents,
                            (destination - origin),
                            ops.shipControl.rotationMarker.transform.rotation,
                            Mathf.Min((ops.flightCharacteristicsCache.getMovementSpeed() * 3f) + radius, Vector3.Distance(destination, origin)),
                            (int)GameManager.layers.pathfindingColliders,
                            QueryTriggerInteraction.Collide);
                    }

                    for (int i = 0; i < obstacleRaycastHits.Length; i++)
                    {
                        // Hits are resolved to the root object, so several colliders of one ship
                        // yield one obstacle, stored with the first of its hits in the array.
                        foundTransform = obstacleRaycastHits[i].transform.root;
                        // Skips this ship itself and any root standing exactly at its position.
                        if (foundTransform.position != origin && foundTransform != myTransform)
                        {
                            foundGameObject = foundTransform.gameObject;

                            #region attack stuff
                            if (aiControl.getSingleTarget() == foundGameObject)
                            {
                                // Each hit on the single target overwrites the distance, so the
                                // last such hit in the array wins.
                                aiControl.metrics.setDistanceToAITargetRaycast(obstacleRaycastHits[i].distance);
                            }
                            #endregion
                            if (!obstaclesInfo.obstacleAdded(foundGameObject))
                            {
                                // The duplicate check must come before addObstacle, whose
                                // Dictionary.Add throws on a repeated object. Roots that are
                                // excluded or lack an OperationsControl are dropped.
                                if (!aiControl.AIObstacleExclude.Contains(foundGameObject))
                                {
                                    otherOps = foundGameObject.GetComponent<OperationsControl>();
                                    if(otherOps != null)
                                    {
                                        obstaclesInfo.addObstacle(foundGameObject, otherOps, obstacleRaycastHits[i]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            aiObstaclesListCreated = Time.frameCount;
            return obstaclesInfo;
        }

        public bool otherShipShouldMove(OperationsControl otherOps)
        {
            return false;
        }

        public bool obstacleIsInFrontOfMe(OperationsControl obstacle)
        {
            // The dot product with forward is the obstacle's local z, so only points strictly
            // ahead of this ship return true.
            return Vector3.Dot(Vector3.forward, myTransform.InverseTransformPoint(obstacle.transform.position)) > 0;
        }
    }
}
