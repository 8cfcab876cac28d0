// Stands in for UnityEngine AudioSource, AudioClip and UnityEngine.Audio's AudioMixer. No sound is produced: sources only remember what they were told and
// count as playing for the clip's length (real time); mixers store exposed parameter values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>A silent clip of the given size (length = samples / frequency).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip c = new AudioClip();
            c.name = name;
            c.samples = Math.Max(0, lengthSamples);
            c.channels = channels;
            c.frequency = frequency;
            c.length = frequency > 0 ? (float)c.samples / frequency : 0f;
            return c;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private float m_PlayUntil = float.NegativeInfinity;
        private bool m_Paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        /// <summary>True from Play until the clip's length has passed (for ever while looping).</summary>
        public bool isPlaying
        {
            get
            {
                if (m_Paused || clip == null) return false;
                if (float.IsPositiveInfinity(m_PlayUntil)) return true;
                return Time.realtimeSinceStartup < m_PlayUntil;
            }
        }

        public float time { get; set; }

        public void Play()
        {
            m_Paused = false;
            if (clip == null) { m_PlayUntil = float.NegativeInfinity; return; }
            m_PlayUntil = loop ? float.PositiveInfinity : Time.realtimeSinceStartup + clip.length;
        }

        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay) { Play(); }
        public void Stop() { m_PlayUntil = float.NegativeInfinity; m_Paused = false; }
        public void Pause() { m_Paused = true; }
        public void UnPause() { m_Paused = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Stores exposed parameters; a name never set reads as not found, as in the engine.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public AudioMixer() { }

        public bool SetFloat(string name, float value)
        {
            if (name == null) return false;
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && values.TryGetValue(name, out value)) return true;
            value = 0f;
            return false;
        }

        public bool ClearFloat(string name) { return name != null && values.Remove(name); }
    }
}
