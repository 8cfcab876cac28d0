// Stand-in for the Glide tweening library (namespace Glide: Tweener, Tween, Ease) and its
// GlideUtils helpers (GlideColor.TweenColor, GlideVector3.TweenVector3). Real timing: the game
// calls Tweener.Update(dt) itself; each call advances every running tween and timer (a delay
// first, then the duration), sets the tweened properties (found by name by reflection), and fires
// OnComplete when a tween ends. Tweens and timers created during an Update (e.g. a Timer started
// in an OnComplete) first advance on the next Update, as in the library.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Glide
{
    /// <summary>
    /// Only Linear, sine and quadratic curves here; Glide's Ease also has cubic, quartic, elastic,
    /// bounce, back and other curves.
    /// </summary>
    public static class Ease
    {
        public static float Linear(float t) { return t; }
        public static float SineIn(float t) { return t == 1f ? 1f : (float)(1.0 - Math.Cos(Math.PI / 2.0 * t)); }
        public static float SineOut(float t) { return (float)Math.Sin(Math.PI / 2.0 * t); }
        public static float SineInOut(float t) { return (float)(-0.5 * (Math.Cos(Math.PI * t) - 1.0)); }
        public static float QuadIn(float t) { return t * t; }
        public static float QuadOut(float t) { return -t * (t - 2f); }
        public static float QuadInOut(float t) { return t <= 0.5f ? t * t * 2f : 1f - (--t) * t * 2f; }
    }

    /// <summary>One tween (or a timer when it has no properties).</summary>
    public class Tween
    {
        private sealed class Lerp
        {
            public string name;
            public Func<object> get;
            public Action<object> set;
            public object from;
            public object to;
        }

        private readonly Tweener parent;
        private readonly List<Lerp> lerps = new List<Lerp>();
        private float time;
        private Func<float, float> ease;
        private Action complete;
        private Action update;

        internal readonly object target;
        internal bool cancelled;
        internal bool finished;

        public float Delay { get; private set; }
        public float Duration { get; private set; }
        public bool Paused { get; private set; }
        public float Completion { get { return Duration <= 0f ? 1f : Math.Min(1f, time / Duration); } }

        internal Tween(Tweener parent, object target, float duration, float delay)
        {
            this.parent = parent;
            this.target = target;
            Duration = duration;
            Delay = delay;
        }

        public Tween OnComplete(Action callback) { complete = callback; return this; }
        public Tween OnUpdate(Action callback) { update = callback; return this; }
        public Tween Ease(Func<float, float> ease) { this.ease = ease; return this; }
        public void Pause() { Paused = true; }
        public void Resume() { Paused = false; }
        public void Cancel() { cancelled = true; parent.Remove(this); }

        /// <summary>Stops tweening the named properties (the tween keeps running otherwise).</summary>
        public void Cancel(params string[] properties)
        {
            foreach (var p in properties) lerps.RemoveAll(l => l.name == p);
        }

        /// <summary>Ends the tween at once with its final values and fires OnComplete.</summary>
        public void CancelAndComplete()
        {
            if (cancelled || finished) return;
            time = Duration;
            Apply(1f);
            finished = true;
            parent.Remove(this);
            if (complete != null) complete();
        }

        internal bool Tweens(string property)
        {
            foreach (var l in lerps) if (l.name == property) return true;
            return false;
        }

        internal void AddLerp(string name, Func<object> get, Action<object> set, object to)
        {
            lerps.RemoveAll(l => l.name == name);
            lerps.Add(new Lerp { name = name, get = get, set = set, from = get(), to = to });
        }

        internal void Update(float elapsed)
        {
            if (Paused || cancelled || finished) return;
            if (Delay > 0f)
            {
                Delay -= elapsed;
                if (Delay > 0f) return;
                elapsed = -Delay;
                Delay = 0f;
            }
            time += elapsed;
            bool doComplete = false;
            float t = Duration <= 0f ? 1f : time / Duration;
            if (time >= Duration)
            {
                time = Duration;
                t = 1f;
                finished = true;
                parent.Remove(this);
                doComplete = true;
            }
            Apply(ease != null && !doComplete ? ease(t) : t);
            if (update != null) update();
            if (doComplete && complete != null) complete();
        }

        private void Apply(float t)
        {
            foreach (var l in lerps.ToArray()) l.set(Interpolate(l.from, l.to, t));
        }

        private static object Interpolate(object from, object to, float t)
        {
            if (to is float)
            {
                float a = Convert.ToSingle(from), b = (float)to;
                return a + (b - a) * t;
            }
            if (to is double)
            {
                double a = Convert.ToDouble(from), b = (double)to;
                return a + (b - a) * t;
            }
            if (to is int)
            {
                double a = Convert.ToDouble(from), b = (int)to;
                return (int)Math.Round(a + (b - a) * t);
            }
            if (to is Vector3)
            {
                Vector3 a = (Vector3)from, b = (Vector3)to;
                return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
            }
            if (to is Vector2)
            {
                Vector2 a = (Vector2)from, b = (Vector2)to;
                return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
            }
            if (to is Color)
            {
                Color a = (Color)from, b = (Color)to;
                return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
            }
            return t >= 1f ? to : from;
        }
    }

    /// <summary>Runs tweens and timers; advanced by the caller's Update(seconds).</summary>
    public class Tweener
    {
        private readonly List<Tween> tweens = new List<Tween>();
        private readonly List<Tween> toAdd = new List<Tween>();
        private readonly List<Tween> toRemove = new List<Tween>();
        private bool updating;

        public int Count { get { return tweens.Count + toAdd.Count - toRemove.Count; } }

        /// <summary>A timer: a tween with no properties that completes after delay + duration.</summary>
        public Tween Timer(float duration, float delay = 0f)
        {
            var tween = new Tween(this, null, duration, delay);
            Add(tween);
            return tween;
        }

        /// <summary>
        /// Tweens each public property of <paramref name="dests"/> (e.g. new { fillAmount = 0.5f }) on
        /// <paramref name="target"/> from its current value. With overwrite, other tweens of the
        /// same target stop tweening those properties.
        /// </summary>
        public Tween Tween<T>(T target, object dests, float duration, float delay = 0f, bool overwrite = true) where T : class
        {
            if (target == null) throw new ArgumentNullException("target");
            var tween = new Tween(this, target, duration, delay);
            if (dests != null)
            {
                foreach (var p in dests.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    AddMember(tween, target, p.Name, p.GetValue(dests, null), overwrite);
            }
            Add(tween);
            return tween;
        }

        /// <summary>Stand-in helper for GlideUtils: tweens one named property or field to a value.</summary>
        internal Tween TweenMember(object target, string member, object to, float duration, float delay)
        {
            if (target == null) throw new ArgumentNullException("target");
            var tween = new Tween(this, target, duration, delay);
            AddMember(tween, target, member, to, true);
            Add(tween);
            return tween;
        }

        private void AddMember(Tween tween, object target, string name, object to, bool overwrite)
        {
            var type = target.GetType();
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            Func<object> get;
            Action<object> set;
            Type memberType;
            var prop = type.GetProperty(name, flags);
            if (prop != null && prop.CanRead && prop.CanWrite)
            {
                get = () => prop.GetValue(target, null);
                set = v => prop.SetValue(target, v, null);
                memberType = prop.PropertyType;
            }
            else
            {
                var field = type.GetField(name, flags);
                if (field == null) throw new Exception("Glide: " + type.Name + " has no writable property or field '" + name + "'");
                get = () => field.GetValue(target);
                set = v => field.SetValue(target, v);
                memberType = field.FieldType;
            }
            // The destination is converted to the member's numeric type (e.g. int given for a float).
            if (to != null && memberType != to.GetType() && to is IConvertible && typeof(IConvertible).IsAssignableFrom(memberType))
                to = Convert.ChangeType(to, memberType);
            if (overwrite)
            {
                foreach (var other in AllLive())
                    if (other != tween && ReferenceEquals(other.target, target) && other.Tweens(name)) other.Cancel(name);
            }
            tween.AddLerp(name, get, set, to);
        }

        private IEnumerable<Tween> AllLive()
        {
            foreach (var t in tweens) if (!t.cancelled && !t.finished) yield return t;
            foreach (var t in toAdd) if (!t.cancelled && !t.finished) yield return t;
        }

        private void Add(Tween tween)
        {
            if (updating) toAdd.Add(tween);
            else tweens.Add(tween);
        }

        internal void Remove(Tween tween)
        {
            if (updating) toRemove.Add(tween);
            else { tweens.Remove(tween); toAdd.Remove(tween); }
        }

        /// <summary>Advances every tween and timer by the given seconds.</summary>
        public void Update(float secondsElapsed)
        {
            updating = true;
            try
            {
                foreach (var t in tweens.ToArray())
                    if (!t.cancelled && !t.finished) t.Update(secondsElapsed);
            }
            finally
            {
                updating = false;
                foreach (var t in toRemove) { tweens.Remove(t); toAdd.Remove(t); }
                toRemove.Clear();
                foreach (var t in toAdd) if (!t.cancelled && !t.finished) tweens.Add(t);
                toAdd.Clear();
            }
        }

        /// <summary>Cancels every tween and timer (none of them completes).</summary>
        public void Cancel()
        {
            foreach (var t in AllLiveSnapshot()) t.Cancel();
        }

        public void Cancel(object target)
        {
            foreach (var t in AllLiveSnapshot()) if (ReferenceEquals(t.target, target)) t.Cancel();
        }

        public void CancelAndComplete()
        {
            foreach (var t in AllLiveSnapshot()) t.CancelAndComplete();
        }

        public void Pause() { foreach (var t in AllLiveSnapshot()) t.Pause(); }
        public void Resume() { foreach (var t in AllLiveSnapshot()) t.Resume(); }

        private List<Tween> AllLiveSnapshot() { return new List<Tween>(AllLive()); }
    }
}

namespace GlideUtils
{
    /// <summary>Tweens a Color property or field (e.g. a Graphic's "color").</summary>
    public static class GlideColor
    {
        public static Glide.Tween TweenColor(Glide.Tweener tweener, object target, string property, Color to, float duration, float delay = 0f)
        {
            return tweener.TweenMember(target, property, to, duration, delay);
        }
    }

    /// <summary>Tweens a Vector3 property or field (e.g. a Transform's "localPosition").</summary>
    public static class GlideVector3
    {
        public static Glide.Tween TweenVector3(Glide.Tweener tweener, object target, string property, Vector3 to, float duration, float delay = 0f)
        {
            return tweener.TweenMember(target, property, to, duration, delay);
        }
    }
}
