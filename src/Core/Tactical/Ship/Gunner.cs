/*
 * Aims and fires one turret's barrels at the target held by the weapon controller found in a
 * parent object. Awake fills the magazine, and Start collects the fire points, launch effects and
 * owning ship. Each LateUpdate then checks that the controller is on, has a target and may fire,
 * computes an aim point, and waits for the reload and fire-rate timers. A raycast re-armed every
 * 0.25 s stops fire when a friendly ship is in line. fire() spawns a pooled shot, sets it up by
 * the components it carries, limits its life, and makes it ignore friendly colliders.
 */
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Effects;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical.Ship.Formations;
using JALNERO.Core.Tactical.TacticalAI;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship {
    public class Gunner : MonoBehaviour {
        /// <summary>
        /// Degrees between the gunner's forward axis and the aim direction, recomputed each
        /// LateUpdate. Below 90 the raycast runs, below 10 the turret counts as facing, and below
        /// gimbalAngle shots turn toward the aim point.
        /// </summary>
        public float angleToTarget;
        /// <summary>
        /// Compared with weaponRange before firing and divided by travel speed for timer fuses;
        /// this class only reads it.
        /// </summary>
        public float distanceToTargetAfterTravel;
        /// <summary>
        /// Starts at -10 so the fire-rate check passes at once, e.g. fireRate 2 at time 0 gives 0
        /// &gt; -8.
        /// </summary>
        public float lastFire;
        public IShipWeaponController turretController;
        /// <summary>
        /// Negative means not yet computed; getWeaponRange fills it on first call, and LateUpdate
        /// compares against the stored field as it stands.
        /// </summary>
        private float weaponRange = -1;
        public string weaponPrefabName;
        public Vector3 startingLocalRotation = Vector3.zero;

        /// <summary>
        /// When false, an empty magazine is never refilled here.
        /// </summary>
        public bool reloadAllowed = true;
        public OperationsControl ops;
        public IFF iff;
        /// <summary>
        /// Rounds left, lowered by one per barrel fired and reset to magazineSize by reload.
        /// </summary>
        public float leftInMagazine;
        /// <summary>
        /// Firing waits until reloadStartedAt plus the reload time has passed.
        /// </summary>
        [HideInInspector] public float reloadStartedAt;
        /// <summary>
        /// Filled in Start from child transforms whose names contain "-firepoint", inactive ones
        /// included.
        /// </summary>
        public Transform[] firePoints;
        /// <summary>
        /// Indexed in step with firePoints, one launch effect per barrel.
        /// </summary>
        public IEffectObject[] firePointEffects;
        /// <summary>
        /// Round-robin barrel index for fire modes other than AllBarrels.
        /// </summary>
        [HideInInspector] public int nextFirePoint;
        private Ticker aiTick;
        /// <summary>
        /// Set by the ticker while a target exists and cleared after each raycast, so the ray is
        /// cast at most once per tick.
        /// </summary>
        [HideInInspector] private bool allowPick = true;
        /// <summary>
        /// Only Friendly blocks firing; None and Target both allow it.
        /// </summary>
        public FiringDetection targetLinePicked;
        public bool onlyFireWhenFacingTarget = true;

        public Collider myCollider;
        /// <summary>
        /// Depth of the gunner's own collider, used to start the ray beyond it.
        /// </summary>
        public float colliderSize;
        ObjectPool oPool;



        List<Transform> tempFirePoints;

        /// <summary>
        /// Casts along forward against the ships layer, out to distanceToTargetAfterTravel. A hit
        /// whose root is the target's root gives Target, a same-faction ship gives Friendly, and
        /// anything else, or no cast at all when facing 90 degrees or more away, leaves None. It
        /// needs a non-null target, which LateUpdate ensures before calling.
        /// </summary>
        private void linePickTarget() {
            targetLinePicked = FiringDetection.None;
            if (angleToTarget < 90f) {
                Ray r = new Ray(transform.position + transform.forward * colliderSize, transform.forward);
                RaycastHit hit;
                if (Physics.Raycast(r, out hit, distanceToTargetAfterTravel, (int)GameManager.layers.ships)) {
                    // Comparing roots lets a hit on any child part count as the whole ship.
                    GameObject hitObj = hit.collider.transform.root.gameObject;
                    OperationsControl otherShip = hitObj.GetComponent<OperationsControl>();
                    if (hitObj == getController().getTarget().transform.root.gameObject) {
                        targetLinePicked = FiringDetection.Target;
                    } else if (otherShip != null && otherShip.iff.faction == iff.faction) {
                        targetLinePicked = FiringDetection.Friendly;
                    }
                }
            }
            allowPick = false;
        }

        /// <summary>
        /// Looks up the hierarchy once and caches the controller.
        /// </summary>
        public IShipWeaponController getController() {
            if (turretController == null) {
                turretController = gameObject.GetComponentInParent<IShipWeaponController>();
            }
            return turretController;
        }

        /// <summary>
        /// Gives 95% of the weapon data's range, cached after the first call; a range of 1000 gives
        /// 950.
        /// </summary>
        public float getWeaponRange() {
            if (weaponRange < 0) {
                IShipWeaponController weaponController = getController();
                if (weaponController.getWeaponData().range > 0) {
                    weaponRange = weaponController.getWeaponData().range * 0.95f;
                } else {
                    weaponRange = weaponController.getWeaponData().range * 0.95f;
                }


            }
            return weaponRange;
        }

        private void Awake() {
            IShipWeaponController turretController = getController();
            // Awake runs before Start, so the magazine is full before the first LateUpdate.
            leftInMagazine = turretController.getTurretData().magazineSize;
            lastFire = -10;
            reloadStartedAt = -10;
        }
        void Start() {
            oPool = Service<ObjectPool>.GetInstance();
            IShipWeaponController tController = getController();
            aiTick = new Ticker(0.25f);
            startingLocalRotation = new Vector3(transform.localRotation.eulerAngles.x, transform.localRotation.eulerAngles.y, transform.localRotation.eulerAngles.z);
            myCollider = gameObject.GetComponent<Collider>();
            if (myCollider) {
                colliderSize = myCollider.bounds.size.z;
            }
            ops = transform.root.gameObject.GetComponent<OperationsControl>();
            if (ops != null) {
                iff = ops.iff;
            }

            tempFirePoints = new List<Transform>();
            // The true argument includes inactive children.
            Transform[] tt = gameObject.GetComponentsInChildren<Transform>(true);
            foreach (Transform tr in tt) {
                if (tr.name.Contains("-firepoint")) {
                    tempFirePoints.Add(tr);
                }
            }
            firePoints = tempFirePoints.ToArray();
            firePointEffects = new IEffectObject[tempFirePoints.Count];
            for (int i = 0; i < firePoints.Length; i++) {
                // One pooled launch effect per barrel, parented to the fire point's parent so it
                // moves with the turret.
                GameObject launchEffect = oPool.get(tController.getTurretData().launchFXIntName, firePoints[i].position, firePoints[i].rotation);
                launchEffect.transform.parent = firePoints[i].parent;
                firePointEffects[i] = launchEffect.GetComponent<IEffectObject>();
                // Effect lasts the weapon's duration minus its warm-up.
                firePointEffects[i].setDuration(tController.getWeaponData().duration - tController.getWeaponData().warmUp);
            }
            // Writes the pitch midpoint into the turret data: pitchMin -10 and pitchMax 60 give 35
            // + (-10) = 25.
            tController.getTurretData().pitchLimitMiddle = ((tController.getTurretData().pitchMax - tController.getTurretData().pitchMin) * 0.5f) + tController.getTurretData().pitchMin;
        }

        /// <summary>
        /// Refills at once; the reload delay is enforced by the timer check in LateUpdate.
        /// </summary>
        private void reload() {
            IShipWeaponController tController = getController();
            reloadStartedAt = Time.time;
            leftInMagazine = tController.getTurretData().magazineSize;
        }

        void LateUpdate() {
            IShipWeaponController tController = getController();
            if (!tController.isOn()) {
                return;
            }
            // A ship with no location does not fire.
            if (ops.databaseShip.shipStock.getLocation() == null) {
                return;
            }
            // Every 0.25 s the raycast is re-armed while a target exists.
            if (aiTick.tick(true)) {
                if (tController.getTarget() != null) {
                    allowPick = true;
                }
            }
            if (tController.getTarget() == null) {
                return;
            }
            // Turrets only fire on their own when the ship's weapon behaviour is FireAtWill, unless an
            // explicit order target is set.
            if (ops.databaseShip.shipStock.getWeaponBehaviour() != WeaponBehaviours.FireAtWill && ! tController.isUsingOrderTarget()) {
                return;
            }

            Vector3 weaponTargetPosition = Vector3.zero;
            // Under the Hold animation override the aim point stays at the world origin.
            if (!ops.animationOverridesActive || ops.animationOverrides.turretAnimation != AnimationOverrides.TurretAnimationMode.Hold ) { 
                if (tController.getTargetPoint() == null) {
                    Debug.Log("Null target point for: " + tController.getTarget(), tController.getTarget());
                }
                weaponTargetPosition = ops.aiControl.metrics.findWeaponTargetPosition(tController.getTargetPoint(), tController.getTargetOps(), transform, tController.getWeaponData());
            }
            Vector3 targetDirection = weaponTargetPosition - transform.position;
            angleToTarget = Vector3.Angle(targetDirection, transform.forward);

            // Both timers must have passed: reload 5 from 20 needs time past 25, and fireRate 0.5
            // from 24.8 needs time past 25.3.
            if (reloadStartedAt + tController.getReloadTime() < Time.time && Time.time > tController.getFireRate() + lastFire) {
                if (allowPick) {
                    linePickTarget();
                }
                if (ops.hasDebugOutput()) {
                    Debug.Log("Trying to fire..." + distanceToTargetAfterTravel.ToString() + " " + weaponRange.ToString());
                }
                // HoldFire always blocks firing; ForceFire counts as facing at any angle, as does
                // switching off onlyFireWhenFacingTarget.
                bool holdFire = ops.animationOverridesActive && ops.animationOverrides.turretsFire == AnimationOverrides.TurretFireMode.HoldFire;
                bool facingTarget = angleToTarget < 10f || !onlyFireWhenFacingTarget || (ops.animationOverridesActive && ops.animationOverrides.turretsFire == AnimationOverrides.TurretFireMode.ForceFire);
                if (!holdFire && facingTarget && targetLinePicked != FiringDetection.Friendly && distanceToTargetAfterTravel < weaponRange) {
                    if (firePoints.Length > 0) {
                        // AllBarrels fires every barrel in one frame, each using a round, stopping
                        // when the magazine runs out; other modes cycle one barrel per shot.
                        if (tController.getTurretData().fireMode == FireModes.AllBarrels) {
                            for (int i = 0; i < firePoints.Length; i++) {
                                if (leftInMagazine > 0) {
                                    fire(i, weaponTargetPosition);
                                    leftInMagazine--;
                                }
                            }
                        } else {
                            if (leftInMagazine > 0) {
                                // Post-increment fires the current barrel; with three barrels the
                                // order runs 0, 1, 2, then wraps to 0.
                                fire(nextFirePoint++, weaponTargetPosition);
                                if (nextFirePoint >= firePoints.Length) {
                                    nextFirePoint = 0;
                                }
                                leftInMagazine--;
                            }
                        }
                    }
                    // Set whenever the firing conditions pass, even if no round left a barrel.
                    lastFire = Time.time;
                }
                // Checked after every timer pass, fired or not, so an empty magazine starts
                // reloading as soon as the timers allow.
                if (leftInMagazine <= 0 && reloadAllowed) {
                    reload();
                }
            }
        }





        /// <summary>
        /// Spawns one shot from the given barrel and configures it according to the components on
        /// the pooled object.
        /// </summary>
        private void fire(int firePointId, Vector3 weaponTargetPosition) {
            IShipWeaponController tController = getController();
            firePointEffects[firePointId].activate();
            GameObject go = oPool.get(tController.getTurretData().weaponIntName, firePoints[firePointId].position, firePoints[firePointId].rotation);
            // Beyond the gimbal angle the shot keeps the barrel's own rotation.
            if (angleToTarget < tController.getTurretData().gimbalAngle) {
                go.transform.LookAt(weaponTargetPosition);
            }
            // Inaccuracy 4 with accuracy buff 2 gives a random turn of up to ±2 degrees on both
            // pitch and yaw.
            float accuracyDegree = tController.getWeaponData().inaccuracy / ops.databaseShip.shipStock.GetSystems().getAccuracyBuff();
            go.transform.Rotate(new Vector3(UnityEngine.Random.Range(-accuracyDegree, accuracyDegree), UnityEngine.Random.Range(-accuracyDegree, accuracyDegree), 0));
            if (tController.getWeaponData().parentToBarrel) {
                go.transform.parent = firePoints[firePointId];
            }

            // A shot carrying OperationsControl is itself a ship: it takes the firer's faction,
            // rotation and movement, is created and announced, then is ordered to attack the
            // target's part, or the target object if no part exists.
            OperationsControl opCon = go.GetComponent<OperationsControl>();
            
            if (opCon != null) {
                IFF firingShipIFF = ops.iff;
                opCon.iff.setFaction(firingShipIFF.faction);
                ITargettablePart target = tController.getTarget().GetComponent<ITargettablePart>(); // all ships should have one but best to be safe
                opCon.aiControl.rotation = ops.aiControl.rotation;
                opCon.shipControl.setMovementRateVector(ops.shipControl.movementRateVector);
                opCon.createFromNothing(false);
                Service<SupervisorService>.GetInstance().events.FireNewShip(opCon);
                if (target != null) {
                    Orders.givePartOrders(new List<OperationsControl> { opCon }, new List<ITargettablePart> { target }, Job.AttackPart, Orders.QueueMethod.New);
                } else {
                    Orders.giveOrders(new List<OperationsControl> { opCon }, new List<GameObject> { tController.getTarget() }, Job.Attack, Orders.QueueMethod.New, false, false);
                }
            }

            ProjectileFlight projectile = go.GetComponent<ProjectileFlight>();
            if (projectile) {
                // Projectiles inherit the firing ship's movement rate.
                projectile.additionalMovementRate = ops.shipControl.movementRate;
                projectile.weaponData = tController.getWeaponData();
            } else {
                LaserCollisionCheck lc = go.GetComponent<LaserCollisionCheck>();
                if (lc) {
                    lc.setWeaponData(tController.getWeaponData());
                    lc.setModifier(tController.getTurretData().modifier);
                    lc.setTurretScale(tController.getTurretData().scaleTurret, tController.getUpgradeLevel());
                    lc.setFiredBy(ops);
                }
            }
            // Moves the shot forward by one frame of the ship's movement along its own axis.
            go.transform.Translate(0, 0, Time.deltaTime * ops.shipControl.movementRate);

            WeaponCollisionCheck wc = go.GetComponent<WeaponCollisionCheck>();
            if (wc) {
                wc.setWeaponData(tController.getWeaponData());
                wc.setModifier(tController.getTurretData().modifier);
                wc.setTurretScale(tController.getTurretData().scaleTurret, tController.getUpgradeLevel());
                // Timer fuses expire at the estimated arrival: 900 units at 20 + 280 speed gives 3
                // s.
                if (wc.getWeaponData().fuse == Fuse.Timer) {
                    wc.fuse = Fuse.Timer;
                    float travelSpeed = ops.shipControl.movementRate + tController.getWeaponData().flightCharacteristics.movementSpeed;
                    float timeToTarget = distanceToTargetAfterTravel / travelSpeed;
                    wc.fuseExpires = timeToTarget + Time.time;
                }
                wc.owner = ops.iff.faction;
                wc.setFiredBy(ops);
            }

            // Beams expire by lifespan, other shots by travelled distance at the full weapon
            // range.
            AutoDestruct ad = go.AddComponent<AutoDestruct>();
            if (tController.getWeaponData().isBeam) {
                ad.setLifespan(tController.getWeaponData().lifespan);
            } else {
                ad.SetDistance(tController.getWeaponData().range);
            }

            if (wc) {
                // Trails are removed when the shot is destroyed.
                ad.destroyCallbacks.Add(wc.removeTrails);
            }
            if (opCon != null) {
                ad.setOperationsControl(opCon);
            }

            List<Collider> friendlyColliders;
            // Uses the squadron's colliders when it has ships, otherwise every collider under this
            // ship's root.
            if (ops.formationNode.getAssignedFormation(FormationType.Squadron).ships.Count > 0) {
                friendlyColliders = ops.formationNode.getAssignedFormation(FormationType.Squadron).getColliders();
            } else {
                friendlyColliders = new List<Collider>(gameObject.transform.root.GetComponentsInChildren<Collider>());
            }
            Collider[] shotColliders = go.GetComponentsInChildren<Collider>();
            for (int i=0; i<friendlyColliders.Count; i++) {
                for (int j=0; j<shotColliders.Length; j++) {
                    // Each pair of shot collider and friendly collider is set to ignore the other.
                    Physics.IgnoreCollision(shotColliders[j], friendlyColliders[i]);
                }
            }

            if (wc) {
                // The collision check also receives the friendly list.
                wc.collidersToIgnore = friendlyColliders;
            }
        }

    }

}
