// The stand-in's own harness API (not part of Unity): the frame driver, the scene and resource
// registries the start program fills, and the input/random/screen controls tests use.
//
//   PlayerLoop.RegisterScene("mainMenu", () => { ...build objects... });
//   PlayerLoop.RegisterResource("Prefabs/Units/Ships/Knight", () => { var p = PlayerLoop.NewPrefab("Knight"); ...; return p; });
//   PlayerLoop.LoadFirstScene("mainMenu");
//   PlayerLoop.RunFrames(60);   // or Frame(dt), RunSeconds(s)
//
// One frame: Time advances (deltaTime = dt * timeScale, unscaledDeltaTime = dt), input state steps,
// pending Start()s, Hooks.BeforeUpdate (physics triggers, as Unity's physics step comes before Update),
// Update, coroutines (yield null / nested IEnumerator / Coroutine / WaitForSeconds /
// CustomYieldInstruction such as WaitForSecondsRealtime), Invoke timers, LateUpdate,
// Hooks.AfterLateUpdate (tweens; the hooks are implemented by the other stand-in files),
// WaitForEndOfFrame coroutines, deferred destroys, then a pending scene load.
//
// Scene builders: Awake/OnEnable run as objects get components (AddComponent on an active object).
// To wire fields first, as a scene file would, build under an inactive root and activate it at the
// end: var root = new GameObject("UI"); root.SetActive(false); ...AddComponent, set fields...;
// root.SetActive(true);   (Awake/OnEnable then run top-down; Start on the next frame).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    // Per-frame extension points for other stand-in files (each implements its partial in its own file).
    internal static partial class Hooks
    {
        static partial void stepPhysics();
        static partial void stepTweens();
        internal static void BeforeUpdate() { stepPhysics(); }
        internal static void AfterLateUpdate() { stepTweens(); }
    }

    public static class PlayerLoop
    {
        // ---- options and counters ----
        /// <summary>Rethrow exceptions from game callbacks instead of only logging them (engine behaviour: log and go on).</summary>
        public static bool rethrowExceptions;
        /// <summary>Suppress Debug.Log (plain) lines on standard output; warnings and errors still print.</summary>
        public static bool quietLog;
        public static int exceptionCount;
        public static Exception lastException;
        public static int logCount;
        public static int warningCount;
        public static int errorCount;
        /// <summary>Every Debug line (type, text), e.g. for tests.</summary>
        public static event Action<LogType, string> logged;
        /// <summary>Set by Application.Quit().</summary>
        public static bool quitRequested;
        public static int quitExitCode;
        public static bool inFrame { get { return s_InFrame; } }

        public static string applicationVersion { get { return Application.s_Version; } set { Application.s_Version = value ?? ""; } }
        public static bool isEditor { get { return Application.s_IsEditor; } set { Application.s_IsEditor = value; } }
        /// <summary>Root of persistentDataPath/dataPath/streamingAssetsPath (default: $DF_DATA_ROOT, else temp/df-standin).</summary>
        public static string dataRoot
        {
            get { return Application.Root; }
            set { Application.s_Root = value == null ? null : System.IO.Path.GetFullPath(value); }
        }

        internal static void CountLog(LogType type, string text)
        {
            switch (type)
            {
                case LogType.Log: logCount++; break;
                case LogType.Warning: warningCount++; break;
                default: errorCount++; break;
            }
            Action<LogType, string> h = logged;
            if (h != null) { try { h(type, text); } catch (Exception) { } }
        }

        // ---- frame driver ----
        static bool s_InFrame;

        public static void Frame() { Frame(1f / 60f); }
        public static void Frame(float dt)
        {
            if (s_InFrame) throw new InvalidOperationException("PlayerLoop.Frame called from inside a frame.");
            s_InFrame = true;
            try
            {
                Time.s_FrameCount++;
                Time.s_UnscaledDeltaTime = dt;
                Time.s_DeltaTime = dt * Time.s_TimeScale;
                Time.s_TimeD += Time.s_DeltaTime;
                Time.s_Time = (float)Time.s_TimeD;
                Time.s_UnscaledTime += dt;
                Time.s_Realtime += dt;
                Input.BeginFrame();

                RunStarts();
                try { Hooks.BeforeUpdate(); } catch (Exception e) { Runtime.Report(e); }
                RunUpdates(false);
                Runtime.RunCoroutines();
                Runtime.RunInvokes();
                RunUpdates(true);
                try { Hooks.AfterLateUpdate(); } catch (Exception e) { Runtime.Report(e); }
                Runtime.RunEndOfFrameCoroutines();
                Runtime.FlushDestroys();
                if (s_PendingLoad != null)
                {
                    PendingLoad p = s_PendingLoad;
                    s_PendingLoad = null;
                    LoadNow(p.entry, p.mode, p.op);
                }
                Runtime.Compact();
            }
            finally { s_InFrame = false; }
        }
        public static void RunFrames(int frames) { RunFrames(frames, 1f / 60f); }
        public static void RunFrames(int frames, float dt)
        {
            for (int i = 0; i < frames && !quitRequested; i++) Frame(dt);
        }
        /// <summary>Runs frames until the given unscaled time has passed.</summary>
        public static void RunSeconds(float seconds) { RunSeconds(seconds, 1f / 60f); }
        public static void RunSeconds(float seconds, float dt)
        {
            double end = Time.s_Realtime + seconds - dt * 0.5;
            while (Time.s_Realtime < end && !quitRequested) Frame(dt);
        }
        /// <summary>Runs frames until the condition holds (checked after each frame); false if maxFrames ran out.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames, float dt = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame(dt);
            }
            return condition();
        }

        static void RunStarts()
        {
            int guard = 0;
            while (Runtime.s_PendingStart.Count > 0 && guard++ < 100)
            {
                MonoBehaviour[] batch = Runtime.s_PendingStart.ToArray();
                Runtime.s_PendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_Live) continue;
                    mb.m_Started = true;
                    Runtime.CallStart(mb);
                }
            }
        }

        static void RunUpdates(bool late)
        {
            List<MonoBehaviour> l = Runtime.s_Behaviours;
            int n = l.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour mb = l[i];
                if (mb.m_Destroyed || !mb.m_Live || !mb.m_Started) continue;
                Action a = late ? mb.m_LateUpdate : mb.m_Update;
                if (a == null) continue;
                try { a(); } catch (Exception e) { Runtime.Report(e); }
            }
        }

        // ---- scenes ----
        sealed class SceneEntry
        {
            public string name;
            public int buildIndex;
            public Action build;
        }
        sealed class PendingLoad
        {
            public SceneEntry entry;
            public LoadSceneMode mode;
            public AsyncOperation op;
        }
        static readonly List<SceneEntry> s_SceneList = new List<SceneEntry>();
        static readonly Dictionary<string, SceneEntry> s_SceneByKey = new Dictionary<string, SceneEntry>(StringComparer.OrdinalIgnoreCase);
        static PendingLoad s_PendingLoad;

        internal static int SceneCount { get { return s_SceneList.Count; } }

        static string SceneKey(string name)
        {
            string n = name.Replace('\\', '/').Trim();
            if (n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) n = n.Substring(0, n.Length - 6);
            int i = n.LastIndexOf('/');
            return i >= 0 ? n.Substring(i + 1) : n;
        }

        /// <summary>Registers a scene builder under a name (a path such as "Scenes/credits" is matched by its last part, case-insensitively). Build order = registration order.</summary>
        public static void RegisterScene(string name, Action build)
        {
            string key = SceneKey(name);
            SceneEntry e;
            if (s_SceneByKey.TryGetValue(key, out e)) { e.build = build; return; }
            e = new SceneEntry { name = name, buildIndex = s_SceneList.Count, build = build };
            s_SceneList.Add(e);
            s_SceneByKey[key] = e;
        }

        /// <summary>Loads a registered scene at once (Single mode). Start()s run on the next Frame.</summary>
        public static void LoadFirstScene(string name)
        {
            SceneEntry e;
            if (name == null || !s_SceneByKey.TryGetValue(SceneKey(name), out e))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            LoadNow(e, LoadSceneMode.Single, null);
        }

        internal static bool RequestLoad(string name, int buildIndex, LoadSceneMode mode, AsyncOperation op)
        {
            SceneEntry e = null;
            if (name != null) s_SceneByKey.TryGetValue(SceneKey(name), out e);
            else if (buildIndex >= 0 && buildIndex < s_SceneList.Count) e = s_SceneList[buildIndex];
            if (e == null)
            {
                if (name != null)
                    Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
                else
                    Debug.LogError("Cannot load scene: Invalid scene name (empty string) and invalid build index " + buildIndex);
                return false;
            }
            if (s_InFrame || s_Loading) s_PendingLoad = new PendingLoad { entry = e, mode = mode, op = op };
            else LoadNow(e, mode, op);
            return true;
        }

        static bool s_Loading;

        // Loads now; a load asked for during the build or sceneLoaded follows once this one is done
        // (at the end of the frame when inside a frame).
        static void LoadNow(SceneEntry e, LoadSceneMode mode, AsyncOperation op)
        {
            s_Loading = true;
            try { LoadOne(e, mode, op); }
            finally { s_Loading = false; }
            if (!s_InFrame && s_PendingLoad != null)
            {
                PendingLoad p = s_PendingLoad;
                s_PendingLoad = null;
                LoadNow(p.entry, p.mode, p.op);
            }
        }

        static void LoadOne(SceneEntry e, LoadSceneMode mode, AsyncOperation op)
        {
            SceneRecord old = Runtime.s_ActiveScene;
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Runtime.s_Live.ToArray())
                {
                    if (!go.m_Registered || go.m_Destroyed || go.m_Transform.m_Parent != null) continue;
                    if (go.m_Scene == Runtime.s_DontDestroyScene && go.m_Scene != null) continue;
                    Runtime.DestroyNow(go);
                }
                if (old != null)
                {
                    old.isLoaded = false;
                    SceneManager.RaiseUnloaded(new Scene(old.handle));
                }
            }
            string path = "Assets/" + e.name.Replace('\\', '/') + (e.name.EndsWith(".unity", StringComparison.OrdinalIgnoreCase) ? "" : ".unity");
            SceneRecord rec = Runtime.NewSceneRecord(SceneKey(e.name), path, e.buildIndex);
            SceneRecord keep = Runtime.s_ActiveScene;
            Runtime.s_ActiveScene = rec;
            Time.s_LevelLoadTime = Time.s_Time;
            try { if (e.build != null) e.build(); }
            catch (Exception ex) { Runtime.Report(ex); }
            if (mode == LoadSceneMode.Additive && keep != null) Runtime.s_ActiveScene = keep;
            else if (old != null) SceneManager.RaiseActiveChanged(new Scene(old.handle), new Scene(rec.handle));
            SceneManager.RaiseLoaded(new Scene(rec.handle), mode);
            if (op != null) op.Complete();
        }

        // ---- resources / prefabs ----
        static readonly Dictionary<string, Func<Object>> s_Factories = new Dictionary<string, Func<Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> s_Built = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly List<string> s_ResourceOrder = new List<string>();

        static string ResKey(string path)
        {
            if (path == null) return null;
            string p = path.Replace('\\', '/').Trim().Trim('/');
            return p;
        }

        /// <summary>Registers a resource (Resources.Load path, without extension). Built once, lazily, on the asset side.</summary>
        public static void RegisterResource(string path, Func<Object> factory)
        {
            string k = ResKey(path);
            if (!s_Factories.ContainsKey(k)) s_ResourceOrder.Add(k);
            s_Factories[k] = factory;
            s_Built.Remove(k);
        }
        public static bool HasResource(string path) { return path != null && s_Factories.ContainsKey(ResKey(path)); }

        /// <summary>A new prefab-side GameObject: in no scene, never updated, no Awake/Start, kept across scene loads.
        /// Children parented under it and components added to it stay asset-side. Instantiate makes live copies.</summary>
        public static GameObject NewPrefab(string name)
        {
            Runtime.s_AssetBuildDepth++;
            try { return new GameObject(name); }
            finally { Runtime.s_AssetBuildDepth--; }
        }

        /// <summary>Runs a builder with every GameObject it creates placed on the asset side.</summary>
        public static T BuildAsset<T>(Func<T> build)
        {
            Runtime.s_AssetBuildDepth++;
            try { return build(); }
            finally { Runtime.s_AssetBuildDepth--; }
        }

        internal static Object GetResource(string path)
        {
            string k = ResKey(path);
            if (k == null) return null;
            Object o;
            if (s_Built.TryGetValue(k, out o) && (object)o != null && !o.m_Destroyed) return o;
            Func<Object> f;
            if (!s_Factories.TryGetValue(k, out f) || f == null) return null;
            Runtime.s_AssetBuildDepth++;
            try { o = f(); }
            catch (Exception e) { Runtime.Report(e); o = null; }
            finally { Runtime.s_AssetBuildDepth--; }
            GameObject go = o as GameObject;
            if ((object)go != null && !go.m_IsAsset)
            {
                if (go.m_Transform.m_Parent != null) Runtime.SetParent(go.m_Transform, null, true);
                Runtime.MakeAsset(go);
            }
            if ((object)o != null && (object)go == null && o is Component)
            {
                GameObject cg = ((Component)o).m_GameObject;
                if ((object)cg != null && !cg.m_IsAsset) Runtime.MakeAsset(cg.m_Transform.root.m_GameObject);
            }
            s_Built[k] = o;
            return o;
        }

        internal static List<Object> GetResourcesUnder(string folder)
        {
            string f = ResKey(folder) ?? "";
            List<Object> l = new List<Object>();
            foreach (string k in s_ResourceOrder.ToArray())
            {
                if (f.Length > 0 && !(k.StartsWith(f + "/", StringComparison.OrdinalIgnoreCase))) continue;
                Object o = GetResource(k);
                if ((object)o != null) l.Add(o);
            }
            return l;
        }

        // ---- input ----
        /// <summary>Key goes down at the next frame, is held that frame and goes up the frame after.</summary>
        public static void PressKey(KeyCode key) { Input.s_PressQueue.Add(new KeyValuePair<KeyCode, bool>(key, false)); }
        /// <summary>Key goes down at the next frame and stays held until ReleaseKey.</summary>
        public static void HoldKey(KeyCode key) { Input.s_PressQueue.Add(new KeyValuePair<KeyCode, bool>(key, true)); }
        /// <summary>Key goes up at the next frame.</summary>
        public static void ReleaseKey(KeyCode key) { Input.s_ReleaseQueue.Add(key); }
        public static void PressMouseButton(int button) { PressKey(KeyCode.Mouse0 + button); }
        public static void HoldMouseButton(int button) { HoldKey(KeyCode.Mouse0 + button); }
        public static void ReleaseMouseButton(int button) { ReleaseKey(KeyCode.Mouse0 + button); }
        public static void SetMousePosition(Vector3 position) { Input.s_MousePosition = position; }
        public static void SetMouseScrollDelta(Vector2 delta) { Input.s_MouseScrollDelta = delta; }
        /// <summary>Sets an axis value ("Mouse X", "Mouse Y", "Mouse ScrollWheel", ...); it stays until set again.</summary>
        public static void SetAxis(string axisName, float value) { Input.s_Axes[axisName] = value; }
        /// <summary>Text that Input.inputString returns during the next frame.</summary>
        public static void TypeText(string text) { Input.s_TypedQueue += text; }

        // ---- random, screen ----
        public static void SeedRandom(int seed) { Random.Seed(seed); }
        public static void SetScreenSize(int width, int height) { Screen.s_Width = width; Screen.s_Height = height; }

        // ---- reset (tests) ----
        /// <summary>Destroys every live object (also DontDestroyOnLoad ones) at once, drops pending work and the built resources, and optionally resets time.</summary>
        public static void ResetWorld(bool resetTime = true)
        {
            foreach (GameObject go in Runtime.s_Live.ToArray())
                if (go.m_Registered && !go.m_Destroyed && go.m_Transform.m_Parent == null) Runtime.DestroyNow(go);
            Runtime.FlushDestroys();
            Runtime.s_PendingDestroy.Clear();
            Runtime.s_DelayedDestroy.Clear();
            Runtime.s_PendingStart.Clear();
            foreach (Coroutine c in Runtime.s_Coroutines) c.done = true;
            foreach (InvokeRecord r in Runtime.s_Invokes) r.cancelled = true;
            Runtime.s_Waiters.Clear();
            Runtime.Compact();
            foreach (Object o in s_Built.Values)
            {
                GameObject g = o as GameObject;
                if ((object)g != null) Runtime.MarkAssetDestroyed(g);
                else if ((object)o != null) o.m_Destroyed = true;
            }
            s_Built.Clear();
            s_PendingLoad = null;
            Runtime.s_ActiveScene = null;
            quitRequested = false;
            if (resetTime)
            {
                Time.s_Time = 0f; Time.s_TimeD = 0; Time.s_DeltaTime = 0f; Time.s_UnscaledTime = 0f; Time.s_UnscaledDeltaTime = 0f;
                Time.s_Realtime = 0; Time.s_FrameCount = 0; Time.s_TimeScale = 1f; Time.s_LevelLoadTime = 0f;
            }
        }
    }
}
