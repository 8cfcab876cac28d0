using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Common
{
    /// <summary>
    /// Pool of instances of Resources prefabs, keyed by resource path. get reuses an instance that
    /// was handed back through deactivate, or instantiates the prefab; every instance it returns is
    /// active and has had poolActivate called on its IPoolable components.
    /// </summary>
    public class ObjectPool : Service<ObjectPool>
    {
        // Instances handed back and ready for reuse, by resource path.
        private Dictionary<string, Stack<GameObject>> available = new Dictionary<string, Stack<GameObject>>();

        // Every instance this pool made, with the path it was made from.
        private Dictionary<GameObject, string> pathOf = new Dictionary<GameObject, string>();

        // Paths already reported as missing, so the log names each one once.
        private HashSet<string> missingReported = new HashSet<string>();

        public GameObject get(string resourcePath, Vector3 position, Quaternion rotation)
        {
            GameObject instance = null;

            Stack<GameObject> stack;
            if (resourcePath != null && available.TryGetValue(resourcePath, out stack))
            {
                while (stack.Count > 0 && instance == null)
                {
                    GameObject candidate = stack.Pop();
                    // Instances destroyed since (for example with their scene) compare equal to
                    // null and are dropped.
                    if (candidate != null)
                    {
                        instance = candidate;
                    }
                    else
                    {
                        pathOf.Remove(candidate);
                    }
                }
            }

            if (instance != null)
            {
                instance.transform.SetParent(null);
                instance.transform.position = position;
                instance.transform.rotation = rotation;
                instance.SetActive(true);
            }
            else
            {
                UnityEngine.Object prefab = resourcePath != null ? Resources.Load(resourcePath) : null;
                if (prefab != null)
                {
                    instance = UnityEngine.Object.Instantiate(prefab, position, rotation) as GameObject;
                }

                if (instance == null)
                {
                    // A missing effect prefab must not stop the caller, which reads components of
                    // the result; an empty object stands in and the path is logged once.
                    if (!missingReported.Contains(resourcePath ?? ""))
                    {
                        missingReported.Add(resourcePath ?? "");
                        Debug.LogError("ObjectPool: no prefab at Resources path '" + resourcePath + "'");
                    }
                    instance = new GameObject(resourcePath ?? "Pooled object");
                    instance.transform.position = position;
                    instance.transform.rotation = rotation;
                }

                pathOf[instance] = resourcePath ?? "";
                if (pathOf.Count > pruneAt)
                {
                    prune();
                }
            }

            IPoolable[] poolables = instance.GetComponentsInChildren<IPoolable>();
            for (int i = 0; i < poolables.Length; i++)
            {
                poolables[i].poolActivate();
            }

            return instance;
        }

        /// <summary>
        /// Hands an instance back for reuse. Objects the pool did not make are only switched off.
        /// </summary>
        public void deactivate(GameObject instance)
        {
            if (instance == null)
            {
                return;
            }

            instance.SetActive(false);

            string path;
            if (pathOf.TryGetValue(instance, out path))
            {
                Stack<GameObject> stack;
                if (!available.TryGetValue(path, out stack))
                {
                    stack = new Stack<GameObject>();
                    available.Add(path, stack);
                }
                if (!stack.Contains(instance))
                {
                    stack.Push(instance);
                }
            }
        }

        /// <summary>
        /// Removes an object for good, whether or not the pool made it.
        /// </summary>
        public void destroyUnpooled(GameObject instance)
        {
            if ((object)instance == null)
            {
                return;
            }

            pathOf.Remove(instance);
            if (instance != null)
            {
                UnityEngine.Object.Destroy(instance);
            }
        }

        // Instances destroyed while in use (with a parent, or with their scene) are forgotten once
        // the record grows past this size.
        private int pruneAt = 1024;

        private void prune()
        {
            List<GameObject> gone = new List<GameObject>();
            foreach (KeyValuePair<GameObject, string> entry in pathOf)
            {
                if (entry.Key == null)
                {
                    gone.Add(entry.Key);
                }
            }
            for (int i = 0; i < gone.Count; i++)
            {
                pathOf.Remove(gone[i]);
            }
            pruneAt = System.Math.Max(1024, pathOf.Count * 2);
        }

        /// <summary>
        /// True for objects made by get, whether in use or handed back.
        /// </summary>
        public bool isPooled(GameObject instance)
        {
            return (object)instance != null && pathOf.ContainsKey(instance);
        }
    }
}
