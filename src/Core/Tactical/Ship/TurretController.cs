using System;
using System.Linq;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.UI.Tactical;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// Turret part of a ship. Picks targets from the AI's orders or its own search, checks range
    /// and yaw arc, turns turret and barrel each frame, and keeps exclusive-target registrations in
    /// step with its current target.
    /// </summary>
    public class TurretController : MonoBehaviour, ITargettablePart, IHighlightable, IVisiblePart, IPart, IExplodes, IHasHull, IShipWeaponController
    {
        public string prefabName;
        public Hull hull;
        public Vector3 startingLocalRotation = Vector3.zero;
        public Vector3 startingUp;
        private OperationsControl ops; // USE getOps() FOR THIS!!
        private bool opsFetched = false; // USE getOps() FOR THIS!!
        public GameObject barrel;
        public Gunner gunner;
        public WeaponData getWeaponData()
        {
            if (_weaponData == null)
            {
                var turretData = getTurretData();
                _weaponData = GameDataGlobal.find<WeaponData>(turretData.weaponIntName);
            }
            return _weaponData;
        }
        private WeaponData _weaponData;
        public TurretData getTurretData()
        {
            if (_turretData == null)
            {
                _turretData = GameDataGlobal.find<TurretData>(prefabName);
            }
            return _turretData;
        }
        private TurretData _turretData;
        public float horizontalArc = -1f;
        public float maxLocalYaw;
        public float minLocalYaw;
        public float localYawMiddle;

        public GameObject target;
        public OperationsControl targetOps;
        public GameObject targetPoint;
        public Vector3 weaponTargetPosition = Vector3.zero;
        private Ticker aiTick;

        public ExclusiveTargetService exclusiveTargetService
        {
            get
            {
                if (_exclusiveTargetService == null)
                {
                    _exclusiveTargetService = Service<ExclusiveTargetService>.GetInstance();
                }
                return _exclusiveTargetService;
            }
        }
                
        public ShaderController shaderController;
        public bool debugData = false;
        public TurretStock createdFrom;
        private bool highlightState = false;
        private ExclusiveTargetService _exclusiveTargetService;
        public bool usingOrderTarget = false;

        public bool on = true;
        private Vector3 ourPositionThisFrame = Vector3.zero;

        private string targettablePartId = "";

        private GameObject myGameObject;
        
        public int getUpgradeLevel()
        {
            return createdFrom.getUpgradeLevel();
        }

        private ShaderController getShaderController()
        {
            if(shaderController == null)
            {
                shaderController = new ShaderController(this.gameObject, getOps());
            }
            return shaderController;
        }
        
        public bool isUsingOrderTarget()
        {
            return usingOrderTarget;
        }
        
        public OperationsControl getOps()
        {
            if(opsFetched == false)
            {
                ops = this.transform.root.gameObject.GetComponent<OperationsControl>();
                opsFetched = true;
            }

            return ops;
        }

        public GameObject getGameObject()
        {
            
            return myGameObject;
        }

        public GameData getGameData()
        {
            return _turretData;
        }

        public void highlightOn(Color c)
        {
            getShaderController().outline(c);
            highlightState = true;
        }

        public void highlightOnPulse(Color c, Color c2, float rate)
        {
            getShaderController().outlinePulse(c, c2, rate);
            highlightState = true;
        }

        public void highlightOff()
        {
            getShaderController().normal();
            highlightState = false;
        }

        public bool isHighlighted()
        {
            return highlightState;
        }

        public void initialisePart(StockItemAttachable sourceItem)
        {
            myGameObject = this.gameObject;
            createdFrom = (TurretStock)sourceItem;

            //if the turret controller has an ops, that means we likely have a full connection to our vessel/station
            //for example, spawning a full vessel
            if (getOps() != null)
            {
                // The id is the ship's refName plus the port, so it is stable for the same ship
                // and port. Orphaned parts get a new Guid so their ids never collide.
                targettablePartId = getOps().databaseShip.shipStock.refName + "|turret" + createdFrom.getAttachedShipPort();
            }
            //if turret controller does not have an ops, our ops could be null for a few reasons.
            //One, we are a fragment of another turrets.  In this case, targetPartId is ignored.
            //Otherwise, we have disconnected from our hull for some reason.  perhaps we were never attached?
            else
            {
                targettablePartId = "orphanedPart" + Guid.NewGuid().ToString() + "|turret" + createdFrom.getAttachedShipPort();
            }

            // Hull gets getOps() even when it is null, as for an orphaned part.
            hull = new Hull(getOps(), (TurretStock)sourceItem, gameObject, this);
            startingLocalRotation = new Vector3(this.transform.localEulerAngles.x, this.transform.localEulerAngles.y, this.transform.localEulerAngles.z);

            // Assumes at least one Gunner in the children. The first one found becomes the barrel.
            // With none, indexing throws.
            gunner = this.gameObject.GetComponentsInChildren<Gunner>()[0];
            barrel = gunner.gameObject;

            // Without a ReplaceMe parent, horizontalArc stays -1, meaning no yaw limit. Arc checks
            // only run for values above zero, and exactly zero locks yaw to 0 in doRotation.
            var replaceMe = this.transform.gameObject.GetComponentInParent<ReplaceMe>();
            if (replaceMe != null)
            {
                horizontalArc = replaceMe.horizontalArc;
                // The yaw limits wrap through zero. Example: arc 120 gives max 60, min 300, middle
                // 180, so the allowed yaw is 0..60 and 300..360.
                maxLocalYaw = horizontalArc / 2;
                minLocalYaw = 360 - maxLocalYaw;
                localYawMiddle = maxLocalYaw + (360 - horizontalArc)*0.5f;
            }

            startingUp = this.transform.up;
        }

        public GameData getData()
        {
            return getTurretData();
        }

        // Use this for initialization
        void Start()
        {
            //Initialise the ticker factor.
            aiTick = new Ticker(1.0f);
        }
        
        public Gunner getGunner()
        {
            return gunner;
        }

        public void clearTarget()
        {
            if (targetOps != null && getOps() != null && getTurretData().targetShare == TargetShare.Exclusive)
                exclusiveTargetService.deRegister(this, targetOps);
            target = null;
            targetOps = null;
            targetPoint = null;
        }

        /// <summary>
        /// Does nothing until the root has an OperationsControl. When switched off, the turret
        /// stops retargeting and aiming but still updates shaders and hull.
        /// </summary>
        void LateUpdate()
        {
            if (getOps() != null)
            {
                if (isOn())
                {

                    ourPositionThisFrame = this.transform.position;
                    //RotateTowards has 3 requrements:  Source, Target, MaxDegreesDelta.
                    //Step 1.  Manage Source and Target
                    if (!ops.animationOverridesActive || ops.animationOverrides.turretAnimation == AnimationOverrides.TurretAnimationMode.ManualRotation)
                    {
                        // Target checks run on the aiTick interval, not every frame. Aiming below
                        // runs every frame.
                        if (aiTick.tick())
                        {
                            if (getWeaponData().effectToOther.damage > 0)
                            {
                                //Do some checks like:
                                //Is the range still valid on our current target?  If yes, keep going!
                                //Is out target probably dead?  If not, continue!
                                //flightMode no longer willTarget?  Yes, search once.
                                //if any no's above were yes, then
                                //Search Once.  return

                                //if target no longer valid, immediately search for another target because we will likely have one.
                                if (targetOps == null || targetPoint == null || !targetHittable(targetPoint) || (OrderTargetExists() && !OrderTargetMatchesTurretTarget()))
                                {
                                    findTarget();
                                }
                            }
                            else if (getWeaponData().effectToOther.damage < 0)
                            {
                                //if target no longer valid, immediately search for another target because we will likely have one.
                                //This also sets the target to null, if the target is repaired
                                //Example:
                                //Our shipId is still valid.
                                //But the hull is already repaired, so healing again is a waste.
                                if (targetOps != null && targetOps.getHullObject().stockHull.isHullRepaired())
                                {
                                    clearTarget();
                                }

                                // targetHittable is given targetPoint, which can be null if only
                                // targetOps is set. Order matters: the null tests on targetOps and
                                // targetPoint must stay first.
                                if (targetOps == null || targetPoint == null || !targetHittable(targetPoint) || targetOps.getHullObject().stockHull.isHullRepaired() || (OrderTargetExists() && !OrderTargetMatchesTurretTarget()))
                                {
                                    findTarget();
                                }
                            }

                        }
                    }

                    //Do we want to animate or not?
                    if (!ops.animationOverridesActive || ops.animationOverrides.turretAnimation != AnimationOverrides.TurretAnimationMode.KeyFramed)
                        alignWeaponsOnTarget();
                }

                getShaderController().update();

                //Update Healht Status Icon
                if(hull != null) {
                    hull.update();
                }
            }
        }

        /// <summary>
        /// Order targets come first. The AI's general search is only the fallback.
        /// </summary>
        private void findTarget()
        {
            if (!FindOrderTarget())
            {
                findNewTarget();
            }
        }

        private bool OrderTargetExists()
        {
            var aiControl = ops.aiControl;
            return aiControl.getSingleTargetOps() != null;
        }

        private bool OrderTargetMatchesTurretTarget()
        {
            var aiControl = ops.aiControl;
            return aiControl.getSingleTargetOps() == getTargetOps();
        }
        
        private bool FindOrderTarget()
        {
            var ops = getOps();
            
            if (ops.aiControl.HasActiveGoal())
            {
                var targetShip = ops.aiControl.getSingleTargetOps();
                var targetPoint = ops.aiControl.GetSingleTargetPoint();
                
                if (targetShip != null)
                {
                    // Damage weapons follow only Attack orders and repair beams only repair jobs.
                    // Otherwise the order is ignored and findNewTarget runs.
                    if ( (ops.aiControl.state.GetAttackAction() == AttackActions.Attack && getWeaponData().effectToOther.damage > 0) ||
                       ((ops.aiControl.state.GetJob() == Job.RepairHull || ops.aiControl.state.GetJob() == Job.RepairPart) && getWeaponData().effectToOther.damage < 0))
                    {
                        if (targetAllowed(targetShip, ops.aiControl.getTargettedPart()))
                        {
                            // When lookForSecondaryTargets is off, the ordered target is kept even
                            // if it is out of range or arc, so the turret waits on it.
                            if (targetHittable(targetPoint) || !getTurretData().lookForSecondaryTargets)
                            {
                                if (ops.aiControl.getTargettedPart() != null)
                                {
                                    setTargetPart(ops.aiControl.getTargettedPart().getGameObject(), targetShip);
                                    usingOrderTarget = true;
                                    return true;
                                }
                                //We don't want to set a new job aiming for the whole ship if only a part was found ..
                                if (ops.aiControl.GetActiveGoal().activeJob.jobQueueItem.job != Job.AttackPart && ops.aiControl.GetActiveGoal().activeJob.jobQueueItem.job != Job.RepairPart)
                                {
                                    setTarget(targetShip, targetPoint);
                                    usingOrderTarget = true;
                                    return true;
                                }

                                usingOrderTarget = false;
                                return false;
                            }
                        }

                        //We may have been jamming before. Look through our possible targets and see if anybody else is in the line of fire.
                        foreach (var ourTargetOps in ops.aiControl.GetActiveGoal().activeJob.jobQueueItem.targetOps)
                        {

                            if (ourTargetOps != null)
                            {
                                var newTargetPoint = ourTargetOps.GetClosestTargetPoint(ourPositionThisFrame);

                                if (targetAllowed(ourTargetOps) && targetHittable(newTargetPoint) && ops.aiControl.GetActiveGoal().activeJob.jobQueueItem.job != Job.AttackPart && ops.aiControl.GetActiveGoal().activeJob.jobQueueItem.job != Job.RepairPart)
                                {
                                    setTarget(ourTargetOps, newTargetPoint);
                                    usingOrderTarget = true;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            usingOrderTarget = false;
            return false;
        }

        private bool findNewTarget()

        {
            var ops = getOps();

            //effectToOther will only ever be negative on healer turrets
            //if statement organised so that healers are at the bottom and will only be used if they really
                //need to be used (i.e. as a last resort after everything else has been checked)
            if (getWeaponData().effectToOther.damage > 0)
            {
                var target = ops.aiControl.findTarget(getTurretData().willTarget, this);

                if (target != null)
                {
                    
                    GameObject newTargetPoint = target.GetClosestTargetPoint(ourPositionThisFrame);

                    if (ops.hasDebugOutput())
                        Debug.Log("Target found: " + target);

                    if (targetAllowed(target) && targetHittable(newTargetPoint))
                    {
                        setTarget(target, newTargetPoint);
                        return true;
                    }
                }
            }
            else if (getWeaponData().effectToOther.damage < 0)
            {
                // The extra false argument is passed only for repair beams.
                var target = ops.aiControl.findTarget(getTurretData().willTarget, this, false);

                if (target != null)
                {

                    GameObject newTargetPoint = target.GetClosestTargetPoint(ourPositionThisFrame);

                    if (ops.hasDebugOutput())
                        Debug.Log("Target found: " + target);

                    if (targetAllowed(target) && targetHittable(newTargetPoint))
                    {
                        setTarget(target, newTargetPoint);
                        return true;
                    }
                }
            }

            return false;
        }

        public GameObject getTarget()
        {
            if (getOps().animationOverridesActive && (getOps().animationOverrides.turretAnimation == AnimationOverrides.TurretAnimationMode.UseFollower))
            {
                return ops.unitPrefabInfo.turretFollower;
            }
            return target;
        }
        
        public GameObject getTargetPoint()
        {
            if (getOps().animationOverridesActive && (getOps().animationOverrides.turretAnimation == AnimationOverrides.TurretAnimationMode.UseFollower))
            {
                return ops.unitPrefabInfo.turretFollower;
            }
            return targetPoint;
        }
        
        public OperationsControl getTargetOps()
        {
            // Reads the ops field directly, so it relies on getOps() having run before.
            if (ops.animationOverridesActive && (ops.animationOverrides.turretAnimation == AnimationOverrides.TurretAnimationMode.UseFollower))
            {
                return null;
            }
            return targetOps;
        }

        public void setTarget(GameObject go, GameObject targetPoint)
        {
            // The old target is captured first. It is only a change when the OperationsControl
            // differs, so aiming at another point on the same ship keeps the exclusive
            // registration.
            OperationsControl tOpsOld = targetOps; //capture old targetOps for exclusion management.

            //General set target.
            target = go;
            targetOps = go.GetComponent<OperationsControl>();
            this.targetPoint = targetPoint;

            //Updating Exlusive Target
            if(getTurretData().targetShare == TargetShare.Exclusive)
            {
                //Now we need to handle our registery for Exclusive Targetting.
                //if our target has changed, just deregister from the old and register on the new.
                if (tOpsOld != targetOps)
                {
                    //deregister
                    exclusiveTargetService.deRegister(this, tOpsOld);
                    //register
                    exclusiveTargetService.register(this, targetOps);
                }
            }

        }
        
        public void setTarget(OperationsControl ops, GameObject targetPoint)
        {
            OperationsControl tOpsOld = targetOps; //capture old targetOps for exclusion management.

            target = ops.gameObject;
            // Uses the root's OperationsControl, so a sub-object still registers against the
            // owning ship.
            targetOps = target.transform.root.GetComponent<OperationsControl>();
            this.targetPoint = targetPoint;

            //Updating Exlusive Target
            if (getTurretData().targetShare == TargetShare.Exclusive)
            {
                //Now we need to handle our registery for Exclusive Targetting.
                //if our target has changed, just deregister from the old and register on the new.
                if (tOpsOld != targetOps)
                {
                    //deregister
                    exclusiveTargetService.deRegister(this, tOpsOld);
                    //register
                    exclusiveTargetService.register(this, targetOps);
                }
            }
        }
        
        public void setTargetPart(GameObject go, OperationsControl tOps)
        {
            OperationsControl tOpsOld = targetOps; //capture old targetOps for exclusion management.
            
            //General set target.
            target = go;
            targetOps = tOps;
            // The part itself is both the target and the aim point.
            targetPoint = go;

            //Updating Exlusive Target
            if (getTurretData().targetShare == TargetShare.Exclusive)
            {
                //Now we need to handle our registery for Exclusive Targetting.
                //if our target has changed, just deregister from the old and register on the new.
                if (tOpsOld != targetOps)
                {
                    //deregister
                    exclusiveTargetService.deRegister(this, tOpsOld);
                    //register
                    exclusiveTargetService.register(this, targetOps);
                }
            }

        }

        public bool targetAllowed(OperationsControl potentialTarget, ITargettablePart targettedPart = null) {

			// self target
            if (potentialTarget == ops)
            {
                return false;
            }
            

            // can target target
            if (potentialTarget.shipData.canBeTargeted == false)
            {
                return false;
            }

            // weapon people
            if (!getTurretData().willTarget.Contains(potentialTarget.shipData.flightMode))
            {
                return false;
            }

            // Repair turrets only fix friendly or allied
            if (getWeaponData().effectToOther.damage < 0)
            {
                // Repair beams accept only their own faction or an ally of it.
                if((ops.iff.getFaction() != potentialTarget.iff.getFaction() && !ops.iff.getFaction().hasAlly(potentialTarget.iff.getFaction().factionId)) )
                {
                    return false;
                }
                
                // Skip repairing already repaired artifacts
                Hull potentialTargetHull = null;
                // A targeted part's hull is checked before the ship's, so a repaired ship with a
                // damaged part is still allowed.
                if (targettedPart != null)
                    potentialTargetHull = targettedPart.getHullObject();
                if (potentialTargetHull == null)
                    potentialTargetHull = potentialTarget.getHullObject();
                
                if (potentialTargetHull.stockHull.isHullRepaired())
                {
                    return false;
                }
                                
            }

			return true;
		}

		public bool targetHittable(GameObject potentialTarget) {
            Vector3 potentialTarPos = potentialTarget.transform.position;

            bool hittable = true;
            // in range
              if (Vector3.Distance(potentialTarPos, ourPositionThisFrame) > gunner.getWeaponRange())
            {
                hittable = false;
                return hittable;
            }

            if (horizontalArc > 0)
            {
                // The turret is briefly rotated to face the target so Unity gives the local
                // rotation against the parent. It is put back before returning, so the check moves
                // nothing.
                Transform t = this.transform;
                Quaternion origAngle = t.rotation;
                Quaternion newAngle = Quaternion.LookRotation(potentialTarPos - ourPositionThisFrame, t.up);
                t.rotation = newAngle;
                Quaternion localrot = t.localRotation;
                t.rotation = origAngle;

                Vector3 lerEuler = localrot.eulerAngles;
                // Local yaw is 0..360 with 0 at the mount's rest heading. The dead zone lies
                // between maxLocalYaw and minLocalYaw, split at localYawMiddle. Example: a 90
                // degree arc gives max 45, min 315, middle 180, so 46..180 is past max and
                // 181..314 is past min.
                if (lerEuler.y > localYawMiddle && lerEuler.y < minLocalYaw)
                {
                    hittable = false;
                    return hittable;
                }
                else if (lerEuler.y <= localYawMiddle && lerEuler.y > maxLocalYaw)
                {
                    hittable = false;
                    return hittable;
                }
            }

            return hittable;


		}

        public bool isAvailableToTarget(OperationsControl potentialTarget)
        {
            // Shared turrets, or a re-check of the current target, are always allowed. The service
            // decides only for a new exclusive target.
            if (getTurretData().targetShare != TargetShare.Exclusive || potentialTarget == targetOps)
                return true;
            else
            {
                return exclusiveTargetService.isAvailable(this, potentialTarget);
            }
        }

        private void alignWeaponsOnTarget()
        {

            GameObject targPoint = getTargetPoint();

            if (targPoint != null)
            {
                // targOps is found from the point's root, so a follower object with no
                // OperationsControl is aimed at its raw position.
                GameObject targ = targPoint.transform.root.gameObject;

                weaponTargetPosition = targPoint.transform.position;
                //turret is still at previous location

                OperationsControl targOps = targ.GetComponent<OperationsControl>();

                if (targOps != null)
                {
                    // Turret and barrel each get their own lead position, because they stand at
                    // different points.
                    weaponTargetPosition = ops.aiControl.metrics.findWeaponTargetPosition(targPoint, targOps, this.transform, getWeaponData());
                    gunner.distanceToTargetAfterTravel = Vector3.Distance(weaponTargetPosition, ourPositionThisFrame);
                    //turret is at new hypothetic location
                }

                doRotation(this.transform, weaponTargetPosition, getTurnRate(), "turret");

                //BARREL CODE:
                weaponTargetPosition = targPoint.transform.position;
                if (targOps != null)
                {
                    weaponTargetPosition = ops.aiControl.metrics.findWeaponTargetPosition(targPoint, targOps, barrel.transform, getWeaponData());
                }

                doRotation(barrel.transform, weaponTargetPosition, getTurnRate(), "barrel");

                // This angle is measured between the barrel's forward and the line to the aim position.
                float newAngleToTarget = Vector3.Angle(barrel.transform.forward, weaponTargetPosition - barrel.transform.position);
                gunner.angleToTarget = newAngleToTarget;
            }
        }

        private void doRotation(Transform sourceC, Vector3 targetPos, float strength, string type)
        {
            if (!getTurretData().fixedToHull)
            {
                Transform t = sourceC;

                // The turret turns at most turnRate * deltaTime degrees per frame, then is clamped
                // to its arc.
                Quaternion targ = Quaternion.LookRotation(targetPos - t.position, t.up);
                float step = (strength) * Time.deltaTime;
                t.rotation = Quaternion.RotateTowards(t.rotation, targ, step);

                Vector3 localEuler = t.localEulerAngles;
                if (type == "turret")
                {
                    float tempYAngle = localEuler.y;
                    if (horizontalArc > 0)
                    {
                        if (localEuler.y > localYawMiddle && localEuler.y < minLocalYaw)
                        {
                            tempYAngle = minLocalYaw;
                        }
                        else if (localEuler.y <= localYawMiddle && localEuler.y > maxLocalYaw)
                        {
                            tempYAngle = maxLocalYaw;
                        }
                    }
                    else if (horizontalArc == 0)
                    {
                        tempYAngle = 0;
                    }
                    // Only yaw is kept for the turret. Pitch and roll go back to the mount
                    // rotation, and pitch is left to the barrel.
                    t.localEulerAngles = new Vector3(startingLocalRotation.x, tempYAngle, startingLocalRotation.z);
                }

                else if (type == "barrel")
                {
                    float tempXAngle = localEuler.x;

                    TurretData turData = getTurretData();

                    float minAngle = turData.pitchMin;
                    float maxAngle = turData.pitchMax;
                    float limitMiddle = turData.pitchLimitMiddle;
                    
                    //Code to handle if the min angle crosses the zero.
                    //Basically when the normal value on the forward vector.
                    if (minAngle > maxAngle)
                    {
                        if (localEuler.x > maxAngle && localEuler.x < minAngle)
                        {
                            if (localEuler.x < limitMiddle)
                                tempXAngle = maxAngle;
                            else
                                tempXAngle = minAngle;
                        }
                    }
                    //Default Code
                    else
                    {
                        if (localEuler.x > maxAngle)
                            tempXAngle = maxAngle;
                        else if (localEuler.x < minAngle)
                            tempXAngle = minAngle;
                    }

                    // Only pitch is kept for the barrel. Yaw and roll go back to the gunner's
                    // start values, so the barrel turns only with the turret.
                    t.localEulerAngles = new Vector3(tempXAngle, gunner.startingLocalRotation.y, gunner.startingLocalRotation.z);
                }

            }
        }

		

		public float getMaxHull()
		{
			return createdFrom.getMaxHull();
		}

        public float getTurnRate()
        {
            float newTR = getTurretData().turnRate;

            if (createdFrom != null)
            {
                // The scales are added to one. Example: turnRate 30 with scale 0.2 gives 36.
                newTR = newTR * (1.0f + createdFrom.getTurnRateScale());
            }

            return newTR;
        }

        public float getReloadTime()
        {
            float newReload = getTurretData().reloadTime;

            if (createdFrom != null)
            {
                newReload = newReload * (1.0f + createdFrom.getReloadTimeScale());
                // Only stock-built turrets get ship-system buffs. These multiply after the
                // turret's own scale.
                newReload = newReload * ops.databaseShip.shipStock.GetSystems().getReloadTimeBuff();
            }
                        
            return newReload;
        }

        public float getFireRate()
        {
            float newFireRate = getTurretData().fireRate;
            
            if (createdFrom != null)
            {
                newFireRate = newFireRate * (1.0f + createdFrom.getRateOfFireScaleScale());
                newFireRate = newFireRate * ops.databaseShip.shipStock.GetSystems().getFireRateBuff();
            }

            return newFireRate;
        }
        
        void OnDestroy()
		{
			if (getOps() != null)
			{
				// The ship rebuilds its turret list. An exclusive claim is released so other
				// turrets can take the target.
				getOps().turretListInit();

                if (getTurretData().targetShare == TargetShare.Exclusive)
                {
                    if (targetOps != null)
                    {
                        exclusiveTargetService.deRegister(this, targetOps);
                    }
                }
			}
		}
		

        public bool hasSubExplosions()
        {
            return false;
        }

        public bool hasDisintegrate()
        {
            return false;
        }

        public void explode(bool subExplosion = false)
        {
            UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Explosions/Subsystem Explode"), this.transform.position, this.transform.rotation);
        }

        public Hull getHullObject()
        {
            return hull;
        }

        public Vector3 getWeaponTargetPosition()
        {
            return weaponTargetPosition;
        }

        public bool isOn()
        {
            return on;
        }

        public void setOn(bool isOn)
        {
            this.on = isOn;
        }
        
        public string getId()
        {
            return targettablePartId; //This is the unique part id
        }

        /// <summary>
        /// Turrets have no queue, so this is always 0.
        /// </summary>
        public int GetQueueLength()
        {
            return 0;
        }
    }
    
}
