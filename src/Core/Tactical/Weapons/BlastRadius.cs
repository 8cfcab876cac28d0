/*
 * init records the blast's data, its start on the map clock and its target radius. It then either
 * finishes at once or leaves running set. While running, each Update grows the sphere by the
 * elapsed fraction of radiusTime and calls applyUpTo. applyUpTo hits each hull the first time its
 * centre lies inside the sphere and records it in alreadyHit, so later frames skip it. finish
 * stops Update and returns the object to the pool.
 */
using System.Collections.Generic;
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship;
using UnityEngine;

namespace JALNERO.Core.Tactical.Weapons
{
    /// <summary>
    /// An expanding blast (on the pooled prefab "Prefabs/MiscFX/BlastRadius"). From init it grows
    /// from nothing to the data's radius over its radius time and hits every hull it reaches once,
    /// with the effect's damage falling off linearly with distance from the centre (as the instant
    /// blast in WeaponCollisionCheck does). It goes back to the pool when fully grown.
    /// </summary>
    public class BlastRadius : MonoBehaviour
    {
        private IHasBlastRadius data;
        private Modifier modifier;
        private ShipStock firedBy;
        private float startedAt;
        private float radius;
        private float radiusTime;
        private bool running;
        /// <summary>
        /// Cleared in init because the pooled object is reused for later blasts.
        /// </summary>
        private List<Hull> alreadyHit = new List<Hull>();
        private MapClockService mapClockService;

        public void init(IHasBlastRadius data, Modifier modifier, ShipStock firedBy)
        {
            this.data = data;
            this.modifier = modifier ?? new Modifier();
            this.firedBy = firedBy;
            mapClockService = Service<MapClockService>.GetInstance();
            startedAt = mapClockService.getMapTime();
            radius = data != null ? data.GetRadius() : 0f;
            radiusTime = data != null ? data.GetRadiusTime() : 0f;
            alreadyHit.Clear();
            // Without data, or with a radius of zero or less, nothing is hit and the blast goes
            // back to the pool straight away.
            running = data != null && radius > 0f;

            if (running)
            {
                // A blast without growth time hits everything in range at once.
                if (radiusTime <= 0f)
                {
                    applyUpTo(radius);
                    finish();
                }
            }
            else
            {
                finish();
            }
        }

        void Update()
        {
            if (!running)
            {
                return;
            }

            float elapsed = mapClockService.getMapTime() - startedAt;
            // radiusTime is positive here, because init finishes blasts that have no growth time.
            // With radius 10 and radiusTime 2, one second in gives fraction 0.5 and a sphere of 5;
            // Clamp01 keeps a late frame from overshooting the full radius.
            float fraction = Mathf.Clamp01(elapsed / radiusTime);
            applyUpTo(radius * fraction);

            if (fraction >= 1f)
            {
                finish();
            }
        }

        private void applyUpTo(float currentRadius)
        {
            Effect effect = data.GetEffect();
            if (effect == null)
            {
                return;
            }

            Vector3 centre = transform.position;
            Collider[] hits = Physics.OverlapSphere(centre, currentRadius, GameManager.layers.ships);
            List<OperationsControl> opsInRadius = new List<OperationsControl>();
            for (int i = 0; i < hits.Length; i++)
            {
                OperationsControl hitOps = hits[i].transform.root.gameObject.GetComponent<OperationsControl>();
                // Several colliders of one ship resolve to the same root OperationsControl, so
                // each ship is listed once.
                if (hitOps != null && !opsInRadius.Contains(hitOps))
                {
                    opsInRadius.Add(hitOps);
                }
            }

            for (int j = 0; j < opsInRadius.Count; j++)
            {
                // Each hull under the ship is hit on its own, so one ship can take several hits
                // from one blast.
                IHasHull[] components = opsInRadius[j].gameObject.GetComponentsInChildren<IHasHull>();
                for (int k = 0; k < components.Length; k++)
                {
                    Hull hull = components[k].getHullObject();
                    if (hull == null || hull.ops == null || hull.gameObject == null || alreadyHit.Contains(hull) || hull.getHull() <= 0f)
                    {
                        continue;
                    }

                    float hullDistance = Vector3.Distance(hull.gameObject.transform.position, centre);
                    // Distance is measured to the hull's own position, not its collider, so a hull
                    // whose collider already overlaps may only be hit on a later frame.
                    if (hullDistance < currentRadius)
                    {
                        alreadyHit.Add(hull);
                        // Falloff uses the full radius, not the current one: damage 100 at
                        // distance 4 with radius 10 deals 60.
                        hull.takeHit(effect.damage * (1f - (hullDistance / radius)), modifier, centre, firedBy);
                    }
                }
            }
        }

        private void finish()
        {
            running = false;
            Service<ObjectPool>.GetInstance().deactivate(gameObject);
        }
    }
}
