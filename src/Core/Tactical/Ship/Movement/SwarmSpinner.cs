/*
 * Gives a swarm member a randomised orbit. A root spins about its local z at a random speed and
 * direction. A child is pushed out along local y to a radius easing toward a random preferred
 * radius or 6% of the ship's target distance, whichever is smaller.
 */
using System;
using UnityEngine;
using JALNERO.Export.UnitPrefab;

namespace JALNERO.Core.Tactical.Ship.Movement
{
    public class SwarmSpinner : MonoBehaviour
    {
        private float rate = 10;

        public float rateMin = 80;
        public float rateMax = 160;
        public float maxSpinRadius = 30;
        public float minSpinRadius = 15;
        private float targetSpinRadius = 30;
        private float currentSpinRadius = 0;
        public float radiusChangeRate = 1;

        public Transform itemToExtend;
        public Transform spinRoot;

        public UnitPrefabInfo unitPrefabInfo;

        private OperationsControl ops;

        /// <summary>
        /// Integer Random.Range excludes 2, so the sign flips half the time; the starting roll is
        /// random too.
        /// </summary>
        void Start()
        {
            rate = UnityEngine.Random.Range(rateMin, rateMax);

            ops = unitPrefabInfo.getOps();

            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                rate = -rate;
            }

            spinRoot.rotation = Quaternion.Euler(spinRoot.rotation.eulerAngles.x, spinRoot.rotation.eulerAngles.y,
                UnityEngine.Random.Range(0, 360));

            targetSpinRadius = UnityEngine.Random.Range(minSpinRadius, maxSpinRadius);
        }

        // Update is called once per frame
        void Update()
        {
            spinRoot.Rotate(new Vector3(0, 0, rate * Time.deltaTime));

            // Distance 200 gives 12, below a preferred 25, so the item settles at 12; starting at
            // 0, it grows out from the centre.
            currentSpinRadius = Mathf.Lerp(currentSpinRadius,
                Mathf.Min(ops.aiControl.metrics.distanceToTarget * .06f, targetSpinRadius),
                radiusChangeRate * Time.deltaTime);

            itemToExtend.localPosition = new Vector3(0, currentSpinRadius, 0);
        }
    }
}
