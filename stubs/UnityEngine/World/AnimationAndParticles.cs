// Stands in for UnityEngine Animator (parameters stored; the layer-0 state follows the "Open" bool,
// as the wormhole controller expects), AnimatorStateInfo, and ParticleSystem (plain: play state,
// main and shape modules as holders; a non-looping system stops after its duration and then
// applies its stop action). No clips are played and no particles exist.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Animator state exists only as stored parameter values, and playing particle systems sit in
    /// one static running list that stepAll walks each frame, stopping non-looping ones once their
    /// duration has passed.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        private readonly HashSet<string> triggers = new HashSet<string>();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetInteger(string name, int value) { ints[name] = value; }
        public int GetInteger(string name) { int v; return ints.TryGetValue(name, out v) ? v : 0; }
        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
        /// <summary>
        /// This does nothing here, so the reported state still follows only the "Open" bool; in
        /// Unity, Play switches the layer to the named state.
        /// </summary>
        public void Play(string stateName) { }
        public void Rebind() { }

        /// <summary>
        /// Layer 0 rests in "Idle Open" while the "Open" bool is true and in "Idle Closed" otherwise
        /// (the transition is taken as instant). Other layers report an unnamed state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex != 0) return new AnimatorStateInfo("");
            return new AnimatorStateInfo(GetBool("Open") ? "Idle Open" : "Idle Closed");
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string stateName;

        internal AnimatorStateInfo(string name) { stateName = name ?? ""; }

        public bool IsName(string name) { return name != null && name == (stateName ?? ""); }
        /// <summary>
        /// This is built from string.GetHashCode, so it will not match Animator.StringToHash values
        /// as Unity's hash does.
        /// </summary>
        public int shortNameHash { get { return (stateName ?? "").GetHashCode(); } }
        /// <summary>
        /// This is fixed at 1, and length at 0, whereas Unity reports the state's actual progress
        /// and clip length.
        /// </summary>
        public float normalizedTime { get { return 1f; } }
        public float length { get { return 0f; } }
    }

    public enum ParticleSystemStopAction
    {
        None = 0,
        Disable = 1,
        Destroy = 2,
        Callback = 3
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        Circle = 10,
        MeshRenderer = 13,
        SkinnedMeshRenderer = 14
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public sealed class ParticleSystem : Component
    {
        private bool m_Playing;
        private float m_StartedAt;
        private readonly MainState m_Main = new MainState();
        private readonly ShapeState m_Shape = new ShapeState();

        private static readonly List<ParticleSystem> running = new List<ParticleSystem>();

        internal sealed class MainState
        {
            public bool loop = true;
            public float duration = 5f;
            public ParticleSystemStopAction stopAction = ParticleSystemStopAction.None;
            public bool playOnAwake = true;
        }

        internal sealed class ShapeState
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public MeshRenderer meshRenderer;
            public float radius = 1f;
            public bool enabled = true;
        }

        /// <summary>A view on the system's main settings; writes go to the system (as in the engine).</summary>
        public struct MainModule
        {
            internal MainState s;
            public bool loop { get { return s.loop; } set { s.loop = value; } }
            public float duration { get { return s.duration; } set { s.duration = value; } }
            public ParticleSystemStopAction stopAction { get { return s.stopAction; } set { s.stopAction = value; } }
            public bool playOnAwake { get { return s.playOnAwake; } set { s.playOnAwake = value; } }
        }

        public struct ShapeModule
        {
            internal ShapeState s;
            public ParticleSystemShapeType shapeType { get { return s.shapeType; } set { s.shapeType = value; } }
            public MeshRenderer meshRenderer { get { return s.meshRenderer; } set { s.meshRenderer = value; } }
            public float radius { get { return s.radius; } set { s.radius = value; } }
            public bool enabled { get { return s.enabled; } set { s.enabled = value; } }
        }

        public MainModule main { get { MainModule m; m.s = state(); return m; } }
        public ShapeModule shape { get { ShapeModule m; m.s = shapeState(); return m; } }

        private MainState state() { return m_Main; }
        private ShapeState shapeState() { return m_Shape; }

        public bool isPlaying { get { return m_Playing; } }
        public bool isStopped { get { return !m_Playing; } }
        public bool isEmitting { get { return m_Playing; } }
        public int particleCount { get { return 0; } }
        public float time { get { return m_Playing ? Time.time - m_StartedAt : 0f; } }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            m_Playing = true;
            m_StartedAt = Time.time;
            if (!running.Contains(this)) running.Add(this);
            if (withChildren) forChildren(p => p.Play(false));
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        /// <summary>
        /// The stop behaviour only reaches the children, so StopEmittingAndClear clears nothing
        /// here, unlike Unity.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            m_Playing = false;
            running.Remove(this);
            if (withChildren) forChildren(p => p.Stop(false, stopBehavior));
        }

        /// <summary>
        /// Pause acts as a stop here: time reads 0 and a later Play restarts the duration count,
        /// whereas Unity keeps and resumes from the paused time.
        /// </summary>
        public void Pause() { m_Playing = false; running.Remove(this); }
        /// <summary>
        /// Clear, Emit and Simulate do nothing here; in Unity they remove, emit or fast-forward
        /// particles.
        /// </summary>
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public void Simulate(float t) { }

        private void forChildren(Action<ParticleSystem> act)
        {
            if (gameObject == null) return;
            ParticleSystem[] all = gameObject.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < all.Length; i++)
            {
                if (!ReferenceEquals(all[i], this)) act(all[i]);
            }
        }

        /// <summary>Once per frame: non-looping systems end after their duration and apply their stop action.</summary>
        internal static void stepAll()
        {
            if (running.Count == 0) return;
            ParticleSystem[] now = running.ToArray();
            for (int i = 0; i < now.Length; i++)
            {
                ParticleSystem p = now[i];
                if (p == null) { running.Remove(p); continue; }
                MainState m = p.state();
                if (m.loop || Time.time - p.m_StartedAt < m.duration) continue;
                p.m_Playing = false;
                running.Remove(p);
                GameObject go = p.gameObject;
                if (go == null) continue;
                switch (m.stopAction)
                {
                    case ParticleSystemStopAction.Destroy:
                        Object.Destroy(go);
                        break;
                    case ParticleSystemStopAction.Disable:
                        go.SetActive(false);
                        break;
                    case ParticleSystemStopAction.Callback:
                        go.SendMessage("OnParticleSystemStopped", SendMessageOptions.DontRequireReceiver);
                        break;
                }
            }
        }
    }
}
