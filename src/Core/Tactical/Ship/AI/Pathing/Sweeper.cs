using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.Core.Tactical.Ship.AI.Pathing {

    //Gives positions a ship should move to in order to avoid collisions with other ships
    public class Sweeper {

        private Pather pather;
        private AIControl aiControl;
        private OperationsControl ops;
        //Tracker for every object within range of ship radius
        private Collider[] hitColliders = new Collider[40];

        List<OperationsControl> opsToCheckCache;
        HashSet<Transform> transformToCheckCache;
        Ticker cacheUpdateTicker;

        Transform myTransform;

        float lastClearXRot;
        float lastClearYRot;
       
        Transform markerTransform;

        public Sweeper(Pather pather) {
            this.pather = pather;
            this.aiControl = pather.aiControl;
            this.ops = pather.ops;
            this.opsToCheckCache = new List<OperationsControl>();
            this.transformToCheckCache = new HashSet<Transform>();
            this.cacheUpdateTicker = new Ticker(4);

            myTransform = ops.transform;

            markerTransform = aiControl.marker.transform;

        }

        //Return a step that this ship can move that will try and find line of sight
        public Vector3 sweepAroundTargetForSpace(OperationsControl target, GameObject targetPoint, float distance = 0.0f){
            // A zero distance means none was given; armed or repairing ships stop at 80% of
            // engagement range, e.g. 500 becomes 400, others at the full range.
            if(distance == 0) {
                if(ops.databaseShip.shipStock.canAttack() || ops.databaseShip.shipStock.canRepair()) {
                    distance = ops.shipControl.GetEngagementRange(target, targetPoint) * 0.8f;
                } else {
                    distance = ops.shipControl.GetEngagementRange(target, targetPoint);
                }
            }

            //PERFORMANCE WORKAROUND:
            if(cacheUpdateTicker.tick()) {
                opsToCheckCache.Clear();
                transformToCheckCache.Clear();
                IList<ShipStock> shipsToCheck = ShipStock.getStock(StockManager.activeShips);

                int myWeightClass = (int) ops.shipData.weightClass;
                OperationsControl tmpOps = null;
                bool skip = false;
                //WARNING: This entire section could be a potential point of contention for performance I think
                for(int i = 0; i < shipsToCheck.Count; i++){
                    tmpOps = shipsToCheck[i].ops;
                    skip = false;
                    if(tmpOps == null) {
                        Debug.LogError("NULL OPS: " + shipsToCheck[i].refName + " " + shipsToCheck[i].getPrefabName());
                        skip = true;
                    }
                    // Only ships no heavier than this one, created after it, and not targeting it
                    // are kept, so of two ships only the later one yields and they never wait on
                    // each other.
                    if(!skip && (int) tmpOps.shipData.weightClass <= myWeightClass && //if they weight class is smaller
                        tmpOps != ops && 
                        tmpOps != target && 
                        tmpOps.aiControl.getSingleTargetOps() != ops && //if they are not attacking me (if they are we will have to potentially do to much work)
                        tmpOps.databaseShip.shipStock.creationIndex > ops.databaseShip.shipStock.creationIndex){//if they were created after this object (mostly just to prevent 2 ships made at the same time from each thinking the other will move for them)
                        opsToCheckCache.Add(tmpOps);
                        transformToCheckCache.Add(tmpOps.transform);
                    }
                }
            }
            float xRotStep = 10.0f;

            Transform targetTransform = targetPoint.transform;
           
            markerTransform.position = targetTransform.position;
 
            // The step length is capped at the current distance to the target, so the sweep never
            // places the point farther out than the ship already is.
            Vector3 newPointStep = new Vector3(0f, 0f, Mathf.Min(Vector3.Distance(ops.transform.position, targetTransform.position),  distance));
            // The marker sits on the target and faces this ship, so the local forward offset lands
            // on the line from target to ship; roll is zeroed next so later yaw and pitch steps
            // stay level.
            markerTransform.LookAt(ops.transform);

            float tmpX = markerTransform.rotation.eulerAngles.x;
            float tmpY = markerTransform.rotation.eulerAngles.y;
            float tmpZ = 0;

            markerTransform.rotation = Quaternion.Euler(tmpX, tmpY, tmpZ);

            // The first sweep direction depends on whether this ship is above or below the target.
            bool goUp = false;
            if(targetTransform.position.y < myTransform.position.y){
                goUp = true;
            }

            bool goLeft = false;
            int count = 0;
            int goUpMod = -1;
            int lastUpdateCount = 10;
            int goLeftModMax = 1;
            int goLeftMod = 0;
            bool usableDestination = false;
            Vector3 sweepPoint = Vector3.zero;
            // The marker is rotated 10 degrees per try, alternating between pitch and yaw runs
            // that grow by one step every second switch; at most 10 points are tried and the last
            // one is returned even if it is blocked.
            do{
                if(count > 0){
                    if(goLeft){
                        if(goUp){
                            tmpX += xRotStep;
                        }else{
                            tmpX -= xRotStep;
                        }
                    }else{
                        if(goUp){
                            tmpY += xRotStep;
                        } else{
                            tmpY -= xRotStep;
                        }
                    }
                    markerTransform.rotation = Quaternion.Euler(tmpX, tmpY, tmpZ);
                }
                sweepPoint = markerTransform.TransformPoint(newPointStep);
                usableDestination = !isDestinationObstructedApprox(sweepPoint, opsToCheckCache, targetTransform);
                count++;
                goLeftMod--;
                if(goLeftMod <= 0){
                    goUpMod++;
                    goLeft = !goLeft;
                    if(goUpMod == 2){
                        goUpMod = 0;
                        goUp = !goUp;
                        goLeftModMax++;
                    }
                    goLeftMod = goLeftModMax;
                }
            }while(count < lastUpdateCount && !usableDestination);
            lastClearXRot = tmpX;
            lastClearYRot = tmpY;

            return sweepPoint;
            
        }

        /// <summary>
        /// Casts a box 1.5 times this ship's width and height from the candidate point to the
        /// target and counts only hits whose root is a cached ship; any other collider does not
        /// block.
        /// </summary>
        private bool isDestinationObstructedApprox(Vector3 targetPosition, List<OperationsControl> opsSource, Transform targetTransform, bool useDestination = true){
            
            float offsetRadius = ops.radius;
            Vector3 lookAtDiff = targetTransform.position - targetPosition;
            // When the point equals the target the direction is zero, so identity rotation is used
            // to keep LookRotation valid.
            int hitColliderCount = Physics.OverlapBoxNonAlloc(Vector3.Lerp(targetPosition, targetTransform.position, 0.5f), new Vector3(ops.extents.x * 1.5f, ops.extents.y *1.5f, Vector3.Distance(targetPosition, targetTransform.position) * 0.5f), hitColliders,
                 (lookAtDiff != Vector3.zero) ? Quaternion.LookRotation(lookAtDiff, Vector3.up): Quaternion.identity, (int)GameManager.layers.pathfindingDestinationColliders, QueryTriggerInteraction.Ignore);

            int result = hitColliderCount;
            //By The way, we use transform.root because we want to eliminate any ships trying to move around objects with several disconnected colliders
            for(int i = 0; i < hitColliderCount; i++){
                if(!transformToCheckCache.Contains(hitColliders[i].transform.root)){
                    result -= 1;
                }
            }
            return (result != 0);
        }
    }
}
