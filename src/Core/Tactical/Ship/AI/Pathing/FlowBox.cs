using JALNERO.Core.Tactical.Ship.Formations;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.AI.Pathing
{
    /// <summary>
    /// A trigger box placed on one side of a ship. Other ships that are heading into it are pushed
    /// away from the owner, along ownerDirection.
    /// </summary>
    [System.Serializable]
    [ExecuteInEditMode]
    public class FlowBox : MonoBehaviour
    {
        private Transform flowboxColliderTransform;
        public BoxCollider flowBoxCollider;

        /// <summary>
        /// This will be used to help the AI decide if it should slow down, speed up, change direction, or other commands
        /// </summary>
        public Vector3 ownerDirection;

        /// <summary>
        /// This is compared with the angle, in degrees, between the direction to avoid and the
        /// direction from the box to the destination. Ships in the same formation get
        /// formationAllowanceAngle taken off it.
        /// </summary>
        public float activeAngle = 90f;// no matter the angle, direction, or type, as long as angle is less than this angle, the flowbox habeit, it is "active", 90 by default. 0 means inactive, 180 means completely active, no matter what. 
        /// <summary>
        /// Once this activeAngle is reached, it is considered important...
        /// </summary>
        private float reduceImportantOfActiveAngleAbove = 0.5f; // how much to reduce importance of this for avoidance.
        private float formationAllowanceAngle = 10f; // the amount which should be subtracted from active angle if both parties are in the same formation

        private Collider[] destinationCheckResult = new Collider[10];

        private float smallestDimension; // this is used to determine how big the gizmos should be when drawn...

#pragma warning disable 414
        private float activeAngleImportanceCutoff;
#pragma warning restore 414

        /// <summary>
        /// The ship that owns this flow box
        /// </summary>
        [HideInInspector] public OperationsControl ops;


        private Vector3 directionToAvoidGlobal; // this is calculated once when preparing
        private Vector3 directionOfDestinationFromFlowbox; // calculated once when preparing
        private Vector3 directionOfDestinationFromOwner;
        private float angleBetweenFlowBoxDirAndDest;
        private float angleBetweenFlowBoxDirAndDestFromOwnerPos;
        private bool _shouldApply;
        private bool _destinationInsideFlowBox;
        private bool _destinationInsideOwnerOnThisSide;
        private int hitCount; // private

        public static Mesh arrowMesh; // used in editor
        public void OnDrawGizmosSelected()
        {
            // introduce arrow mesh
            if (arrowMesh == null)
            {
                // Loaded once and kept in a static field, so every flow box shares the same arrow
                // mesh when drawing gizmos.
                arrowMesh = Resources.Load<GameObject>("Mesh/debugArrow").GetComponentInChildren<MeshFilter>().sharedMesh;
                arrowMesh.RecalculateNormals();
            }

            if (ownerDirection != Vector3.zero)
            {
                Gizmos.DrawMesh(
                    arrowMesh,
                    flowboxColliderTransform.position,
                    Quaternion.LookRotation(flowboxColliderTransform.TransformDirection(ownerDirection), Vector3.up),
                    new Vector3(smallestDimension * 0.025f, smallestDimension * 0.025f, smallestDimension * 0.025f)
                );
            }
        }
        private float finalActiveAngle;

        /// <summary>
        /// Initializes the flowbox component.
        /// </summary>
        /// <param name="ops">The ship that owns this flow box</param>
        /// <param name="position">The flow box position relative to the ops position, on its own transform, orients toward outside the owner, with own forward direction being the normal.</param>
        /// <param name="size">The size of flow box</param>
        public void init(OperationsControl ops, Vector3 position, Vector3 size)
        {
            this.ops = ops;
            // create own box collider
            flowBoxCollider = gameObject.AddComponent<BoxCollider>();
            flowBoxCollider.size = size;
            flowBoxCollider.isTrigger = true;
            flowboxColliderTransform = flowBoxCollider.transform;
            // assign self to owner, setting relative position, and initialize.
            gameObject.transform.SetParent(ops.transform, false);
            gameObject.transform.localPosition = position;
            // The box sits at position relative to the owner, so ownerDirection points back toward
            // the owner. A box at (0,0,5) gets (0,0,-1).
            ownerDirection = -position.normalized;
            gameObject.layer = LayerMask.NameToLayer("FlowBoxCollider");
            // The gizmo arrow is scaled by this. A box of size (4,6,8) draws at 4 * 0.025 = 0.1.
            smallestDimension = Mathf.Min(size.x, Mathf.Min(size.y, size.z));
            activeAngleImportanceCutoff = activeAngle * reduceImportantOfActiveAngleAbove;
        }

        /// <summary>
        /// This is for boxes placed in the prefab rather than built by init. Here ops and the
        /// collider have to be assigned before this call.
        /// </summary>
        public void InitManual()
        {
            flowboxColliderTransform = flowBoxCollider.transform;
        }

        /// <summary>
        /// Calculates whether or not the flow box should be applied to ship that is passed
        /// </summary>
        /// <param name="destination">Destination of other ship</param>
        /// <param name="forOther">The other ship</param>
        public void Prepare(Vector3 destination, OperationsControl forOther)
        {
            // Reset on every call so the formation allowance is taken off once per call and does
            // not build up.
            finalActiveAngle = activeAngle;
            _destinationInsideFlowBox = false;
            if (ownerDirection != Vector3.zero)
            {
                directionToAvoidGlobal = flowboxColliderTransform.TransformDirection(ownerDirection);
            }
            else
            {
                // A centre box (ownerDirection zero) has no fixed side. It pushes directly away
                // from the owner toward the other ship.
                directionToAvoidGlobal = Vector3.Normalize(ops.myTransform.position - forOther.myTransform.position);
            }
            directionOfDestinationFromFlowbox = destination - flowboxColliderTransform.position;
            angleBetweenFlowBoxDirAndDest = Vector3.Angle(directionOfDestinationFromFlowbox, directionToAvoidGlobal);
            directionOfDestinationFromOwner = destination - ops.myTransform.position;
            angleBetweenFlowBoxDirAndDestFromOwnerPos = Vector3.Angle(directionOfDestinationFromOwner, directionToAvoidGlobal);
            // If the destination is in front of this face from the box, but behind it as seen from
            // the owner's centre, it lies between this box and the owner. The box then stays out
            // of the way.
            if (angleBetweenFlowBoxDirAndDestFromOwnerPos > 90f && angleBetweenFlowBoxDirAndDest < 90f)
            {
                _destinationInsideOwnerOnThisSide = true;
            }
            else
            {
                _destinationInsideOwnerOnThisSide = false;
            }
            if (ownerDirection == Vector3.zero)
            {
                _destinationInsideOwnerOnThisSide = false;
                // Setting the angle to 0 means the centre box passes any active angle above zero,
                // so its area covers every direction.
                angleBetweenFlowBoxDirAndDest = 0;// if owner is zero, consider the danger area this flowbox is protecting the entire arc
                _destinationInsideFlowBox = false;
            }

            // formation allowance
            if (forOther.formationNode.getAssignedFormation(FormationType.Formation) == ops.formationNode.getAssignedFormation(FormationType.Formation))
            {
                finalActiveAngle -= formationAllowanceAngle;
            }

            if (angleBetweenFlowBoxDirAndDest < finalActiveAngle && _destinationInsideOwnerOnThisSide == false && OtherShipShouldAvoidMe(forOther))
            {
                _shouldApply = true;
            }
            else
            {
                _shouldApply = false;
            }

            if (_shouldApply)
            {
                // Casts a ray straight up through the destination, starting below it by just over
                // twice the box's size magnitude. A hit means the destination sits within the
                // box's vertical span, and then the box does not push the ship away from its own
                // goal.
                if (flowBoxCollider.Raycast(new Ray(destination - new Vector3(0, flowBoxCollider.size.magnitude * 2.1f, 0), Vector3.up), out destinationCheckHit, flowBoxCollider.size.magnitude * 2.2f))
                {
                    _destinationInsideFlowBox = true;
                }
                // _destinationInsideFlowBox is cleared at the start of each call and only set
                // true here.
                if (_destinationInsideFlowBox)
                {
                    // if destination is inside this flow box, don't apply venctor
                    _shouldApply = false;
                }
            }
        }

        private RaycastHit destinationCheckHit;

        #region Public functions for client
        public float GetDestinationAngle()
        {
            return angleBetweenFlowBoxDirAndDest;
        }

        public bool IsDestinationInside()
        {
            return _destinationInsideFlowBox;
        }

        public bool ShouldApply()
        {
            return _shouldApply;
        }

        private float magnitudeMultiplier;
        /// <summary>
        /// Provides the flow direction that the passed ship should turn toward to avoid conditional flows colliding with this one.
        /// </summary>
        /// <param name="destination">Destination of ship to which avoidance flow should be applied</param>
        /// <param name="forOther">The other ship</param>
        /// <returns></returns>
        public Vector3 GetFlowDirection(Vector3 destination, OperationsControl forOther)
        {
            Vector3 flowDirection = Vector3.zero;
            // calc projections and get the flow direction proper
            if (_shouldApply)
            {
                if (ownerDirection != Vector3.zero)
                {
                    // for projecting current heading onto line between ops and avoidance real destination.
                    Vector3 projectedOnLine = Vector3.Project(directionOfDestinationFromFlowbox, directionToAvoidGlobal);
                    // Removes from the destination the part that lies along the avoid axis,
                    // leaving the sideways direction that goes around the box.
                    flowDirection = destination - (flowboxColliderTransform.position + projectedOnLine);
                    // normalize to get the global flow
                    flowDirection = Vector3.Normalize(flowDirection);
                }
                else
                {
                    flowDirection = -Vector3.Normalize(flowboxColliderTransform.position - forOther.myTransform.position);
                }
                // The faster the other ship is compared with the owner, the harder it is pushed.
                // Speeds of 20 against 10 double the vector.
                if (forOther.flightCharacteristicsCache.getMovementSpeed() > ops.flightCharacteristicsCache.getMovementSpeed())
                {
                    if(ops.databaseShip.shipData.flightCharacteristics.movementSpeed == 0)
                    {
                        // A base speed of zero would make the ratio divide by zero, so the push is
                        // fixed at double instead.
                        flowDirection *= 2f;
                    } else
                    {
                        flowDirection *= forOther.flightCharacteristicsCache.getMovementSpeed() / ops.flightCharacteristicsCache.getMovementSpeed();
                    }
                }
            }
            return flowDirection;
        }
        #endregion

        private RaycastHit distanceCheckHitInfo;
        private FlowBox repellerCheck;
        private IList<OperationsControl> obstacleHitOps;

        /// <summary>
        /// The checks run in order and the first match decides. Squadron mates never avoid each
        /// other, and a ship that will stop before reaching the obstacle hit does not need to
        /// avoid.
        /// </summary>
        public bool OtherShipShouldAvoidMe(OperationsControl otherOps)
        {
            // - don't avoid if formationmates
            if (otherOps.formationNode.getAssignedFormation(FormationType.Squadron).ships.Contains(ops))
            {
                return false;
            }
            // if other ship is going to stop before arriving at the flowbox, don't avoid it
            if (ownerDirection != Vector3.zero && ops.aiControl.pather.obstaclesInfo != null)
            {
                obstacleHitOps = ops.aiControl.pather.obstaclesInfo.getObstacleOps();
                for (int i = 0; i < obstacleHitOps.Count; i++)
                {
                    if (obstacleHitOps[i] == ops)
                    {
                        RaycastHit theHit = ops.aiControl.pather.obstaclesInfo.getHitForObstacle(ops.gameObject);
                        // The other ship ignores this box when it is further from this owner's
                        // recorded obstacle hit than its stopping distance plus its radius.
                        if (Vector3.Distance(otherOps.myTransform.position, theHit.point) > otherOps.aiControl.metrics.distanceToStop + otherOps.radius)
                        {
                            return false;
                        }
                    }
                }
            }

            // - if other ship is BIGGER than mine, avoid
            int FIGHTER = 3;
            int otherWeightClass = (int)otherOps.shipData.weightClass;
            int myWeightClass = (int)ops.shipData.weightClass;
            // A ship that cannot move can never get out of the way, so others always steer around
            // it.
            if(ops.shipData.flightCharacteristics.movementSpeed == 0)
            {
                // if my boat doesn't move, avoid
                return true;
            }
            // Boxes with a positive z in ownerDirection, and centre boxes, are avoided no matter
            // the size or distance.
            if(ownerDirection.z > 0f)
            {
                return true; // now everyone avoids
            }
            if(ownerDirection == Vector3.zero)
            {
                return true;
            }

            // don't avoid if other ship is the same size or smaller...
            if (otherWeightClass >= FIGHTER && otherWeightClass > myWeightClass)
            {
                return true;
            }
            // Between movers that reach here, the ship that is further from its own target gives
            // way.
            if(ops.aiControl.metrics.distanceToTarget < otherOps.aiControl.metrics.distanceToTarget)
            {
                return true;
            }
            return false;
        }
    }
}
