/*
 * Handles hits for projectile weapons. ProjectileFlight calls check with the distance it is about
 * to move; check ray-sweeps that far, walks from the struck collider up to an IHasHull, applies
 * the weapon's damage and blast damage, spawns a pooled hit effect and removes the projectile. A
 * Timer fuse detonates the same way once fuseExpires passes. The firing code sets weapon data,
 * modifier, turret scaling, owner and shooter through the setters, and the state-data methods
 * carry them in and out of a record that stores ships by stock refName.
 */
using System;
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Data;
using static JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Weapons;
using UnityEngine;
using Core = JALNERO.Core;

public class WeaponCollisionCheck : MonoBehaviour, Core.Tactical.Ship.Weapons.IWeapon, Core.Common.IPoolable, Core.GameState.IGameState<WeaponCollisionCheckStateData>
{
    /// <summary>
    /// Each value maps to an effect prefab path in selectExplosion.
    /// </summary>
    public enum ExplosionTypes
    {
        Nuclear = 0,
        MediumCapitalWeapons = 1,
        LightCapitalWeapons = 2,
        FighterWeapons = 3,
        NuclearSmall = 4
    }

    public ExplosionTypes explosionType = ExplosionTypes.MediumCapitalWeapons;
    public Fuse fuse;
    /// <summary>
    /// Compared against Time.time, not map time, when the fuse is Timer.
    /// </summary>
    public float fuseExpires = 0f;
    private WeaponData weaponData;
    private Modifier modifier;
    public Transform transformToCheck;

    private ScaleTurret turretScale;
    private int turretLevel;
    /// <summary>
    /// Faction used by suitabilityCheck to spare friendly missiles and fighters.
    /// </summary>
    public Faction owner;

    public AudioClip[] replacementExplosionSFX;
    public LayerMask collsionLayers;
    public LayerMask blastRadiusCollision;
    
    /// <summary>
    /// When non-empty, Awake looks up weapon data by this key, so the object works without
    /// setWeaponData being called.
    /// </summary>
    public string selfPopulateWeaponData = "";
    private Core.Tactical.Ship.OperationsControl ops;
    private Core.Tactical.Ship.OperationsControl firedBy;

    /// <summary>
    /// Colliders rejected by a sweep are added here so later sweeps skip them without rerunning
    /// suitabilityCheck. Nothing in this class clears the list.
    /// </summary>
    public List<Collider> collidersToIgnore = new List<Collider>();

    /// <summary>
    /// Set by poolActivate; decides whether poolDestroy returns this object to the pool or destroys
    /// its root.
    /// </summary>
    public bool poolMode = false;
    
    void Awake()
    {
        if (selfPopulateWeaponData != "") {
           this.setWeaponData(Core.Data.GameDataGlobal.find<WeaponData>(selfPopulateWeaponData));
        }

        // Sweeps and timer detonations start from transformToCheck, which defaults to this
        // object's transform.
        if (transformToCheck == null) {
           transformToCheck = transform;
        }
    }
    
    // Start is called before the first frame update
    void Start()
    {
        // ops is set only when this object itself carries an OperationsControl, or when setOps is
        // called. destroy uses it to tear that ship down too.
        this.ops = this.gameObject.GetComponent<Core.Tactical.Ship.OperationsControl>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void poolActivate()
    {
        poolMode = true;
    }

    /// <summary>
    /// Returns false for null, which covers anything without an OperationsControl on its root. It
    /// also returns false for owner-faction missiles, for owner-faction fighters unless this
    /// object's own AI has singled out that fighter, and for jump gates. Everything else can be
    /// hit.
    /// </summary>
    public bool suitabilityCheck(Core.Tactical.Ship.OperationsControl otherOps)
    {
        //This basically contains a check to see if something can be damaged depending on various things.
        if (otherOps != null)
        {
            //Missiles cannot hit other friendly missiles, prevents domino effects and clutering about
            if (otherOps.shipData.weightClass == WeightClass.Missile && otherOps.iff.faction == this.owner)
            {
                return false;
            }

            //Friendly's cannot hit fighters, fighters can though, but only launching fighters.
            if (otherOps.shipData.weightClass == WeightClass.Fighter && otherOps.iff.faction == this.owner)
            {
                // Only a projectile with its own OperationsControl has an AI to consult, so plain
                // rounds never hit owner-faction fighters.
                if(ops != null && ops.aiControl.getSingleTargetOps() != null && ops.aiControl.getSingleTargetOps() == otherOps)
                {
                    return true;
                }
                return false;
            }

            if (otherOps.shipData.isJumpGate)
            {
                return false;
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Called with the step about to be taken. A zero or negative distance skips the sweep but
    /// still lets a Timer fuse detonate.
    /// </summary>
    public void check(float distanceToCheck)
    {
        if (distanceToCheck > 0)
        {
            // RaycastAll returns hits in no set order, and the first accepted hit damages and
            // destroys, so one sweep applies at most one hit.
            RaycastHit[] hitList = Physics.RaycastAll(transformToCheck.position, transformToCheck.forward, distanceToCheck, collsionLayers);
            for (int i = 0; i < hitList.Length; i++)
            {
                // The effect is oriented by turning the struck object's up axis onto the surface
                // normal.
                Quaternion hitOrientation = Quaternion.FromToRotation(hitList[i].transform.up, hitList[i].normal);
                Vector3 hitPoint = hitList[i].point;
                GameObject obj = hitList[i].collider.gameObject;
                // The ship is taken from the collider's hierarchy root; a root without an
                // OperationsControl fails suitabilityCheck.
                Core.Tactical.Ship.OperationsControl hitOps = obj.transform.root.gameObject.GetComponent<Core.Tactical.Ship.OperationsControl>();

                if (!collidersToIgnore.Contains(hitList[i].collider) && suitabilityCheck(hitOps))
                {
                    Core.Tactical.Ship.IHasHull modelComponent;
                    
                    // Climbs parent by parent from the struck collider until an IHasHull appears
                    // or the root is passed; only the first hull found takes damage.
                    do
                    {
                        modelComponent = obj.GetComponent<Core.Tactical.Ship.IHasHull>();
                        if (modelComponent == null)
                        {
                            if(obj != null)
                            {
                                if (obj.transform.parent != null)
                                {
                                    obj = obj.transform.parent.gameObject;
                                }
                                else
                                {
                                    obj = null;
                                }
                            }
                            
                        }
                        else
                        {
                            // With turret scaling, damage grows linearly with level: damage 40
                            // with damageScale 0.25 at level 2 gives 40 × 1.5 = 60.
                            if (turretScale != null)
                            {
                                modelComponent.getHullObject().takeHit(weaponData.effectToOther.damage * (1f + turretScale.damageScale * turretLevel), modifier, hitList[i], firedBy.databaseShip.shipStock);
                            }
                            else
                            {
                                if (modelComponent.getHullObject() == null)
                                {
                                    Debug.Log(obj.name);
                                }

                                if (weaponData == null)
                                {
                                    Debug.Log(obj.name);
                                }

                                // The shooter's ship stock is passed for attribution when it is
                                // known, otherwise null.
                                if (firedBy != null)
                                {
                                    modelComponent.getHullObject().takeHit(weaponData.effectToOther.damage, getModifier(), hitList[i], firedBy.databaseShip.shipStock);
                                }
                                else
                                {
                                    modelComponent.getHullObject().takeHit(weaponData.effectToOther.damage, getModifier(), hitList[i], null);
                                }   
                            }
                                
                        }
                    }
                    while (modelComponent == null && obj != null);

                    // hitOps is non-null here because suitabilityCheck passed, so the struck
                    // ship's AI can be told who fired.
                    if (firedBy != null)
                    {
                        hitOps.aiControl.takeFireFrom(firedBy);
                    }

                    // Blast damage follows the direct hit. When blastRadiusTime is set, it is
                    // handed to a pooled BlastRadius object instead of being applied at once.
                    // applyBlastRadius skips the hull just struck so it is not damaged twice.
                    if (weaponData.blastRadius > 0f)
                    {
                        if(weaponData.blastRadiusTime > 0f)
                        {
                            spawnMovingBlastRadius(modelComponent, hitPoint, hitOrientation);
                        }
                        else
                        {
                            applyBlastRadius(modelComponent);
                        }
                        
                    }
                    destroy(hitPoint, hitOrientation);
                    return;
                }
                else
                {
                    // Rejected colliders are remembered so the projectile passes through them on
                    // later frames without checking again.
                    collidersToIgnore.Add(hitList[i].collider);
                }

            }
        }

        // A Timer fuse detonates in place once Time.time passes fuseExpires, even without a hit;
        // no hull is excluded from blast damage.
        if (fuse == Fuse.Timer) {
           if (fuseExpires < Time.time) {
              if (weaponData.blastRadiusTime > 0f)
              {
                  spawnMovingBlastRadius(null, transformToCheck.position, Quaternion.identity);
              }
              else
              {
                  applyBlastRadius();
              }
                    
              destroy(transformToCheck.position, transformToCheck.rotation);
           }
        }
    }

    /// <summary>
    /// Spawns the pooled BlastRadius prefab at the detonation point and hands it the weapon data,
    /// modifier and shooter stock.
    /// </summary>
    void spawnMovingBlastRadius(Core.Tactical.Ship.IHasHull excludeHullComponent, Vector3 pos, Quaternion rot)
    {
        JALNERO.Core.Common.ObjectPool oPool = JALNERO.Service<Core.Common.ObjectPool>.GetInstance();
        GameObject blastObj = oPool.get("Prefabs/MiscFX/BlastRadius", pos, rot);
        BlastRadius blastRadius = blastObj.GetComponent<BlastRadius>();
        blastRadius.init(weaponData, modifier, firedBy == null ? null : firedBy.databaseShip.shipStock);
    }

    /// <summary>
    /// Applies blast radius damage to hull components within range, scaled by distance
    /// </summary>
    void applyBlastRadius(Core.Tactical.Ship.IHasHull excludeHullComponent = null)
    {
        // The sphere is centred on this object's transform, not on transformToCheck.
        Collider[] hits = Physics.OverlapSphere(transform.position, weaponData.blastRadius, blastRadiusCollision);
        // Colliders are reduced to distinct ships by their root OperationsControl, so a ship with
        // many colliders is counted once.
        List<Core.Tactical.Ship.OperationsControl> opsInRadius = new List<Core.Tactical.Ship.OperationsControl>();

        for (int i = 0; i < hits.Length; i++) {
            Core.Tactical.Ship.OperationsControl hitOps = hits[i].transform.root.gameObject.GetComponent<Core.Tactical.Ship.OperationsControl>();
            if (hitOps != null && !opsInRadius.Contains(hitOps)) {
                opsInRadius.Add(hitOps);
            }
        }
        
        for (int j = 0; j < opsInRadius.Count; j++) {
            // Every IHasHull in each ship is tested on its own by the distance from its hull
            // object to the centre, so a large ship can be damaged on several hull parts.
            Core.Tactical.Ship.IHasHull[] components = opsInRadius[j].gameObject.GetComponentsInChildren<Core.Tactical.Ship.IHasHull>();
            
            for(int k = 0; k < components.Length; k++)
            {
                if (components[k] != excludeHullComponent)
                {
                    float distance = Vector3.Distance(components[k].getHullObject().gameObject.transform.position, transform.position);
                    if (distance < weaponData.blastRadius)
                    {
                        // Damage falls off linearly with distance. Example: damage 200, radius 50,
                        // distance 20 gives 200 × 0.6 = 120. firedBy may be unset.
                        components[k].getHullObject().takeHit(weaponData.effectToOther.damage * (1f - (distance / weaponData.blastRadius)), modifier, transform.position, firedBy == null ? null : firedBy.databaseShip.shipStock);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns the hit effect, tears down the projectile's own ship if it has one, then releases
    /// this object through poolDestroy.
    /// </summary>
    void destroy(Vector3 pos, Quaternion rot) {
        JALNERO.Core.Common.ObjectPool oPool = JALNERO.Service<JALNERO.Core.Common.ObjectPool>.GetInstance();

        // When replacement clips are given, one is picked at random and replaces the pooled
        // effect's clip.
        if (replacementExplosionSFX.Length != 0) {
            AudioSource audioSource = oPool.get(selectExplosion(), pos, rot).GetComponent<AudioSource>();
            audioSource.Stop();
            audioSource.clip = replacementExplosionSFX[UnityEngine.Random.Range(0, replacementExplosionSFX.Length)];
            audioSource.Play();
        } else {
            oPool.get(selectExplosion(), pos, rot);
        }
        if (ops != null) {
            ops.doDestroy();
        }

        poolDestroy();
     }

    /// <summary>
    /// Unparents enabled trails and every particle system and turns off particle looping, so these
    /// effects outlive the projectile and wind down on their own.
    /// </summary>
    public void removeTrails() {
        TrailRenderer[] renders = this.gameObject.GetComponentsInChildren<TrailRenderer>();
        for(int i = 0; i < renders.Length; i++)
        {
            if (renders[i].enabled)
            {
                renders[i].transform.parent = null;
            }
        }

        ParticleSystem[] sysArr = this.gameObject.GetComponentsInChildren<ParticleSystem>();

        for(int i = 0; i < sysArr.Length; i++)
        {
            sysArr[i].transform.parent = null;
            var main = sysArr[i].main;
            main.loop = false;
        }
    }
    
    string selectExplosion()
    {
        // Light capital weapons pick the fragment variant about 2 times in 100.
        if (explosionType == ExplosionTypes.LightCapitalWeapons)
        {
            if(UnityEngine.Random.Range(0, 100) < 98)
            {
                return "Prefabs/Explosions/Particles-Hit";
            }
            else
            {
                return "Prefabs/Explosions/Particles-Hit-Fragments";
            }
        }
        else if (explosionType == ExplosionTypes.MediumCapitalWeapons)
        {
            return "Prefabs/Explosions/Particles-Hit-Big";
        }
        else if (explosionType == ExplosionTypes.Nuclear)
        {
            return "Prefabs/Explosions/Particles-Nuclear";
        }
        else if (explosionType == ExplosionTypes.NuclearSmall)
        {
            return "Prefabs/Explosions/Particles-NuclearSmall";
        }
        else if (explosionType == ExplosionTypes.FighterWeapons)
        {
            return "Prefabs/Explosions/Particles-Hit-Small";
        }
        else
        {
            return "Prefabs/Explosions/Particles-Hit";
        }
    }

    public void setOps(Core.Tactical.Ship.OperationsControl ops)
    {
        this.ops = ops;
    }

    public void setWeaponData(WeaponData data)
    {
        weaponData = data;
    }

    public WeaponData getWeaponData()
    {
        return weaponData;
    }

    public void setModifier(Modifier modifier)
    {
        this.modifier = modifier;
    }

    /// <summary>
    /// Creates a default Modifier on first use, so callers of getModifier never receive null.
    /// </summary>
    public Modifier getModifier()
    {
        if(modifier == null)
        {
            modifier = new Modifier();
        }
        return modifier;
    }

    public void setTurretScale(ScaleTurret scaleTurret, int level)
    {
        turretLevel = level;
        turretScale = scaleTurret;
    }

    /// <summary>
    /// Simple destory is used when it's pooled and needs deactivation. Not for clearing it out of memory.
    /// </summary>
    public void poolDestroy()
    {
        // Pooled objects are hidden, stripped of every AutoDestruct component and handed back to
        // the pool. Unpooled ones have their whole root destroyed, and removeTrails detaches their
        // effects.
        if(poolMode)
        {
            this.gameObject.SetActive(false);
            AutoDestruct[] checkers = this.gameObject.GetComponents<AutoDestruct>();
            foreach (AutoDestruct checker in checkers)
            {
                GameObject.Destroy(checker);
            }
            JALNERO.Service<JALNERO.Core.Common.ObjectPool>.GetInstance().deactivate(this.gameObject);
        }
        else
        {
            JALNERO.Service<JALNERO.Core.Common.ObjectPool>.GetInstance().destroyUnpooled(this.transform.root.gameObject);
            removeTrails();
        }
    }

    public void setFiredBy(Core.Tactical.Ship.OperationsControl ops)
    {
        firedBy = ops;
    }

    public Core.Tactical.Ship.OperationsControl getFiredBy()
    {
        return firedBy;
    }

    /// <summary>
    /// Ship references are stored as ship stock refName strings rather than as object references.
    /// </summary>
    public WeaponCollisionCheckStateData exportStateData()
    {
        WeaponCollisionCheckStateData wccsd = new WeaponCollisionCheckStateData();
        wccsd.weaponData = this.weaponData;
        wccsd.modifier = this.modifier;
        wccsd.turretScale = this.turretScale;
        wccsd.turretLevel = this.turretLevel;
        wccsd.owner = this.owner;
        // A projectile without its own ship stores no ops reference.
        if (this.ops != null)
        {
            wccsd.ops = this.ops.databaseShip.shipStock.refName;
        }
        if(this.firedBy != null)
        {
            wccsd.firedBy = this.firedBy.databaseShip.shipStock.refName;
        }
        wccsd.poolMode = this.poolMode;
        return wccsd;
    }

    /// <summary>
    /// Resolves ship references through ShipStock.findByRefName. The fuse, fuseExpires,
    /// explosionType and collidersToIgnore are not part of the record.
    /// </summary>
    public void importStateData(WeaponCollisionCheckStateData wccsd)
    {
        this.weaponData = wccsd.weaponData;
        this.modifier = wccsd.modifier;
        this.turretScale = wccsd.turretScale;
        this.turretLevel = wccsd.turretLevel;
        this.owner = wccsd.owner;
        if (wccsd.ops != null)
        {
            this.ops = Core.GameState.Stock.ShipStock.findByRefName(wccsd.ops).ops;
        }
        if (wccsd.firedBy != null)
        {
            Core.GameState.Stock.ShipStock firedByStock = Core.GameState.Stock.ShipStock.findByRefName(wccsd.firedBy);
            // firedBy is restored only when its stock is still found; otherwise it keeps its
            // current value.
            if(firedByStock != null)
            {
                this.firedBy = firedByStock.ops;
            }
        }
        this.poolMode = wccsd.poolMode;
    }
}
