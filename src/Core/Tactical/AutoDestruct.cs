using System;
using System.Collections.Generic;
using JALNERO.Core.Common;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship;
using UnityEngine;
using AutoDestructStateData = JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.AutoDestructStateData;

namespace JALNERO.Core.Tactical
{
    /// <summary>
    /// Removes its object once a lifespan (map time) has run out or once the object has moved a
    /// set distance from where the countdown started. The destroy callbacks run first; a ship set
    /// through setOperationsControl then gets its final removal (doDestroy: drops, leaving the game
    /// area). Pooled objects go back to the ObjectPool, everything else is destroyed.
    /// </summary>
    public class AutoDestruct : MonoBehaviour
    {
        public List<Action> destroyCallbacks = new List<Action>();

        /// <summary>
        /// Map time at which the countdown started.
        /// </summary>
        public float start;

        /// <summary>
        /// Seconds of map time from start until removal; used once set (setLifespan) or when set
        /// on a prefab above zero.
        /// </summary>
        public float lifespan;

        /// <summary>
        /// Map time of removal: start + lifespan.
        /// </summary>
        public float end;

        /// <summary>
        /// Distance from positionAtStart at which the object is removed; used once set (SetDistance)
        /// or when set on a prefab above zero.
        /// </summary>
        public float distance;

        public Vector3 positionAtStart = Vector3.zero;

        /// <summary>
        /// True when the object came from the ObjectPool and goes back to it.
        /// </summary>
        public bool poolMode;

        private OperationsControl ops;
        private bool lifespanSet;
        private bool distanceSet;
        private bool configuredAtRuntime;
        private bool finished;
        private MapClockService mapClockService;

        private float now()
        {
            if (mapClockService == null)
            {
                mapClockService = Service<MapClockService>.GetInstance();
            }
            return mapClockService.getMapTime();
        }

        void Awake()
        {
            poolMode = Service<ObjectPool>.GetInstance().isPooled(gameObject);
            restart();
        }

        /// <summary>
        /// A component that sits on a pooled prefab starts a new countdown each time its object is
        /// taken from the pool again.
        /// </summary>
        void OnEnable()
        {
            if (!configuredAtRuntime)
            {
                restart();
                lifespanSet = lifespan > 0f;
                distanceSet = distance > 0f;
            }
        }

        private void restart()
        {
            start = now();
            end = start + lifespan;
            positionAtStart = transform.position;
            finished = false;
        }

        public void setOperationsControl(OperationsControl newOps)
        {
            configuredAtRuntime = true;
            ops = newOps;
        }

        public void setLifespan(float newLifespan)
        {
            configuredAtRuntime = true;
            lifespan = newLifespan;
            start = now();
            end = start + lifespan;
            lifespanSet = true;
        }

        public void SetDistance(float newDistance)
        {
            configuredAtRuntime = true;
            distance = newDistance;
            positionAtStart = transform.position;
            distanceSet = true;
        }

        /// <summary>
        /// Seconds of map time left; infinite when only a distance limit is set.
        /// </summary>
        public float lifeRemaining()
        {
            if (!lifespanSet)
            {
                return Mathf.Infinity;
            }
            return end - now();
        }

        void Update()
        {
            if (finished)
            {
                return;
            }

            if (lifespanSet && now() >= end)
            {
                finish();
                return;
            }

            if (distanceSet && Vector3.Distance(transform.position, positionAtStart) >= distance)
            {
                finish();
            }
        }

        private void finish()
        {
            finished = true;

            for (int i = 0; i < destroyCallbacks.Count; i++)
            {
                if (destroyCallbacks[i] != null)
                {
                    destroyCallbacks[i]();
                }
            }

            // A ship (or launched craft) leaves the game here; doDestroy runs preDestroy itself if
            // it has not run yet.
            if (ops != null)
            {
                ops.doDestroy();
            }

            // An object on a prefab is instantiated before the pool records it, so the pool is
            // asked again here.
            poolMode = poolMode || Service<ObjectPool>.GetInstance().isPooled(gameObject);
            if (poolMode)
            {
                IPoolable[] poolables = gameObject.GetComponents<IPoolable>();
                if (poolables.Length > 0)
                {
                    // The poolable (e.g. WeaponCollisionCheck) hands the object back and removes
                    // its AutoDestruct components itself.
                    for (int i = 0; i < poolables.Length; i++)
                    {
                        poolables[i].poolDestroy();
                    }
                }
                else
                {
                    Service<ObjectPool>.GetInstance().deactivate(gameObject);
                    // A countdown added for this one use must not come back with the object.
                    if (configuredAtRuntime)
                    {
                        Destroy(this);
                    }
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public AutoDestructStateData exportStateData()
        {
            AutoDestructStateData adsd = new AutoDestructStateData();
            adsd.ops = (ops != null && ops.databaseShip != null && ops.databaseShip.shipStock != null) ? ops.databaseShip.shipStock.refName : "";
            adsd.lifespan = lifespan;
            adsd.start = start;
            adsd.end = end;
            adsd.poolMode = poolMode;
            adsd.distance = distance;
            adsd.positionAtStart = positionAtStart;
            return adsd;
        }

        public void importStateData(AutoDestructStateData adsd)
        {
            if (adsd == null)
            {
                return;
            }

            configuredAtRuntime = true;
            if (adsd.ops != "")
            {
                ShipStock ss = ShipStock.findByRefName(adsd.ops);
                if (ss != null)
                {
                    ops = ss.ops;
                }
            }
            lifespan = adsd.lifespan;
            start = adsd.start;
            end = adsd.end;
            poolMode = adsd.poolMode;
            distance = adsd.distance;
            positionAtStart = adsd.positionAtStart;
            // Ships always run on a lifespan; other objects on whichever limit was saved.
            lifespanSet = ops != null || adsd.lifespan > 0f || adsd.end > adsd.start;
            distanceSet = adsd.distance > 0f;
            finished = false;
        }
    }
}
