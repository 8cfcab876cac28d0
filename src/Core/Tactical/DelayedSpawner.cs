/*
 * Queues pooled prefab spawns for a later Time.time and releases them from update, which has to be
 * called every frame.
 */
using JALNERO.Core.Common;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Tactical
{
    public class DelayedSpawner
    {
        // Trying out command factories to make it very simple to produce anything anywhere at any time in the code.
        List<DelayedSpawnerItem> delayedItems;

        ObjectPool oPool;

        List<DelayedSpawnerItem> toRemove;

        public DelayedSpawner()
        {
            delayedItems = new List<DelayedSpawnerItem>();
            oPool = Service<ObjectPool>.GetInstance();
            this.toRemove = new List<DelayedSpawnerItem>();
        }

        public void add(float at, string prefabName, Vector3 pos, Quaternion rot)
        {
            delayedItems.Add(new DelayedSpawnerItem(at, prefabName, pos, rot));
        }

        public void update()
        {
            // Spawning stops once about 4 ms of real time has passed in this call; due items then
            // stay queued for a later frame. Example: if the first two due items take 5 ms, a
            // third due item waits.
            float startTime = Time.realtimeSinceStartup;
            float allowableTime = 0.004f;
            toRemove.Clear();
            for (int i = 0; i < delayedItems.Count; i++)
            {
                // Strict comparison, so an item whose spawnAt equals the current Time.time waits a
                // frame.
                if (delayedItems[i].spawnAt < Time.time && (startTime + allowableTime > Time.realtimeSinceStartup))
                {
                    oPool.get(delayedItems[i].prefabName, delayedItems[i].pos, delayedItems[i].rot);
                    toRemove.Add(delayedItems[i]);
                }
            }
            // Removal runs after the scan so indices stay valid while iterating.
            for (int i = 0; i < toRemove.Count; i++)
            {
                delayedItems.Remove(toRemove[i]);
            }
        }
    }

    public class DelayedSpawnerItem
    {
        public float spawnAt;
        public string prefabName;
        public Vector3 pos;
        public Quaternion rot;

        public DelayedSpawnerItem(float at, string name, Vector3 pos, Quaternion rot)
        {
            this.spawnAt = at;
            this.prefabName = name;
            this.pos = pos;
            this.rot = rot;
        }
    }
}
