// Stand-in engine core (internal): registries of live objects and behaviours, activation
// (Awake/OnEnable/OnDisable), destruction (deferred and immediate, OnDestroy), message lookup by name
// (any-access instance methods, most derived first), coroutines, Invoke timers, component searches,
// parenting and scene membership. The public harness API is UnityEngine.StandIn.PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal sealed class SceneRecord
    {
        public int handle;
        public string name;
        public string path;
        public int buildIndex = -1;
        public bool isLoaded;
    }

    internal sealed class InvokeRecord
    {
        public MonoBehaviour owner;
        public string method;
        public float time;
        public float repeat;
        public bool cancelled;
    }

    internal static class Runtime
    {
        // ---- ids and construction ----
        static int s_NextId;
        internal static int NextInstanceId() { return ++s_NextId; }
        internal static GameObject s_ConstructingFor;
        internal static int s_AssetBuildDepth;

        // ---- registries ----
        internal static readonly List<GameObject> s_Live = new List<GameObject>();
        static readonly HashSet<GameObject> s_LiveSet = new HashSet<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        internal static readonly List<Object> s_PendingDestroy = new List<Object>();
        internal static readonly List<KeyValuePair<Object, float>> s_DelayedDestroy = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeRecord> s_Invokes = new List<InvokeRecord>();
        internal static readonly Dictionary<Coroutine, List<Coroutine>> s_Waiters = new Dictionary<Coroutine, List<Coroutine>>();

        // ---- scenes ----
        static int s_NextSceneHandle = 1;
        internal static SceneRecord s_ActiveScene;
        internal static SceneRecord s_DontDestroyScene;
        internal static readonly Dictionary<int, SceneRecord> s_Scenes = new Dictionary<int, SceneRecord>();

        internal static SceneRecord ActiveScene
        {
            get
            {
                if (s_ActiveScene == null) s_ActiveScene = NewSceneRecord("", "", -1);
                return s_ActiveScene;
            }
        }
        internal static SceneRecord DontDestroyScene
        {
            get
            {
                if (s_DontDestroyScene == null) s_DontDestroyScene = NewSceneRecord("DontDestroyOnLoad", "", -1);
                return s_DontDestroyScene;
            }
        }
        internal static SceneRecord NewSceneRecord(string name, string path, int buildIndex)
        {
            SceneRecord r = new SceneRecord { handle = s_NextSceneHandle++, name = name, path = path, buildIndex = buildIndex, isLoaded = true };
            s_Scenes[r.handle] = r;
            return r;
        }
        internal static SceneRecord SceneByHandle(int handle)
        {
            SceneRecord r;
            return s_Scenes.TryGetValue(handle, out r) ? r : null;
        }

        // ---- exceptions from game callbacks: logged, the frame goes on (as in the engine) ----
        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            PlayerLoop.exceptionCount++;
            PlayerLoop.lastException = e;
            Debug.LogException(e);
            // When PlayerLoop.rethrowExceptions is set, the exception is wrapped and rethrown out
            // of the frame, unlike Unity, which only logs exceptions from game callbacks and goes
            // on.
            if (PlayerLoop.rethrowExceptions) throw new Exception("Exception in game callback (PlayerLoop.rethrowExceptions is set)", e);
        }

        // ---- object placement ----
        internal static Component CreateComponent(Type t, GameObject go)
        {
            GameObject prev = s_ConstructingFor;
            s_ConstructingFor = go;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { s_ConstructingFor = prev; }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            return c;
        }

        internal static void PlaceNewObject(GameObject go)
        {
            if (s_AssetBuildDepth > 0) { go.m_IsAsset = true; go.m_Scene = null; }
            else { go.m_IsAsset = false; go.m_Scene = ActiveScene; Register(go); }
        }

        internal static void Register(GameObject go)
        {
            if (go.m_Registered) return;
            go.m_Registered = true;
            if (s_LiveSet.Add(go)) s_Live.Add(go);
        }
        internal static void Unregister(GameObject go)
        {
            go.m_Registered = false;
        }
        internal static void Compact()
        {
            int n = 0;
            for (int i = 0; i < s_Live.Count; i++)
            {
                GameObject g = s_Live[i];
                if (g.m_Registered && !g.m_Destroyed) s_Live[n++] = g;
                else s_LiveSet.Remove(g);
            }
            s_Live.RemoveRange(n, s_Live.Count - n);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.done);
            s_Invokes.RemoveAll(r => r.cancelled);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent asking for invalid type" + (type != null ? " '" + type.Name + "'" : ""));
                return null;
            }
            if (type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("Cannot add component of type '" + type.Name + "' because it is abstract.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                Debug.LogError("Can't add component '" + type.Name + "' to " + go.m_Name + " because such a component is already added to the game object!");
                return null;
            }
            Component c = CreateComponent(type, go);
            if (go.IsLiveActive())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) AwakeAndEnable(mb);
                else if (!(c is Behaviour) || ((Behaviour)c).m_Enabled) LiveEnable(c);
            }
            return c;
        }

        // ---- messages ----
        sealed class Messages
        {
            public MethodInfo awake, onEnable, start, update, lateUpdate, onDisable, onDestroy;
        }
        static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
        const BindingFlags kAnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static MethodInfo FindMessage(Type t, string name)
        {
            for (Type k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
            {
                MethodInfo m = k.GetMethod(name, kAnyInstance, null, Type.EmptyTypes, null);
                if (m != null && !m.ContainsGenericParameters) return m;
            }
            return null;
        }
        static Messages MessagesOf(Type t)
        {
            Messages m;
            if (!s_Messages.TryGetValue(t, out m))
            {
                m = new Messages
                {
                    awake = FindMessage(t, "Awake"),
                    onEnable = FindMessage(t, "OnEnable"),
                    start = FindMessage(t, "Start"),
                    update = FindMessage(t, "Update"),
                    lateUpdate = FindMessage(t, "LateUpdate"),
                    onDisable = FindMessage(t, "OnDisable"),
                    onDestroy = FindMessage(t, "OnDestroy"),
                };
                s_Messages[t] = m;
            }
            return m;
        }
        static void Call(MonoBehaviour mb, MethodInfo m)
        {
            if (m == null) return;
            try
            {
                object r = m.Invoke(mb, null);
                IEnumerator e = r as IEnumerator;
                if (e != null && m.Name == "Start") StartCoroutine(mb, e);
            }
            catch (Exception e) { Report(e); }
        }

        internal static void CallStart(MonoBehaviour mb) { Call(mb, MessagesOf(mb.GetType()).start); }

        internal static void MakeAsset(GameObject go)
        {
            bool was = go.IsLiveActive();
            SetTreeWorld(go, true, null);
            if (was) Deactivate(go);
        }
        internal static void MarkAssetDestroyed(GameObject go) { MarkDestroyed(go); }

        // ---- activation ----
        static void QueueStart(MonoBehaviour mb)
        {
            if (mb.m_Started || mb.m_StartQueued) return;
            mb.m_StartQueued = true;
            s_PendingStart.Add(mb);
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            Messages msg = MessagesOf(mb.GetType());
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                s_Behaviours.Add(mb);
                if (msg.update != null && msg.update.ReturnType == typeof(void))
                    mb.m_Update = (Action)Delegate.CreateDelegate(typeof(Action), mb, msg.update);
                if (msg.lateUpdate != null && msg.lateUpdate.ReturnType == typeof(void))
                    mb.m_LateUpdate = (Action)Delegate.CreateDelegate(typeof(Action), mb, msg.lateUpdate);
                Call(mb, msg.awake);
            }
            if (mb.m_Destroyed || !mb.m_GameObject.IsLiveActive()) return;
            if (mb.m_Enabled && !mb.m_Live)
            {
                mb.m_Live = true;
                QueueStart(mb);
                Call(mb, msg.onEnable);
            }
        }

        static void LiveEnable(Component c)
        {
            if (c.m_StandInLive) return;
            c.m_StandInLive = true;
            try { c.StandInEnable(); } catch (Exception e) { Report(e); }
        }
        static void LiveDisable(Component c)
        {
            if (!c.m_StandInLive) return;
            c.m_StandInLive = false;
            try { c.StandInDisable(); } catch (Exception e) { Report(e); }
        }

        // go has just become active in the hierarchy of a loaded scene.
        internal static void Activate(GameObject go)
        {
            if (go.m_Destroyed) return;
            Component[] comps = go.m_Components.ToArray();
            foreach (Component c in comps)
            {
                if (!go.IsLiveActive()) return;
                if (c.m_Destroyed || c.m_GameObject != go) continue;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) AwakeAndEnable(mb);
                else if (!(c is Behaviour) || ((Behaviour)c).m_Enabled) LiveEnable(c);
            }
            Transform[] kids = go.m_Transform.m_Children.ToArray();
            foreach (Transform k in kids)
            {
                if (!go.IsLiveActive()) return;
                GameObject kg = k.m_GameObject;
                if (!kg.m_Destroyed && kg.m_ActiveSelf && k.m_Parent == go.m_Transform) Activate(kg);
            }
        }

        // go has just stopped being active in the hierarchy (or left the loaded scenes).
        internal static void Deactivate(GameObject go)
        {
            Component[] comps = go.m_Components.ToArray();
            foreach (Component c in comps)
            {
                if (c.m_Destroyed) continue;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    StopAllCoroutines(mb);
                    if (mb.m_Live)
                    {
                        mb.m_Live = false;
                        Call(mb, MessagesOf(mb.GetType()).onDisable);
                    }
                }
                else LiveDisable(c);
            }
            Transform[] kids = go.m_Transform.m_Children.ToArray();
            foreach (Transform k in kids)
            {
                GameObject kg = k.m_GameObject;
                if (!kg.m_Destroyed && kg.m_ActiveSelf) Deactivate(kg);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            GameObject go = b.m_GameObject;
            if ((object)go == null || b.m_Destroyed || !go.IsLiveActive()) return;
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb != null)
            {
                if (!mb.m_Awoken) return;
                if (mb.m_Enabled && !mb.m_Live)
                {
                    mb.m_Live = true;
                    QueueStart(mb);
                    Call(mb, MessagesOf(mb.GetType()).onEnable);
                }
                else if (!mb.m_Enabled && mb.m_Live)
                {
                    mb.m_Live = false;
                    Call(mb, MessagesOf(mb.GetType()).onDisable);
                }
            }
            else if (b.m_Enabled) LiveEnable(b);
            else LiveDisable(b);
        }

        // ---- parenting and scene membership ----
        static void SetTreeWorld(GameObject go, bool asset, SceneRecord scene)
        {
            go.m_IsAsset = asset;
            if (asset) { go.m_Scene = null; Unregister(go); }
            else { go.m_Scene = scene; Register(go); }
            foreach (Transform k in go.m_Transform.m_Children) SetTreeWorld(k.m_GameObject, asset, scene);
        }

        internal static void SetParent(Transform t, Transform p, bool worldPositionStays)
        {
            if ((object)p != null && p.m_Destroyed) p = null;
            if (p == t)
            {
                Debug.LogError("Cannot parent a transform to itself.");
                return;
            }
            if ((object)p != null && p.IsChildOf(t))
            {
                Debug.LogError("Cannot set the parent of '" + t.m_GameObject.m_Name + "' to one of its children.");
                return;
            }
            if (p == t.m_Parent) return;
            GameObject go = t.m_GameObject;
            Vector3 wp = t.position;
            Quaternion wr = t.rotation;
            Vector3 ws = t.lossyScale;
            bool wasLive = go.IsLiveActive();
            SceneRecord prevScene = t.root.m_GameObject.m_Scene;
            bool prevAsset = go.m_IsAsset;

            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            t.m_Parent = p;
            if (p != null)
            {
                p.m_Children.Add(t);
                GameObject pg = p.root.m_GameObject;
                SetTreeWorld(go, pg.m_IsAsset, pg.m_IsAsset ? null : (pg.m_Scene ?? ActiveScene));
            }
            else if (!prevAsset)
            {
                SetTreeWorld(go, false, prevScene ?? ActiveScene);
            }

            if (worldPositionStays)
            {
                t.position = wp;
                t.rotation = wr;
                if (p != null)
                {
                    Vector3 ps = p.lossyScale;
                    t.m_LocalScale = new Vector3(ps.x != 0f ? ws.x / ps.x : 0f, ps.y != 0f ? ws.y / ps.y : 0f, ps.z != 0f ? ws.z / ps.z : 0f);
                }
                else t.m_LocalScale = ws;
            }
            t.hasChanged = true;

            bool nowLive = go.IsLiveActive();
            if (!wasLive && nowLive) Activate(go);
            else if (wasLive && !nowLive) Deactivate(go);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component) go = ((Component)target).m_GameObject;
            if ((object)go == null || go.m_Destroyed || go.m_IsAsset) return;
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SetTreeWorld(go, false, DontDestroyScene);
        }

        // ---- destruction ----
        internal static void DestroyDeferred(Object obj)
        {
            if (obj.m_DestroyPending || obj.m_Destroyed) return;
            if (IsAssetSide(obj))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            obj.m_DestroyPending = true;
            s_PendingDestroy.Add(obj);
        }
        internal static void DestroyDelayed(Object obj, float t)
        {
            s_DelayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        static bool IsAssetSide(Object obj)
        {
            GameObject go = obj as GameObject;
            if ((object)go == null && obj is Component) go = ((Component)obj).m_GameObject;
            return (object)go != null && go.m_IsAsset;
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if ((object)go != null) { DestroyGameObject(go); return; }
            Transform tr = obj as Transform;
            if ((object)tr != null)
            {
                Debug.LogError("Can't destroy Transform component of '" + tr.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
                obj.m_DestroyPending = false;
                return;
            }
            Component c = obj as Component;
            if ((object)c != null) { DestroyComponent(c); return; }
            obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            go.m_DestroyPending = true;
            if (go.IsLiveActive()) Deactivate(go);
            CallOnDestroy(go);
            Transform t = go.m_Transform;
            if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
            MarkDestroyed(go);
        }
        static void CallOnDestroy(GameObject go)
        {
            Component[] comps = go.m_Components.ToArray();
            foreach (Component c in comps)
            {
                if (c.m_Destroyed) continue;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    if (mb.m_Awoken && !mb.m_DestroyCalled) { mb.m_DestroyCalled = true; Call(mb, MessagesOf(mb.GetType()).onDestroy); }
                }
                else
                {
                    LiveDisable(c);
                    try { c.StandInDestroy(); } catch (Exception e) { Report(e); }
                }
            }
            Transform[] kids = go.m_Transform.m_Children.ToArray();
            foreach (Transform k in kids) if (!k.m_GameObject.m_Destroyed) CallOnDestroy(k.m_GameObject);
        }
        static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            Unregister(go);
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) { StopAllCoroutines(mb); CancelInvoke(mb, null); mb.m_Live = false; }
            }
            foreach (Transform k in go.m_Transform.m_Children) MarkDestroyed(k.m_GameObject);
        }
        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            c.m_DestroyPending = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.m_Live) { mb.m_Live = false; Call(mb, MessagesOf(mb.GetType()).onDisable); }
                if (mb.m_Awoken && !mb.m_DestroyCalled) { mb.m_DestroyCalled = true; Call(mb, MessagesOf(mb.GetType()).onDestroy); }
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
            }
            else
            {
                LiveDisable(c);
                try { c.StandInDestroy(); } catch (Exception e) { Report(e); }
            }
            c.m_Destroyed = true;
            if ((object)c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
        }

        internal static void FlushDestroys()
        {
            if (s_DelayedDestroy.Count > 0)
            {
                float now = Time.time;
                for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
                {
                    if (s_DelayedDestroy[i].Value <= now)
                    {
                        Object o = s_DelayedDestroy[i].Key;
                        s_DelayedDestroy.RemoveAt(i);
                        if ((object)o != null && !o.m_Destroyed) DestroyDeferred(o);
                    }
                }
            }
            int guard = 0;
            while (s_PendingDestroy.Count > 0 && guard++ < 1000)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        // ---- coroutines ----
        internal const int WaitNextFrame = 0, WaitEndOfFrame = 1, WaitSeconds = 2, WaitCustom = 3, WaitCoroutine = 4, WaitAsync = 5;

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine continue failure: routine is null");
                return null;
            }
            if ((object)mb.m_GameObject == null || !mb.m_GameObject.IsLiveActive() || mb.m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.owner = mb;
            co.routine = routine;
            co.stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            if (co.running) return;
            co.running = true;
            try
            {
                while (true)
                {
                    if (co.done) return;
                    if (co.stack.Count == 0) { Finish(co); return; }
                    IEnumerator top = co.stack.Peek();
                    bool moved;
                    try { moved = top.MoveNext(); }
                    catch (Exception e) { co.running = false; Finish(co); Report(e); return; }
                    if (co.done) return;
                    if (!moved) { co.stack.Pop(); continue; }
                    object y = top.Current;
                    co.waitObject = null;
                    co.suspendFrame = Time.frameCount;
                    if (y == null) { co.waitKind = WaitNextFrame; return; }
                    CustomYieldInstruction cy = y as CustomYieldInstruction;
                    if (cy != null)
                    {
                        if (cy.keepWaiting) { co.waitKind = WaitCustom; co.waitObject = cy; return; }
                        continue;
                    }
                    IEnumerator nested = y as IEnumerator;
                    if (nested != null) { co.stack.Push(nested); continue; }
                    Coroutine other = y as Coroutine;
                    if (other != null)
                    {
                        if (other.done) continue;
                        co.waitKind = WaitCoroutine;
                        co.waitObject = other;
                        List<Coroutine> l;
                        if (!s_Waiters.TryGetValue(other, out l)) s_Waiters[other] = l = new List<Coroutine>();
                        l.Add(co);
                        return;
                    }
                    if (y is WaitForEndOfFrame) { co.waitKind = WaitEndOfFrame; return; }
                    WaitForSeconds ws = y as WaitForSeconds;
                    if (ws != null) { co.waitKind = WaitSeconds; co.waitUntilTime = Time.time + ws.m_Seconds; return; }
                    AsyncOperation ao = y as AsyncOperation;
                    if (ao != null)
                    {
                        if (ao.isDone) continue;
                        co.waitKind = WaitAsync; co.waitObject = ao; return;
                    }
                    // Any other yielded value resumes at the next frame's coroutine phase, so a
                    // yielded WaitForFixedUpdate waits one frame here; Unity resumes it after the
                    // physics step instead, and this loop has no case for that.
                    co.waitKind = WaitNextFrame;
                    return;
                }
            }
            finally { co.running = false; }
        }

        static void Finish(Coroutine co)
        {
            if (co.done) return;
            co.done = true;
            co.stack.Clear();
            List<Coroutine> l;
            if (s_Waiters.TryGetValue(co, out l))
            {
                s_Waiters.Remove(co);
                foreach (Coroutine w in l)
                    if (!w.done && w.waitKind == WaitCoroutine && w.waitObject == co && OwnerLive(w)) Step(w);
            }
        }

        static bool OwnerLive(Coroutine co)
        {
            MonoBehaviour o = co.owner;
            return !o.m_Destroyed && (object)o.m_GameObject != null && o.m_GameObject.IsLiveActive();
        }

        internal static void StopCoroutine(MonoBehaviour mb, Coroutine routine)
        {
            if (routine == null || routine.owner != mb) return;
            Kill(routine);
        }
        internal static void StopCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            foreach (Coroutine c in s_Coroutines)
                if (!c.done && c.owner == mb && c.routine == routine) Kill(c);
        }
        internal static void StopAllCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in s_Coroutines)
                if (!c.done && c.owner == mb) Kill(c);
        }
        static void Kill(Coroutine c)
        {
            c.done = true;
            c.stack.Clear();
            s_Waiters.Remove(c);
        }

        // Runs the coroutines due in the frame's coroutine phase (after Update).
        internal static void RunCoroutines()
        {
            int n = s_Coroutines.Count;
            int frame = Time.frameCount;
            for (int i = 0; i < n; i++)
            {
                Coroutine co = s_Coroutines[i];
                if (co.done || co.running) continue;
                if (!OwnerLive(co)) { Kill(co); continue; }
                bool due;
                switch (co.waitKind)
                {
                    case WaitNextFrame: due = co.suspendFrame < frame; break;
                    case WaitSeconds: due = Time.time >= co.waitUntilTime; break;
                    case WaitCustom:
                        try { due = !((CustomYieldInstruction)co.waitObject).keepWaiting; }
                        catch (Exception e) { Kill(co); Report(e); continue; }
                        break;
                    case WaitCoroutine: due = ((Coroutine)co.waitObject).done; break;
                    case WaitAsync: due = ((AsyncOperation)co.waitObject).isDone; break;
                    default: due = false; break;
                }
                if (due) Step(co);
            }
        }
        internal static void RunEndOfFrameCoroutines()
        {
            int n = s_Coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine co = s_Coroutines[i];
                if (co.done || co.running || co.waitKind != WaitEndOfFrame) continue;
                if (!OwnerLive(co)) { Kill(co); continue; }
                Step(co);
            }
        }

        internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string methodName, object value)
        {
            for (Type k = mb.GetType(); k != null && k != typeof(MonoBehaviour); k = k.BaseType)
            {
                foreach (MethodInfo m in k.GetMethods(kAnyInstance))
                {
                    if (m.Name != methodName || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) return (IEnumerator)m.Invoke(mb, null);
                    if (ps.Length == 1) return (IEnumerator)m.Invoke(mb, new object[] { value });
                }
            }
            return null;
        }

        // ---- Invoke timers (scaled time) ----
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            if (repeat == 0f && repeat != -1f) repeat = -1f;
            s_Invokes.Add(new InvokeRecord { owner = mb, method = method, time = Time.time + Math.Max(0f, time), repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            foreach (InvokeRecord r in s_Invokes)
                if (r.owner == mb && (method == null || r.method == method)) r.cancelled = true;
        }
        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            foreach (InvokeRecord r in s_Invokes)
                if (!r.cancelled && r.owner == mb && (method == null || r.method == method)) return true;
            return false;
        }
        internal static void RunInvokes()
        {
            int n = s_Invokes.Count;
            float now = Time.time;
            for (int i = 0; i < n; i++)
            {
                InvokeRecord r = s_Invokes[i];
                if (r.cancelled) continue;
                if (r.owner.m_Destroyed) { r.cancelled = true; continue; }
                if (now < r.time) continue;
                if (r.repeat > 0f) r.time += r.repeat; else r.cancelled = true;
                MethodInfo m = FindMessage(r.owner.GetType(), r.method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + r.owner.GetType().Name + "." + r.method + " couldn't be called.");
                    r.cancelled = true;
                    continue;
                }
                try { m.Invoke(r.owner, null); } catch (Exception e) { Report(e); }
            }
        }

        // ---- SendMessage ----
        static bool SendTo(MonoBehaviour mb, string methodName, object value, bool hasValue)
        {
            for (Type k = mb.GetType(); k != null && k != typeof(MonoBehaviour); k = k.BaseType)
            {
                foreach (MethodInfo m in k.GetMethods(kAnyInstance))
                {
                    if (m.Name != methodName || m.ContainsGenericParameters) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    object[] args;
                    if (ps.Length == 0) args = null;
                    else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) args = new object[] { value };
                    else continue;
                    try { m.Invoke(mb, args); } catch (Exception e) { Report(e); }
                    return true;
                }
            }
            return false;
        }
        internal static void SendMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            bool any = false;
            // messages are not sent to inactive objects
            if (go.IsLiveActive())
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed && SendTo(mb, methodName, value, hasValue)) any = true;
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        internal static void BroadcastMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            List<Component> l = new List<Component>();
            CollectInChildren(go, typeof(MonoBehaviour), false, l);
            bool any = false;
            foreach (Component c in l) if (SendTo((MonoBehaviour)c, methodName, value, hasValue)) any = true;
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        // ---- component searches ----
        static bool Searchable(GameObject go, bool includeInactive)
        {
            return !go.m_Destroyed && (includeInactive || go.ActiveChain());
        }
        internal static object FindInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!Searchable(go, includeInactive)) return null;
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            foreach (Transform k in go.m_Transform.m_Children)
            {
                object r = FindInChildren(k.m_GameObject, type, includeInactive);
                if (r != null) return r;
            }
            return null;
        }
        internal static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> into)
        {
            if (!Searchable(go, includeInactive)) return;
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) into.Add(c);
            foreach (Transform k in go.m_Transform.m_Children)
                CollectInChildren(k.m_GameObject, type, includeInactive, into);
        }
        internal static object FindInParent(GameObject go, Type type, bool includeInactive)
        {
            for (Transform t = go.m_Transform; t != null; t = t.m_Parent)
            {
                GameObject g = t.m_GameObject;
                if (!Searchable(g, includeInactive)) continue;
                foreach (Component c in g.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }
        internal static void CollectInParent(GameObject go, Type type, bool includeInactive, List<Component> into)
        {
            for (Transform t = go.m_Transform; t != null; t = t.m_Parent)
            {
                GameObject g = t.m_GameObject;
                if (!Searchable(g, includeInactive)) continue;
                foreach (Component c in g.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) into.Add(c);
            }
        }

        // ---- scene-wide finds (live objects of loaded scenes, creation order) ----
        internal static Object FindFirst(Type type, bool includeInactive)
        {
            int n = s_Live.Count;
            bool wantGo = type == typeof(GameObject) || type == typeof(Object);
            for (int i = 0; i < n; i++)
            {
                GameObject go = s_Live[i];
                if (!go.m_Registered || go.m_Destroyed) continue;
                if (!includeInactive && !go.ActiveChain()) continue;
                if (wantGo) return go;
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }
        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            List<Object> l = new List<Object>();
            int n = s_Live.Count;
            bool wantGo = type == typeof(GameObject) || type == typeof(Object);
            for (int i = 0; i < n; i++)
            {
                GameObject go = s_Live[i];
                if (!go.m_Registered || go.m_Destroyed) continue;
                if (!includeInactive && !go.ActiveChain()) continue;
                if (wantGo) { l.Add(go); continue; }
                foreach (Component c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) l.Add(c);
            }
            return l;
        }
        internal static GameObject FindGameObject(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in s_Live)
                    if (go.m_Registered && !go.m_Destroyed && go.m_Name == name && go.ActiveChain()) return go;
                return null;
            }
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in s_Live)
            {
                if (!go.m_Registered || go.m_Destroyed || go.m_Name != parts[0]) continue;
                if (rooted && go.m_Transform.m_Parent != null) continue;
                Transform t = go.m_Transform;
                for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
                if (t != null && t.m_GameObject.ActiveChain()) return t.m_GameObject;
            }
            return null;
        }
        internal static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in s_Live)
                if (go.m_Registered && !go.m_Destroyed && go.tag == tag && go.ActiveChain()) return go;
            return null;
        }
        internal static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> l = new List<GameObject>();
            foreach (GameObject go in s_Live)
                if (go.m_Registered && !go.m_Destroyed && go.tag == tag && go.ActiveChain()) l.Add(go);
            return l.ToArray();
        }
        internal static List<GameObject> RootsOf(SceneRecord scene)
        {
            List<GameObject> l = new List<GameObject>();
            foreach (GameObject go in s_Live)
                if (go.m_Registered && !go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene == scene) l.Add(go);
            return l;
        }
    }
}
