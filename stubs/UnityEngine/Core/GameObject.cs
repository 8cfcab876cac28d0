// Stand-in for UnityEngine.GameObject: component list, active state driving Awake/OnEnable/OnDisable,
// GetComponent* with class or interface types, AddComponent running Awake/OnEnable at once, scene
// membership, layer/tag, SendMessage. Lifecycle machinery lives in StandIn/Runtime.cs.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Builds each object with its Transform first (a Transform-derived type in the list takes its
    /// place), places it through Runtime, then adds the other requested components. SetActive
    /// compares the live active state before and after the change and calls Runtime.Activate or
    /// Deactivate only when it flips. Plain component lookups scan m_Components and skip destroyed
    /// entries, while child, parent, message and find calls go through Runtime.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;          // prefab / resource side: no lifecycle, not in any scene
        internal SceneRecord m_Scene;     // null for assets
        internal bool m_Registered;       // in Runtime's live list
        int m_Layer;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            m_Name = name;
            Type tt = typeof(Transform);
            if (components != null)
                foreach (Type t in components)
                    if (t != null && typeof(Transform).IsAssignableFrom(t)) tt = t;
            m_Transform = (Transform)Runtime.CreateComponent(tt, this);
            Runtime.PlaceNewObject(this);
            if (components != null)
                foreach (Type t in components)
                    if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // Raw constructor for the cloner: no registration.
        internal GameObject(string name, Type transformType, bool raw)
        {
            m_Name = name;
            m_Transform = (Transform)Runtime.CreateComponent(transformType, this);
        }

        public Transform transform { get { ThrowIfDestroyed(); return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get { return m_Layer; } set { m_Layer = value; } }
        /// <summary>
        /// Any string is stored here, and null becomes "Untagged"; Unity instead rejects a tag that
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
        public bool CompareTag(string tag) { return m_Tag == tag; }
        public bool isStatic { get; set; }

        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return !m_IsAsset && !m_Destroyed && ActiveChain(); } }
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        // activeSelf of this object and all parents (ignores asset/live).
        internal bool ActiveChain()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (!t.m_GameObject.m_ActiveSelf) return false;
            return true;
        }
        internal bool IsLiveActive() { return !m_IsAsset && !m_Destroyed && ActiveChain(); }

        public void SetActive(bool value)
        {
            ThrowIfDestroyed();
            if (m_ActiveSelf == value) return;
            bool was = IsLiveActive();
            m_ActiveSelf = value;
            bool now = IsLiveActive();
            if (!was && now) Runtime.Activate(this);
            else if (was && !now) Runtime.Deactivate(this);
        }

        public Scene scene
        {
            get
            {
                GameObject root = m_Transform != null ? m_Transform.root.m_GameObject : this;
                return root.m_Scene != null ? new Scene(root.m_Scene.handle) : new Scene(0);
            }
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            ThrowIfDestroyed();
            return Runtime.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (c.GetType().Name == type && !c.m_Destroyed) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return (object)component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> l = new List<T>();
            GetComponents(l);
            return l.ToArray();
        }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) results.Add(t);
        }
        public Component[] GetComponents(Type type)
        {
            List<Component> l = new List<Component>();
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) l.Add(c);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            object r = Runtime.FindInChildren(this, typeof(T), includeInactive);
            return r == null ? default(T) : (T)r;
        }
        public Component GetComponentInChildren(Type type) { return (Component)Runtime.FindInChildren(this, type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return (Component)Runtime.FindInChildren(this, type, includeInactive); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> l = new List<T>();
            GetComponentsInChildren(includeInactive, l);
            return l.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            List<Component> l = new List<Component>();
            Runtime.CollectInChildren(this, typeof(T), includeInactive, l);
            foreach (Component c in l) results.Add((T)(object)c);
        }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> l = new List<Component>();
            Runtime.CollectInChildren(this, type, includeInactive, l);
            return l.ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            object r = Runtime.FindInParent(this, typeof(T), includeInactive);
            return r == null ? default(T) : (T)r;
        }
        public Component GetComponentInParent(Type type) { return (Component)Runtime.FindInParent(this, type, false); }
        public Component GetComponentInParent(Type type, bool includeInactive) { return (Component)Runtime.FindInParent(this, type, includeInactive); }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> l = new List<T>();
            GetComponentsInParent(includeInactive, l);
            return l.ToArray();
        }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            List<Component> l = new List<Component>();
            Runtime.CollectInParent(this, typeof(T), includeInactive, l);
            foreach (Component c in l) results.Add((T)(object)c);
        }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            List<Component> l = new List<Component>();
            Runtime.CollectInParent(this, type, includeInactive, l);
            return l.ToArray();
        }

        // ---- messages ----
        public void SendMessage(string methodName) { Runtime.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { Runtime.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Runtime.SendMessage(this, methodName, value, true, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { Runtime.SendMessage(this, methodName, null, false, options); }
        public void BroadcastMessage(string methodName) { Runtime.BroadcastMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { Runtime.BroadcastMessage(this, methodName, parameter, true, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Runtime.BroadcastMessage(this, methodName, parameter, true, options); }

        // ---- finding ----
        public static GameObject Find(string name) { return Runtime.FindGameObject(name); }
        public static GameObject FindWithTag(string tag) { return Runtime.FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return Runtime.FindGameObjectWithTag(tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Runtime.FindGameObjectsWithTag(tag); }
    }
}
