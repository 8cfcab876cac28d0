// Stand-in for UnityEngine.Object: identity with a destroyed flag ("fake null": a destroyed object
// compares == null, Equals(null) is true, implicit bool is false), deferred Destroy, DestroyImmediate,
// Instantiate (deep clone of a GameObject tree with reference remap, see StandIn/Cloner), Find*,
// DontDestroyOnLoad. Written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Every Object takes an instance ID from Runtime when it is constructed, and that ID also
    /// serves as its hash code. CompareBaseObjects underlies ==, !=, the bool conversion and
    /// Equals, treating a null side as equal to any object whose IsAlive is false. Destroy with a
    /// positive delay goes to Runtime.DestroyDelayed and otherwise to DestroyDeferred, while
    /// DestroyImmediate goes straight to DestroyNow. The find methods ask Runtime and copy the
    /// returned list into an array of the requested type.
    /// </summary>
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Object
    {
        internal int m_InstanceID;
        internal string m_Name;
        internal bool m_Destroyed;
        internal bool m_DestroyPending;

        public Object()
        {
            m_InstanceID = Runtime.NextInstanceId();
        }

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get { return GetNameInternal(); }
            set { SetNameInternal(value); }
        }
        internal virtual string GetNameInternal() { return m_Name ?? ""; }
        internal virtual void SetNameInternal(string value) { m_Name = value; }

        public int GetInstanceID() { return m_InstanceID; }

        // Whether the engine-side object still exists (false once destroyed).
        internal virtual bool IsAlive() { return !m_Destroyed; }

        internal void ThrowIfDestroyed()
        {
            if (m_Destroyed)
                throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
        }

        static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lnull = (object)lhs == null;
            bool rnull = (object)rhs == null;
            if (lnull && rnull) return true;
            if (rnull) return !lhs.IsAlive();
            if (lnull) return !rhs.IsAlive();
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
        public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
        public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }

        public override bool Equals(object other)
        {
            Object rhs = other as Object;
            if ((object)rhs == null && other != null) return false;
            return CompareBaseObjects(this, rhs);
        }
        public override int GetHashCode() { return m_InstanceID; }
        public override string ToString()
        {
            if (!IsAlive()) return "null";
            return name + " (" + GetType().FullName + ")";
        }

        // ---- destruction ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            if (t > 0f) Runtime.DestroyDelayed(obj, t);
            else Runtime.DestroyDeferred(obj);
        }
        public static void DestroyImmediate(Object obj) { Runtime.DestroyNow(obj); }
        /// <summary>
        /// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Runtime.DestroyNow(obj); }
        public static void DestroyObject(Object obj) { Destroy(obj); }

        public static void DontDestroyOnLoad(Object target) { Runtime.DontDestroyOnLoad(target); }

        // ---- instantiation ----
        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, false, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, false, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Instantiate(original, parent, worldPositionStays, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, null, false, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false, true, position, rotation); }

        // Clone of a non-GameObject asset (Material, Mesh, Sprite, ...); subclasses may deepen it.
        internal virtual Object CloneAsset()
        {
            Object o = (Object)MemberwiseClone();
            o.m_InstanceID = Runtime.NextInstanceId();
            o.m_Destroyed = false;
            o.m_DestroyPending = false;
            return o;
        }

        // ---- finding ----
        public static T FindObjectOfType<T>() where T : Object { return (T)Runtime.FindFirst(typeof(T), false); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)Runtime.FindFirst(typeof(T), includeInactive); }
        public static Object FindObjectOfType(Type type) { return Runtime.FindFirst(type, false); }
        public static Object FindObjectOfType(Type type, bool includeInactive) { return Runtime.FindFirst(type, includeInactive); }
        public static T FindFirstObjectByType<T>() where T : Object { return (T)Runtime.FindFirst(typeof(T), false); }
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object { return (T)Runtime.FindFirst(typeof(T), findObjectsInactive == FindObjectsInactive.Include); }
        public static T FindAnyObjectByType<T>() where T : Object { return (T)Runtime.FindFirst(typeof(T), false); }
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object { return (T)Runtime.FindFirst(typeof(T), findObjectsInactive == FindObjectsInactive.Include); }

        public static T[] FindObjectsOfType<T>() where T : Object { return Cast<T>(Runtime.FindAll(typeof(T), false)); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return Cast<T>(Runtime.FindAll(typeof(T), includeInactive)); }
        // As in the engine, the array's element type is the type asked for (so `as Camera[]` works).
        public static Object[] FindObjectsOfType(Type type) { return Typed(type, Runtime.FindAll(type, false)); }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) { return Typed(type, Runtime.FindAll(type, includeInactive)); }
        /// <summary>
        /// The sort mode is ignored here, and results keep Runtime's order; Unity sorts by instance
        /// ID when InstanceID is given.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object { return Cast<T>(Runtime.FindAll(typeof(T), false)); }
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object { return Cast<T>(Runtime.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include)); }
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) { return Runtime.FindAll(type, false).ToArray(); }
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) { return Runtime.FindAll(type, findObjectsInactive == FindObjectsInactive.Include).ToArray(); }

        static Object[] Typed(Type type, List<Object> l)
        {
            Object[] r = typeof(Object).IsAssignableFrom(type) ? (Object[])Array.CreateInstance(type, l.Count) : new Object[l.Count];
            l.CopyTo(r);
            return r;
        }

        static T[] Cast<T>(List<Object> l) where T : Object
        {
            T[] r = new T[l.Count];
            for (int i = 0; i < r.Length; i++) r[i] = (T)l[i];
            return r;
        }
    }
}
