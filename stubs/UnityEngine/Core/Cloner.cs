// Stand-in for the engine's Instantiate: deep clone of a GameObject tree with all components and
// their field values (reflection over instance fields of the class and its bases), references into the
// cloned tree remapped to the clones (also inside arrays and lists), other references shared, then
// Awake/OnEnable on the clone's active components before returning.
// Field rule: stand-in (engine) components copy all their fields; game components copy all fields when
// the source never ran Awake (prefab/asset side or never-activated template, i.e. only what a builder
// set), otherwise only the fields the engine would serialize (public or [SerializeField], not
// [NonSerialized], not readonly). Delegates are never copied onto a component (the clone keeps its
// constructor value). Plain [Serializable] class values (and stand-in class values) are deep-copied.
// A UnityEvent keeps only its persistent listeners; one whose target is an object or component of the
// cloned tree calls the clone's matching one (runtime AddListener listeners are not copied).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        static readonly Assembly s_StubAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        sealed class Ctx
        {
            public readonly Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            public readonly List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
        }

        internal static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if ((object)original == null || !original.IsAlive())
                throw new ArgumentException("The Object you want to instantiate is null.");
            if ((object)parent != null && parent.m_Destroyed) parent = null;
            Component srcComp = original as Component;
            GameObject srcGo = (object)srcComp != null ? srcComp.m_GameObject : original as GameObject;
            if ((object)srcGo == null)
            {
                Object o = original.CloneAsset();
                o.m_Name = original.name + "(Clone)";
                return o;
            }

            Ctx ctx = new Ctx();
            GameObject dst = CloneTree(srcGo, ctx);
            dst.m_Name = srcGo.m_Name + "(Clone)";
            foreach (KeyValuePair<Component, Component> p in ctx.pairs) CopyComponent(p.Key, p.Value, ctx);

            // placement: world pose of the original unless a parent keeps local values
            Transform st = srcGo.m_Transform, dt = dst.m_Transform;
            Vector3 srcWorldPos = st.position;
            Quaternion srcWorldRot = st.rotation;
            Vector3 srcLossy = st.lossyScale;
            bool asset = Runtime.s_AssetBuildDepth > 0 || ((object)parent != null && parent.root.m_GameObject.m_IsAsset);
            SceneRecord scene = asset ? null : ((object)parent != null ? (parent.root.m_GameObject.m_Scene ?? Runtime.ActiveScene) : Runtime.ActiveScene);
            MarkTree(dst, asset, scene);
            if ((object)parent != null)
            {
                dt.m_Parent = parent;
                parent.m_Children.Add(dt);
            }
            if (hasPose)
            {
                dt.position = pos;
                dt.rotation = rot;
            }
            else if ((object)parent == null || instantiateInWorldSpace)
            {
                dt.position = srcWorldPos;
                dt.rotation = srcWorldRot;
                if ((object)parent == null) dt.m_LocalScale = srcLossy;
                else
                {
                    Vector3 ps = parent.lossyScale;
                    dt.m_LocalScale = new Vector3(ps.x != 0f ? srcLossy.x / ps.x : 0f, ps.y != 0f ? srcLossy.y / ps.y : 0f, ps.z != 0f ? srcLossy.z / ps.z : 0f);
                }
            }
            if (!asset && dst.IsLiveActive()) Runtime.Activate(dst);
            if ((object)srcComp != null)
            {
                object c;
                return ctx.map.TryGetValue(srcComp, out c) ? (Object)c : null;
            }
            return dst;
        }

        static void MarkTree(GameObject go, bool asset, SceneRecord scene)
        {
            go.m_IsAsset = asset;
            go.m_Scene = scene;
            if (!asset) Runtime.Register(go);
            foreach (Transform k in go.m_Transform.m_Children) MarkTree(k.m_GameObject, asset, scene);
        }

        static GameObject CloneTree(GameObject src, Ctx ctx)
        {
            GameObject dst = new GameObject(src.m_Name, src.m_Transform.GetType(), true);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.isStatic = src.isStatic;
            dst.hideFlags = src.hideFlags;
            ctx.map[src] = dst;
            ctx.map[src.m_Transform] = dst.m_Transform;
            src.m_Transform.CopyLocalsTo(dst.m_Transform);
            foreach (Component c in src.m_Components)
            {
                if (c.m_Destroyed || c is Transform) continue;
                Component nc = Runtime.CreateComponent(c.GetType(), dst);
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                ctx.map[c] = nc;
                ctx.pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform k in src.m_Transform.m_Children)
            {
                if (k.m_GameObject.m_Destroyed) continue;
                GameObject kd = CloneTree(k.m_GameObject, ctx);
                kd.m_Transform.m_Parent = dst.m_Transform;
                dst.m_Transform.m_Children.Add(kd.m_Transform);
            }
            return dst;
        }

        static FieldInfo[] FieldsOf(Type t)
        {
            FieldInfo[] r;
            if (s_Fields.TryGetValue(t, out r)) return r;
            List<FieldInfo> l = new List<FieldInfo>();
            for (Type k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component) && k != typeof(Object) && k != typeof(object); k = k.BaseType)
                l.AddRange(k.GetFields(kFields));
            r = l.ToArray();
            s_Fields[t] = r;
            return r;
        }

        static bool ShouldCopy(FieldInfo f, bool copyAll)
        {
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.DeclaringType.Assembly == s_StubAssembly) return true;
            if (copyAll) return true;
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static void CopyComponent(Component src, Component dst, Ctx ctx)
        {
            MonoBehaviour mb = src as MonoBehaviour;
            bool copyAll = mb == null || !mb.m_Awoken || src.m_GameObject.m_IsAsset;
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                if (!ShouldCopy(f, copyAll)) continue;
                object v = f.GetValue(src);
                try { f.SetValue(dst, CopyValue(v, ctx, 0)); }
                catch (FieldAccessException) { }
            }
        }

        static bool DeepCopyable(Type t)
        {
            if (t.Assembly == s_StubAssembly) return true;
            if (!t.IsSerializable) return false;
            string ns = t.Namespace ?? "";
            return !(ns == "System" || ns.StartsWith("System.") || ns.StartsWith("Microsoft.") || ns.StartsWith("Newtonsoft."));
        }

        static Delegate Retarget(Delegate d, Ctx ctx)
        {
            object clone;
            Object target = d.Target as Object;
            if ((object)target == null || !ctx.map.TryGetValue(target, out clone)) return d;
            return Delegate.CreateDelegate(d.GetType(), clone, d.Method);
        }

        static object CopyValue(object v, Ctx ctx, int depth)
        {
            if (v == null) return null;
            Object uo = v as Object;
            if ((object)uo != null)
            {
                object m;
                return ctx.map.TryGetValue(uo, out m) ? m : v;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsValueType || v is string || v is Delegate || v is Type) return v;
            object seen;
            // Within one clone, a plain class object reached through several fields maps to a
            // single shared copy. Unity serializes such values inline, without
            // [SerializeReference], so each field of the clone gets its own separate copy.
            if (ctx.map.TryGetValue(v, out seen)) return seen;
            UnityEngine.Events.IPersistentListeners listeners = v as UnityEngine.Events.IPersistentListeners;
            if (listeners != null) return ctx.map[v] = listeners.CopyPersistent(d => Retarget(d, ctx));
            // Past ten levels of nesting, the stub shares the original object. Unity's serializer
            // instead stops at its depth limit of 10 and does not store anything deeper.
            if (depth > 10) return v;

            Array arr = v as Array;
            if (arr != null)
            {
                // The stub gives multi-dimensional arrays a shallow clone, whereas Unity does not
                // serialize multi-dimensional arrays at all.
                if (arr.Rank != 1) return arr.Clone();
                Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
                ctx.map[v] = na;
                Type et = t.GetElementType();
                if (et.IsPrimitive || et.IsEnum || (et.IsValueType && et.Assembly == s_StubAssembly)) Array.Copy(arr, na, arr.Length);
                else for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), ctx, depth + 1), i);
                return na;
            }
            if (t.IsGenericType)
            {
                Type g = t.GetGenericTypeDefinition();
                if (g == typeof(List<>))
                {
                    IList src = (IList)v;
                    IList nl = (IList)Activator.CreateInstance(t, src.Count);
                    ctx.map[v] = nl;
                    foreach (object e in src) nl.Add(CopyValue(e, ctx, depth + 1));
                    return nl;
                }
                // Collections such as Dictionary, HashSet, Queue and Stack are copied here through
                // their copy constructors, with their elements shared rather than remapped. Unity
                // does not serialize these collection types.
                if (g.Namespace == "System.Collections.Generic")
                {
                    try
                    {
                        object copy;
                        if (g == typeof(Stack<>))
                        {
                            // a Stack copied through its enumerator comes out reversed; copy twice
                            object tmp = Activator.CreateInstance(t, v);
                            copy = Activator.CreateInstance(t, tmp);
                        }
                        else copy = Activator.CreateInstance(t, v);
                        ctx.map[v] = copy;
                        return copy;
                    }
                    catch (Exception) { return v; }
                }
            }
            // The loop below copies every instance field of the class, including private and
            // [NonSerialized] ones. Unity copies only the serializable fields of a [Serializable]
            // class.
            if (DeepCopyable(t) && !(v is IEnumerable && t.Assembly != s_StubAssembly && !t.IsSerializable))
            {
                object clone = RuntimeHelpers.GetUninitializedObject(t);
                ctx.map[v] = clone;
                for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
                {
                    foreach (FieldInfo f in k.GetFields(kFields))
                    {
                        object fv = f.GetValue(v);
                        try { f.SetValue(clone, fv is Delegate ? fv : CopyValue(fv, ctx, depth + 1)); }
                        catch (FieldAccessException) { }
                    }
                }
                return clone;
            }
            return v;
        }
    }
}
