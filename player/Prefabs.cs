using UnityEngine.Audio;
using UnityEngine.StandIn;

namespace Player
{
    /// <summary>
    /// What Resources.Load finds by path, since engine prefabs and assets are not written.
    /// </summary>
    public static class Prefabs
    {
        public static void register()
        {
            PlayerLoop.RegisterResource("TacticalAudioMix", () => new AudioMixer());
        }
    }
}
