// Stands in for UnityEngine.Playables (PlayableDirector, PlayableAsset, PlayableBinding, PlayState,
// INotification, DirectorUpdateMode) and UnityEngine.Timeline (TimelineAsset, Marker). State only:
// a director "plays" for its asset's duration of game time and then reports not playing; nothing
// is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2
    }

    public interface INotification
    {
        PropertyName id { get; }
    }

    public struct PlayableBinding
    {
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
    }

    public abstract class PlayableAsset : Object
    {
        /// <summary>Length in seconds.</summary>
        public virtual double duration { get { return 0.0; } }

        public virtual IEnumerable<PlayableBinding> outputs { get { return new PlayableBinding[0]; } }
    }

    /// <summary>
    /// Holds an asset and bindings. Play() starts a run that lasts the asset's duration of game
    /// time (Time.time); state is Playing only during that run.
    /// </summary>
    public class PlayableDirector : Behaviour
    {
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        private bool m_Running;
        private float m_StartedAt;
        private double m_StartTime;
        private double m_Time;

        public PlayableAsset playableAsset { get; set; }
        /// <summary>
        /// Never read, so the director never starts by itself; Unity plays on awake when this is
        /// true.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        /// <summary>
        /// Never read: a run always ends after the duration, unlike Unity, where Loop restarts the
        /// timeline.
        /// </summary>
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public double initialTime { get; set; }
        public double duration { get { return playableAsset != null ? playableAsset.duration : 0.0; } }

        public double time
        {
            get
            {
                if (!m_Running) return m_Time;
                double t = m_StartTime + (Time.time - m_StartedAt);
                return Math.Min(t, duration);
            }
            set
            {
                m_Time = value;
                if (m_Running) { m_StartTime = value; m_StartedAt = Time.time; }
            }
        }

        public PlayState state
        {
            get
            {
                if (!m_Running) return PlayState.Paused;
                if (playableAsset == null || m_StartTime + (Time.time - m_StartedAt) >= duration)
                {
                    m_Running = false;
                    m_Time = 0.0;
                    return PlayState.Paused;
                }
                return PlayState.Playing;
            }
        }

        public void Play()
        {
            m_Running = true;
            m_StartedAt = Time.time;
            m_StartTime = Math.Max(0.0, m_Time);
        }

        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            m_Time = 0.0;
            Play();
        }

        public void Stop() { m_Running = false; m_Time = 0.0; }
        public void Pause() { if (m_Running) { m_Time = time; m_Running = false; } }
        public void Resume() { Play(); }
        /// <summary>
        /// Empty, unlike Unity, where Evaluate samples the graph at the current time and
        /// RebuildGraph rebuilds it.
        /// </summary>
        public void Evaluate() { }
        public void RebuildGraph() { }

        public Object GetGenericBinding(Object key)
        {
            Object v;
            return key != null && bindings.TryGetValue(key, out v) ? v : null;
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null) return;
            bindings[key] = value;
        }

        public void ClearGenericBinding(Object key)
        {
            if (key != null) bindings.Remove(key);
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    /// <summary>A timeline with a settable length (no tracks are played; no outputs).</summary>
    public class TimelineAsset : PlayableAsset
    {
        private readonly List<PlayableBinding> m_Outputs = new List<PlayableBinding>();

        public double fixedDuration { get; set; }

        /// <summary>
        /// Always the set length; Unity's TimelineAsset derives it from its tracks unless its
        /// duration mode is fixed length.
        /// </summary>
        public override double duration { get { return fixedDuration; } }

        public override IEnumerable<PlayableBinding> outputs { get { return m_Outputs; } }
    }

    /// <summary>Base of timeline markers.</summary>
    public abstract class Marker : Object
    {
        public double time { get; set; }
    }
}
