// Stand-in for UnityEngine.Resources: a path → factory registry filled by the start program
// (UnityEngine.StandIn.PlayerLoop.RegisterResource); each resource is built once, lazily, on the asset
// side (not in any scene, no Awake/Start) and cached. Unknown paths give null, as in the engine.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        static Object Convert(Object o, Type type)
        {
            if ((object)o == null || type == null || type.IsInstanceOfType(o)) return o;
            GameObject go = o as GameObject;
            if ((object)go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        public static Object Load(string path) { return PlayerLoop.GetResource(path); }
        public static Object Load(string path, Type systemTypeInstance) { return Convert(PlayerLoop.GetResource(path), systemTypeInstance); }
        public static T Load<T>(string path) where T : Object { return (T)Convert(PlayerLoop.GetResource(path), typeof(T)); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> l = new List<Object>();
            foreach (Object o in PlayerLoop.GetResourcesUnder(path))
            {
                Object c = Convert(o, systemTypeInstance);
                if ((object)c != null) l.Add(c);
            }
            return l.ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> l = new List<T>();
            foreach (Object o in PlayerLoop.GetResourcesUnder(path))
            {
                T c = (T)Convert(o, typeof(T));
                if ((object)c != null) l.Add(c);
            }
            return l.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Complete(); return op; }
    }
}

namespace UnityEngine
{
    // Stand-in for UnityEngine.AssetBundle: bundles cannot be read headless; LoadFromFile gives null
    // (as for a missing file, which the game treats as normal).
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) { return null; }
        public static AssetBundle LoadFromFile(string path, uint crc) { return null; }
        public Object LoadAsset(string name) { return null; }
        public Object LoadAsset(string name, System.Type type) { return null; }
        public T LoadAsset<T>(string name) where T : Object { return null; }
        public void Unload(bool unloadAllLoadedObjects) { m_Destroyed = true; }
    }
}
