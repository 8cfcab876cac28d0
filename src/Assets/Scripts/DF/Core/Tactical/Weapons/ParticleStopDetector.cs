/*
 * Raises onParticleFinish when Unity reports that the particle system on this object has stopped.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.DF.Core.Tactical.Weapons
{
    public class ParticleStopDetector : MonoBehaviour
    {
        public UnityEvent onParticleFinish;

        private void OnParticleSystemStopped()
        {
            onParticleFinish.Invoke();
        }
    }
}
