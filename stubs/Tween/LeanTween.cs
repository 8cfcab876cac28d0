// Stand-in for LeanTween (global namespace): LeanTween, LTDescr, LeanTweenType.
// Tweens advance with time (Time.deltaTime, or Time.unscaledDeltaTime after
// setIgnoreTimeScale(true)) once per frame -- from the frame loop's stepTweens hook and from the
// game's own LeanTween.update() calls, whichever comes first in a frame -- call setOnUpdate
// callbacks each step, set the final value at the end and then call setOnComplete. Easing is
// only approximated (linear, or quad for the quad types); nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
    notUsed, linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
    /// <summary>
    /// Only some of LeanTween's ease types are listed, so from easeInSine on these enum values
    /// differ in number from the library's, which puts the quart and quint types before the sine
    /// ones.
    /// </summary>
    easeInSine, easeOutSine, easeInOutSine, punch, once, clamp, pingPong, animationCurve
}

/// <summary>One tween; the setters store their value and return the same descriptor.</summary>
public class LTDescr
{
    internal enum Kind { Value, MoveLocal, Scale, Color, Alpha, Delay }

    public int id { get; internal set; }
    /// <summary>
    /// Here uniqueId is the same as id, a counter that is never reused; LeanTween packs a pool slot
    /// index and a reuse counter into its uniqueId.
    /// </summary>
    public int uniqueId { get { return id; } }
    public float time { get; internal set; }
    public float passed { get; internal set; }
    public float delay { get; internal set; }
    public bool useEstimatedTime { get; internal set; }
    public LeanTweenType tweenType { get; internal set; } = LeanTweenType.linear;

    internal Kind kind;
    internal GameObject target;          // null for untargeted tweens (value(float,...), delayedCall)
    internal bool hasTarget;
    internal bool started;
    internal bool done;
    internal float fromF, toF;
    internal Vector3 fromV, toV;
    internal Color fromC, toC;
    internal Action<float> onUpdateFloat;
    internal Action<float, float> onUpdateFloatRatio;
    internal Action<Vector3> onUpdateVector3;
    internal Action<Color> onUpdateColor;
    internal Action onComplete;
    internal Action<object> onCompleteObject;
    internal object onCompleteParam;

    public LTDescr setEase(LeanTweenType easeType) { tweenType = easeType; return this; }
    public LTDescr setEaseLinear() { tweenType = LeanTweenType.linear; return this; }
    public LTDescr setEaseOutQuad() { tweenType = LeanTweenType.easeOutQuad; return this; }
    public LTDescr setEaseInQuad() { tweenType = LeanTweenType.easeInQuad; return this; }
    public LTDescr setEaseInOutQuad() { tweenType = LeanTweenType.easeInOutQuad; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setTime(float time) { this.time = time; return this; }
    public LTDescr setIgnoreTimeScale(bool useUnScaledTime) { useEstimatedTime = useUnScaledTime; return this; }
    public LTDescr setUseEstimatedTime(bool useEstimatedTime) { this.useEstimatedTime = useEstimatedTime; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<float, float> onUpdate) { onUpdateFloatRatio = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector3> onUpdate) { onUpdateVector3 = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Color> onUpdate) { onUpdateColor = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnComplete(Action<object> onComplete) { onCompleteObject = onComplete; return this; }
    public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam) { onCompleteObject = onComplete; this.onCompleteParam = onCompleteParam; return this; }
    public LTDescr setOnCompleteParam(object onCompleteParam) { this.onCompleteParam = onCompleteParam; return this; }
    public LTDescr setFrom(float from) { fromF = from; return this; }
    public LTDescr setTo(float to) { toF = to; return this; }
}

public static class LeanTween
{
    private static readonly List<LTDescr> s_Tweens = new List<LTDescr>();
    private static int s_NextId = 1;
    private static int s_LastFrame = -1;
    private static int s_MaxTweens = 400;

    /// <summary>Number of tweens currently running.</summary>
    public static int tweensRunning { get { return s_Tweens.Count; } }

    /// <summary>The most tweens that may run at once (the engine library's spelling).</summary>
    public static int maxSimulataneousTweens { get { return s_MaxTweens; } }

    /// <summary>
    /// The limit is only stored and reported back. Add never checks it, so any number of tweens may
    /// run in this stub, unlike LeanTween, which works from a fixed pool of that size.
    /// </summary>
    public static void init(int maxSimultaneousTweens) { if (maxSimultaneousTweens > 0) s_MaxTweens = maxSimultaneousTweens; }

    // ------------------------------------------------------------------ creation

    private static LTDescr Add(LTDescr d, GameObject target, float time)
    {
        d.id = s_NextId++;
        d.target = target;
        d.hasTarget = !ReferenceEquals(target, null);
        d.time = time;
        s_Tweens.Add(d);
        return d;
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(new LTDescr { kind = LTDescr.Kind.Value, fromF = from, toF = to }, gameObject, time);
    }

    public static LTDescr value(float from, float to, float time)
    {
        return Add(new LTDescr { kind = LTDescr.Kind.Value, fromF = from, toF = to }, null, time);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr { kind = LTDescr.Kind.MoveLocal, toV = to }, gameObject, time);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr { kind = LTDescr.Kind.Scale, toV = to }, gameObject, time);
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
    {
        return scale(rectTrans != null ? rectTrans.gameObject : null, to, time);
    }

    /// <summary>Tweens the colour of the object's UI Graphic (renderer colours are not modelled).</summary>
    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        return Add(new LTDescr { kind = LTDescr.Kind.Color, toC = to }, gameObject, time);
    }

    public static LTDescr color(RectTransform rectTrans, Color to, float time)
    {
        return color(rectTrans != null ? rectTrans.gameObject : null, to, time);
    }

    /// <summary>Tweens the alpha of the UI Graphic on the RectTransform.</summary>
    public static LTDescr alpha(RectTransform rectTrans, float to, float time)
    {
        return Add(new LTDescr { kind = LTDescr.Kind.Alpha, toF = to }, rectTrans != null ? rectTrans.gameObject : null, time);
    }

    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr { kind = LTDescr.Kind.Alpha, toF = to }, gameObject, time);
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Add(new LTDescr { kind = LTDescr.Kind.Delay, onComplete = callback }, null, delayTime);
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        return Add(new LTDescr { kind = LTDescr.Kind.Delay, onComplete = callback }, gameObject, delayTime);
    }

    // ------------------------------------------------------------------ queries and cancelling

    public static bool isTweening(int uniqueId)
    {
        foreach (var d in s_Tweens) if (d.id == uniqueId && !d.done) return true;
        return false;
    }

    public static bool isTweening(GameObject gameObject)
    {
        if (ReferenceEquals(gameObject, null)) return false;
        foreach (var d in s_Tweens) if (!d.done && d.hasTarget && ReferenceEquals(d.target, gameObject)) return true;
        return false;
    }

    public static bool isTweening(RectTransform rectTrans) { return rectTrans != null && isTweening(rectTrans.gameObject); }

    public static void cancel(int uniqueId) { cancel(uniqueId, false); }

    public static void cancel(int uniqueId, bool callOnComplete)
    {
        for (int i = 0; i < s_Tweens.Count; i++)
        {
            var d = s_Tweens[i];
            if (d.id != uniqueId) continue;
            s_Tweens.RemoveAt(i);
            d.done = true;
            if (callOnComplete) Complete(d);
            return;
        }
    }

    public static void cancel(GameObject gameObject) { cancel(gameObject, false); }

    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        if (ReferenceEquals(gameObject, null)) return;
        var removed = new List<LTDescr>();
        for (int i = s_Tweens.Count - 1; i >= 0; i--)
        {
            var d = s_Tweens[i];
            if (d.hasTarget && ReferenceEquals(d.target, gameObject))
            {
                s_Tweens.RemoveAt(i);
                d.done = true;
                removed.Insert(0, d);
            }
        }
        if (callOnComplete) foreach (var d in removed) Complete(d);
    }

    public static void cancel(RectTransform rectTrans) { if (rectTrans != null) cancel(rectTrans.gameObject, false); }

    /// <summary>
    /// The gameObject argument is ignored in this stub, so the tween with that id is cancelled
    /// whatever its target; LeanTween also requires the tween to belong to that object.
    /// </summary>
    public static void cancel(GameObject gameObject, int uniqueId) { cancel(uniqueId, false); }

    public static void cancelAll() { cancelAll(false); }

    public static void cancelAll(bool callComplete)
    {
        var all = s_Tweens.ToArray();
        s_Tweens.Clear();
        foreach (var d in all) { d.done = true; if (callComplete) Complete(d); }
    }

    // ------------------------------------------------------------------ stepping

    /// <summary>Advances all tweens by this frame's time; runs at most once per frame.</summary>
    public static void update()
    {
        int frame = Time.frameCount;
        if (frame == s_LastFrame) return;
        s_LastFrame = frame;
        Step(Time.deltaTime, Time.unscaledDeltaTime);
    }

    /// <summary>Stand-in: advances all tweens by the given scaled and unscaled seconds.</summary>
    public static void Step(float deltaTime, float unscaledDeltaTime)
    {
        if (s_Tweens.Count == 0) return;
        // Snapshot: callbacks may start or cancel tweens; tweens started now first move next step.
        var snapshot = s_Tweens.ToArray();
        foreach (var d in snapshot)
        {
            if (d.done) continue;
            if (d.hasTarget && d.target == null)
            {
                // The target was destroyed: the tween ends silently.
                d.done = true;
                s_Tweens.Remove(d);
                continue;
            }
            float dt = d.useEstimatedTime ? unscaledDeltaTime : deltaTime;
            if (d.delay > 0f)
            {
                d.delay -= dt;
                if (d.delay > 0f) continue;
                dt = -d.delay;
                d.delay = 0f;
            }
            if (!d.started) Begin(d);
            d.passed += dt;
            bool finished = d.passed >= d.time;
            float t = finished || d.time <= 0f ? 1f : d.passed / d.time;
            Apply(d, Ease(d.tweenType, t), finished);
            if (d.done) continue; // cancelled from its own update callback
            if (finished)
            {
                d.done = true;
                s_Tweens.Remove(d);
                Complete(d);
            }
        }
    }

    private static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            default: return t;
        }
    }

    private static Graphic GraphicOf(GameObject go)
    {
        return go != null ? go.GetComponent<Graphic>() : null;
    }

    /// <summary>Reads the start value when the tween first moves (after its delay), as the library does.</summary>
    private static void Begin(LTDescr d)
    {
        d.started = true;
        var go = d.target;
        switch (d.kind)
        {
            case LTDescr.Kind.MoveLocal: if (go != null) d.fromV = go.transform.localPosition; break;
            case LTDescr.Kind.Scale: if (go != null) d.fromV = go.transform.localScale; break;
            case LTDescr.Kind.Color:
            {
                var g = GraphicOf(go);
                d.fromC = g != null ? g.color : d.toC;
                break;
            }
            case LTDescr.Kind.Alpha:
            {
                var g = GraphicOf(go);
                d.fromF = g != null ? g.color.a : d.toF;
                break;
            }
        }
    }

    private static void Apply(LTDescr d, float e, bool finished)
    {
        var go = d.target;
        switch (d.kind)
        {
            case LTDescr.Kind.Value:
            {
                float v = finished ? d.toF : d.fromF + (d.toF - d.fromF) * e;
                if (d.onUpdateFloat != null) d.onUpdateFloat(v);
                if (d.onUpdateFloatRatio != null) d.onUpdateFloatRatio(v, e);
                break;
            }
            case LTDescr.Kind.MoveLocal:
            case LTDescr.Kind.Scale:
            {
                Vector3 v = finished ? d.toV : new Vector3(
                    d.fromV.x + (d.toV.x - d.fromV.x) * e,
                    d.fromV.y + (d.toV.y - d.fromV.y) * e,
                    d.fromV.z + (d.toV.z - d.fromV.z) * e);
                if (go != null)
                {
                    if (d.kind == LTDescr.Kind.MoveLocal) go.transform.localPosition = v;
                    else go.transform.localScale = v;
                }
                if (d.onUpdateVector3 != null) d.onUpdateVector3(v);
                if (d.onUpdateFloat != null) d.onUpdateFloat(e);
                break;
            }
            case LTDescr.Kind.Color:
            {
                Color c = finished ? d.toC : new Color(
                    d.fromC.r + (d.toC.r - d.fromC.r) * e,
                    d.fromC.g + (d.toC.g - d.fromC.g) * e,
                    d.fromC.b + (d.toC.b - d.fromC.b) * e,
                    d.fromC.a + (d.toC.a - d.fromC.a) * e);
                var g = GraphicOf(go);
                if (g != null) g.color = c;
                if (d.onUpdateColor != null) d.onUpdateColor(c);
                if (d.onUpdateFloat != null) d.onUpdateFloat(e);
                break;
            }
            case LTDescr.Kind.Alpha:
            {
                float a = finished ? d.toF : d.fromF + (d.toF - d.fromF) * e;
                var g = GraphicOf(go);
                if (g != null) { var c = g.color; c.a = a; g.color = c; }
                if (d.onUpdateFloat != null) d.onUpdateFloat(a);
                break;
            }
            case LTDescr.Kind.Delay:
                break;
        }
    }

    private static void Complete(LTDescr d)
    {
        if (d.onComplete != null) d.onComplete();
        if (d.onCompleteObject != null) d.onCompleteObject(d.onCompleteParam);
    }
}
