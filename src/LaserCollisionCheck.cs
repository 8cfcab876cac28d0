/*
 * Drives a beam weapon that each frame casts a ray along its forward axis up to the weapon's
 * range. It damages the first hull it strikes at a per-second rate and stretches its own Z scale
 * to reach the hit point. Hit effects come from the shared ObjectPool and are throttled by map
 * time. Nothing runs until setWeaponData is called, and the damage formula reads the turret scale
 * on every hit, so setTurretScale must be called as well.
 */
using System;
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.Weapons;
using UnityEngine;

public class LaserCollisionCheck : MonoBehaviour, IWeapon
{
    private WeaponData weaponData;
    private Modifier modifier;

    private ScaleTurret turretScale;
    private int turretLevel;

    public float flickerValue = 1f;

    public AutoDestruct autoDestruct;
    /// <summary>
    /// Minimum map-time gap between hit effects; effectFrequencyRandom shortens each gap by a
    /// random amount.
    /// </summary>
    public float effectFrequency = 0f;
    public float effectFrequencyRandom = 0f;
    public float lastEffectUse = 0f;
    public Flicker flicker;
    private ObjectPool oPool;

    private OperationsControl firedBy;

    private MapClockService mapClockService;

    public AudioClip[] replacementExplosionSFX;
    public LayerMask collsionLayers;
    public string explosionType;
    public string rareExplosionType;

    // Start is called before the first frame update
    void Start()
    {
        mapClockService = JALNERO.Service<MapClockService>.GetInstance();
        autoDestruct = this.gameObject.GetComponent<AutoDestruct>();
        lastEffectUse = mapClockService.getMapTime();
        flicker = this.gameObject.GetComponent<Flicker>();

        oPool = JALNERO.Service<ObjectPool>.GetInstance();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if(weaponData != null)
        {
            RaycastHit hit;
            float extend;

            // Physics.Raycast reports only the nearest collider on collsionLayers, so the beam
            // stops at the first thing in its path.
            if (Physics.Raycast (transform.position, transform.forward, out hit, weaponData.range, collsionLayers )) {
                extend = hit.distance;

                // Once effectFrequency seconds of map time have passed since the last effect,
                // another one spawns. A value of 0 allows one on nearly every frame the beam hits.
                if(lastEffectUse + effectFrequency < mapClockService.getMapTime())
                {
                    // When replacement clips are given, one is picked at random and replaces
                    // whatever clip the pooled effect carries.
                    if (replacementExplosionSFX.Length != 0)
                    {
                        AudioSource audioSource = oPool.get(selectExplosion(), hit.point, Quaternion.FromToRotation(hit.transform.up, hit.normal)).GetComponent<AudioSource>();
                        audioSource.Stop();
                        audioSource.clip = replacementExplosionSFX[UnityEngine.Random.Range(0, replacementExplosionSFX.Length)];
                        audioSource.Play();
                    }
                    else
                    {
                        oPool.get(selectExplosion(), hit.point, Quaternion.FromToRotation(hit.transform.up, hit.normal));
                    }

                    // Backdating lastEffectUse by up to effectFrequencyRandom shortens the next
                    // wait at random. With a frequency of 0.5 and a random of 0.2, gaps fall
                    // between about 0.3 and 0.5 seconds.
                    lastEffectUse = mapClockService.getMapTime() - UnityEngine.Random.Range(0f, effectFrequencyRandom);
                }   
                

                GameObject obj = hit.collider.gameObject;
                IHasHull modelComponent;
                
                // Walks from the struck collider up through its parents until an IHasHull is found
                // or the root is passed, so hits on child colliders reach the ship's hull. If that
                // component has no hull object, nothing is damaged.
                do
                {
                    modelComponent = obj.GetComponent<IHasHull>();
                    if (modelComponent == null)
                    {
                        if(obj.transform.parent != null)
                        {
                            obj = obj.transform.parent.gameObject;    
                        }
                        else
                        {
                            obj = null;
                        }
                    }
                    else
                    {
                        if(modelComponent.getHullObject() != null)
                        {
                            // The effect's damage is spread over the weapon's lifespan, applied
                            // per second and scaled by turret level. For example, damage 300 with
                            // lifespan 3, and damageScale 0.1 at level 2, give 100 × 1.2 = 120 per
                            // second, multiplied by deltaTime each frame.
                            float totalFrameDamage = weaponData.effectToOther.damage / weaponData.lifespan;
                            modelComponent.getHullObject().takeHit(totalFrameDamage * (1f + turretScale.damageScale * turretLevel) * Time.deltaTime, modifier, hit, firedBy != null ? firedBy.databaseShip.shipStock : null);
                            // The struck ship's AI is told who fired on it.
                            modelComponent.getHullObject().ops.aiControl.takeFireFrom(firedBy);
                        }
                    }
                }
                while (modelComponent == null && obj != null);

                

            } else {
                // Without a hit the beam spans the full range, less its own local forward offset.
                extend = weaponData.range - transform.localPosition.z;
            }

            // A pooled beam gets a new AutoDestruct for each shot; the one found at Start is gone.
            if (autoDestruct == null)
            {
                autoDestruct = this.gameObject.GetComponent<AutoDestruct>();
            }
            // Length grows over the first half of warmUp and shrinks over the final full warmUp of
            // the AutoDestruct lifespan.
            float elapsedTime = mapClockService.getMapTime() - autoDestruct.start;
            if (elapsedTime < weaponData.warmUp / 2f) {
                // With warmUp 1 and 0.25 seconds elapsed, the factor is 0.5, so a 200-unit beam
                // draws 100 units long.
                float extendFactor = elapsedTime / (weaponData.warmUp / 2f);
                extend *= extendFactor;
            } else if (elapsedTime > autoDestruct.lifespan - weaponData.warmUp) {
                float currentExtend = extend;
                // With lifespan 5, warmUp 1 and 4.5 seconds elapsed, the factor is 0.5 and the
                // length is halved. The factor is capped at 1 so the length never goes negative.
                float localFactor = ((elapsedTime - (autoDestruct.lifespan - weaponData.warmUp)) / weaponData.warmUp);
                if(localFactor > 1f)
                {
                    localFactor = 1f;
                }
                extend *= (1f - localFactor);
                // Shifts the beam forward by the length just removed, so the base advances as the
                // beam shrinks.
                this.transform.Translate(0f, 0f, currentExtend - extend);
            }

            if (flicker) {
                flickerValue = flicker.flickerValue;
            }

            // Only Z carries length; X and Y take the flicker value, which stays 1 without a
            // Flicker component.
            gameObject.transform.localScale = new Vector3 (flickerValue, flickerValue, extend);
        }
    }

    /// <summary>
    /// When a rare type is set it is picked about 2 times in 100, since Random.Range(0, 100) below
    /// 98 selects the common one.
    /// </summary>
    string selectExplosion()
    {
        if(rareExplosionType != "")
        {
            if(UnityEngine.Random.Range(0, 100) < 98)
            {
                return explosionType;
            }
            else
            {
                return rareExplosionType;
            }
            
        }
        else
        {
            return explosionType;
        }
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

    public Modifier getModifier()
    {
        return modifier;
    }

    /// <summary>
    /// The level multiplies damageScale in the damage formula; level 0 gives unscaled damage.
    /// </summary>
    public void setTurretScale(ScaleTurret scaleTurret, int level)
    {
        turretLevel = level;
        turretScale = scaleTurret;
    }

    public void setFiredBy(OperationsControl ops)
    {
        firedBy = ops;
    }

    public OperationsControl getFiredBy()
    {
        return firedBy;
    }
}
