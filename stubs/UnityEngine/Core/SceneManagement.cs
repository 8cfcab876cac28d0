// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) and
// UnityEngine.AsyncOperation. Scenes are code-built: the start program registers a builder per name
// with UnityEngine.StandIn.PlayerLoop.RegisterScene; loading runs it (see StandIn.cs).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal Action m_OnActivate;
        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_IsDone ? 1f : 0.9f; } }
        public int priority { get; set; }
        /// <summary>
        /// In this stub allowSceneActivation is only stored: Complete never checks it, whereas in
        /// Unity false holds the load at 0.9 progress until it is set to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            if (completed != null) completed(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        public int handle { get { return m_Handle; } }
        SceneRecord rec { get { return Runtime.SceneByHandle(m_Handle); } }
        public string name { get { SceneRecord r = rec; return r != null ? r.name : null; } }
        public string path { get { SceneRecord r = rec; return r != null ? r.path : null; } }
        public int buildIndex { get { SceneRecord r = rec; return r != null ? r.buildIndex : -1; } }
        public bool isLoaded { get { SceneRecord r = rec; return r != null && r.isLoaded; } }
        public bool IsValid() { return rec != null; }
        public int rootCount { get { SceneRecord r = rec; return r != null ? Runtime.RootsOf(r).Count : 0; } }
        public GameObject[] GetRootGameObjects()
        {
            SceneRecord r = rec;
            return r != null ? Runtime.RootsOf(r).ToArray() : new GameObject[0];
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// In this stub sceneCount always returns 1, even after additive loads, whereas Unity
        /// returns the number of currently loaded scenes.
        /// </summary>
        public static int sceneCount { get { return 1; } }
        public static int sceneCountInBuildSettings { get { return PlayerLoop.SceneCount; } }

        public static Scene GetActiveScene() { return new Scene(Runtime.ActiveScene.handle); }
        /// <summary>
        /// In this stub the index is ignored and the active scene is always returned, unlike Unity,
        /// which returns the scene at that index and throws for an out-of-range one.
        /// </summary>
        public static Scene GetSceneAt(int index) { return GetActiveScene(); }

        public static void LoadScene(string sceneName) { PlayerLoop.RequestLoad(sceneName, -1, LoadSceneMode.Single, null); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { PlayerLoop.RequestLoad(sceneName, -1, mode, null); }
        public static void LoadScene(int sceneBuildIndex) { PlayerLoop.RequestLoad(null, sceneBuildIndex, LoadSceneMode.Single, null); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { PlayerLoop.RequestLoad(null, sceneBuildIndex, mode, null); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            if (!PlayerLoop.RequestLoad(sceneName, -1, mode, op)) return null;
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            if (!PlayerLoop.RequestLoad(null, sceneBuildIndex, mode, op)) return null;
            return op;
        }

        internal static void RaiseLoaded(Scene s, LoadSceneMode mode)
        {
            Action<Scene, LoadSceneMode> h = sceneLoaded;
            if (h == null) return;
            foreach (Delegate d in h.GetInvocationList())
            {
                try { ((Action<Scene, LoadSceneMode>)d)(s, mode); }
                catch (Exception e) { Runtime.Report(e); }
            }
        }
        internal static void RaiseUnloaded(Scene s)
        {
            Action<Scene> h = sceneUnloaded;
            if (h == null) return;
            try { h(s); } catch (Exception e) { Runtime.Report(e); }
        }
        internal static void RaiseActiveChanged(Scene a, Scene b)
        {
            Action<Scene, Scene> h = activeSceneChanged;
            if (h == null) return;
            try { h(a, b); } catch (Exception e) { Runtime.Report(e); }
        }
    }
}
