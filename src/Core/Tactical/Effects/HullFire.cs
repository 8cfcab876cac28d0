using UnityEngine;

namespace JALNERO.Core.Tactical.Effects
{
    /// <summary>
    /// A fire burning on a damaged hull (on the prefab "Prefabs/Explosions/Fire"), placed and
    /// removed by HullFireController.
    /// </summary>
    public class HullFire : MonoBehaviour
    {
        private bool destroyed = false;

        /// <summary>
        /// Puts the fire out and removes its object; a second call does nothing.
        /// </summary>
        public void destroy()
        {
            if (destroyed)
            {
                return;
            }
            destroyed = true;

            ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i].Stop();
            }

            Destroy(gameObject);
        }
    }
}
