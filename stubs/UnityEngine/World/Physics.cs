// Stands in for UnityEngine physics: Collider, BoxCollider, Rigidbody (holder), RaycastHit,
// Physics queries (ray, sphere and box casts, overlaps) answered by plain geometry on oriented
// boxes, GeometryUtility (view test, plain), and the per-frame trigger enter/exit events
// (Hooks.stepPhysics, which also steps timed particle systems).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // QueryTriggerInteraction and LayerMask (with the layer-name table) are in Core/ValueTypes.cs.

    /// <summary>Result of a physics query.</summary>
    public struct RaycastHit
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider collider { get { return m_Collider; } }

        /// <summary>The hit collider's attached rigidbody, if any.</summary>
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }

        /// <summary>As in the engine: the transform of the attached rigidbody, else of the collider.</summary>
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null) return body.transform;
                if (m_Collider != null) return m_Collider.transform;
                return null;
            }
        }
    }

    /// <summary>Holder only: no simulation. Makes colliders below it one body for trigger events.</summary>
    public class Rigidbody : Component
    {
    }

    /// <summary>
    /// Base collider. Colliders live in a scene are kept in the collision world; queries skip
    /// destroyed and disabled ones.
    /// </summary>
    public abstract class Collider : Component
    {
        private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get { return gameObject != null ? gameObject.GetComponentInParent<Rigidbody>() : null; }
        }

        /// <summary>World axis-aligned box around the collider.</summary>
        public Bounds bounds
        {
            get
            {
                // The box is computed whether or not the collider is enabled and whether or not
                // its object is active. Unity gives an empty bounds for a disabled collider or an
                // inactive object.
                if (gameObject == null) return new Bounds(Vector3.zero, Vector3.zero);
                return PhysicsWorld.worldShape(this).aabb();
            }
        }

        /// <summary>Ray against this collider alone (layer and trigger state ignored).</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (gameObject == null) return false;
            Vector3 dir = ray.direction;
            if (dir.sqrMagnitude < 1e-20f) return false;
            dir = dir.normalized;
            float t; Vector3 n;
            if (PhysicsWorld.worldShape(this).raycast(ray.origin, dir, maxDistance, out t, out n))
            {
                hitInfo.m_Collider = this;
                hitInfo.m_Distance = t;
                hitInfo.m_Point = ray.origin + dir * t;
                hitInfo.m_Normal = n;
                return true;
            }
            return false;
        }

        /// <summary>Local box of the collider, in its transform's space.</summary>
        internal abstract void localBox(out Vector3 center, out Vector3 size);

        // World box cache (see PhysicsWorld.worldShape).
        internal Obb m_World;
        internal bool m_HasWorld;
        internal Vector3 m_BoxCenter, m_BoxSize;
        internal ChainLevel[] m_Chain;
        internal int m_ChainLength;

        // The stand-in runtime calls these as the collider's object becomes live in a scene, stops
        // being so, or is destroyed; only live colliders are in the collision world.
        internal override void StandInEnable() { PhysicsWorld.add(this); }
        internal override void StandInDisable() { PhysicsWorld.remove(this); }
        internal override void StandInDestroy() { PhysicsWorld.remove(this); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override void localBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            s = size;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        /// <summary>What QueryTriggerInteraction.UseGlobal means (engine default: triggers are hit).</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        // ---- rays ----

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.rayNearest(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return PhysicsWorld.rayNearest(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out hit);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.rayNearest(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.rayAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.rayAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.fill(PhysicsWorld.rayAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.fill(PhysicsWorld.rayAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        // ---- shape casts ----

        /// <summary>Nearest hit of a swept sphere; colliders the sphere overlaps at the start are not reported (as in the engine).</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.sphereCastNearest(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.sphereCastNearest(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        /// <summary>
        /// Every collider a swept box touches. Colliders overlapping the box at the start come back
        /// with distance 0, point Vector3.zero and the normal opposite to the sweep (as in the engine).
        /// </summary>
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.boxCastAll(center, halfExtents, direction, orientation, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction)
        {
            return BoxCastAll(center, halfExtents, direction, Quaternion.identity);
        }

        // ---- overlaps ----

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.overlapSphere(position, radius, layerMask, queryTriggerInteraction).ToArray();
        }

        /// <summary>A null buffer gives 0.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (results == null) return 0;
            return PhysicsWorld.fill(PhysicsWorld.overlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.overlapSphere(position, radius, layerMask, queryTriggerInteraction).Count > 0;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.overlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction).ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            return OverlapBox(center, halfExtents, Quaternion.identity);
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (results == null) return 0;
            return PhysicsWorld.fill(PhysicsWorld.overlapBox(center, halfExtents, orientation, mask, queryTriggerInteraction), results);
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.overlapBox(center, halfExtents, orientation, layermask, queryTriggerInteraction).Count > 0;
        }

        // ---- pairs ----

        /// <summary>Recorded only; it affects trigger events between the two, not queries (as in the engine).</summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            PhysicsWorld.setIgnored(collider1, collider2, ignore);
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return PhysicsWorld.isIgnored(collider1, collider2);
        }

        /// <summary>No-op: queries always read the transforms as they are.</summary>
        public static void SyncTransforms() { }
    }

    /// <summary>View tests: plain (everything counts as visible).</summary>
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            // The camera argument is ignored, and all six planes are the same plane through the
            // origin facing up. Unity derives the six planes from the camera's view frustum.
            Plane[] planes = new Plane[6];
            for (int i = 0; i < 6; i++) planes[i] = new Plane(Vector3.up, Vector3.zero);
            return planes;
        }

        /// <summary>
        /// This stub returns true whatever planes and bounds it is given. Unity returns true only
        /// when the bounds lie inside the planes.
        /// </summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) { return true; }
    }

    /// <summary>The collision world behind the Physics queries and the trigger events.</summary>
    internal static class PhysicsWorld
    {
        // ---------------------------------------------------------------- registry

        private static readonly List<Collider> colliders = new List<Collider>();
        private static readonly HashSet<Collider> known = new HashSet<Collider>(RefEq<Collider>.Instance);

        internal static void add(Collider c)
        {
            if (known.Add(c)) colliders.Add(c);
        }

        internal static void remove(Collider c)
        {
            if (known.Remove(c)) colliders.Remove(c);
        }

        /// <summary>The colliders a query or the trigger step may see: live in a scene, not destroyed, enabled.</summary>
        internal static List<Collider> live()
        {
            List<Collider> result = new List<Collider>(colliders.Count);
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider c = colliders[i];
                if (c == null || !c.enabled) continue;
                result.Add(c);
            }
            return result;
        }

        private static readonly List<Collider> s_Candidates = new List<Collider>();

        /// <summary>Live colliders passing the layer mask and trigger rule (a shared list: use before the next query).</summary>
        private static List<Collider> candidates(int layerMask, QueryTriggerInteraction qti)
        {
            bool hitTriggers = qti == QueryTriggerInteraction.Collide || (qti == QueryTriggerInteraction.UseGlobal && Physics.queriesHitTriggers);
            List<Collider> result = s_Candidates;
            result.Clear();
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider c = colliders[i];
                if (c.m_Destroyed || !c.enabled) continue;
                GameObject go = c.m_GameObject;
                if ((object)go == null || (layerMask & (1 << go.layer)) == 0) continue;
                if (c.isTrigger && !hitTriggers) continue;
                result.Add(c);
            }
            return result;
        }

        internal static int fill<T>(List<T> found, T[] results)
        {
            if (results == null) return 0;
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        // ---------------------------------------------------------------- shapes

        /// <summary>
        /// The collider's box in world space. Kept per collider and reused while the box and the
        /// local position, rotation and scale of every transform up to the root are unchanged.
        /// </summary>
        internal static Obb worldShape(Collider c)
        {
            Vector3 center, size;
            c.localBox(out center, out size);
            Transform t = c.m_GameObject.m_Transform;
            if (c.m_HasWorld && c.m_BoxCenter.Equals(center) && c.m_BoxSize.Equals(size) && chainUnchanged(c, t))
                return c.m_World;

            // Carry the centre and the three half-edges through each transform up the chain
            // (scale, then rotation, then position), as TransformPoint/TransformVector do.
            Vector3 p = center;
            Vector3 v0 = new Vector3(Math.Abs(size.x) * 0.5f, 0f, 0f);
            Vector3 v1 = new Vector3(0f, Math.Abs(size.y) * 0.5f, 0f);
            Vector3 v2 = new Vector3(0f, 0f, Math.Abs(size.z) * 0.5f);
            Vector3 a0 = Vector3.right, a1 = Vector3.up, a2 = Vector3.forward;   // directions for flat boxes
            int depth = 0;
            for (Transform k = t; (object)k != null; k = k.m_Parent) depth++;
            if (c.m_Chain == null || c.m_Chain.Length < depth) c.m_Chain = new ChainLevel[Math.Max(depth, 4)];
            int i = 0;
            for (Transform k = t; (object)k != null; k = k.m_Parent, i++)
            {
                Vector3 ls = k.m_LocalScale;
                Quaternion lr = k.m_LocalRotation;
                Vector3 lp = k.m_LocalPosition;
                p = lr * Vector3.Scale(ls, p) + lp;
                v0 = lr * Vector3.Scale(ls, v0);
                v1 = lr * Vector3.Scale(ls, v1);
                v2 = lr * Vector3.Scale(ls, v2);
                a0 = lr * a0; a1 = lr * a1; a2 = lr * a2;
                c.m_Chain[i].t = k;
                c.m_Chain[i].p = lp;
                c.m_Chain[i].r = lr;
                c.m_Chain[i].s = ls;
            }
            c.m_ChainLength = depth;

            Obb box;
            box.c = p;
            box.u0 = unit(v0, a0, out box.e0);
            box.u1 = unit(v1, a1, out box.e1);
            box.u2 = unit(v2, a2, out box.e2);
            box.rad = (float)Math.Sqrt((double)box.e0 * box.e0 + (double)box.e1 * box.e1 + (double)box.e2 * box.e2);
            c.m_World = box;
            c.m_BoxCenter = center;
            c.m_BoxSize = size;
            c.m_HasWorld = true;
            return box;
        }

        private static bool chainUnchanged(Collider c, Transform t)
        {
            ChainLevel[] chain = c.m_Chain;
            int i = 0;
            for (Transform k = t; (object)k != null; k = k.m_Parent, i++)
            {
                if (i >= c.m_ChainLength) return false;
                if (!ReferenceEquals(chain[i].t, k)) return false;
                Vector3 lp = k.m_LocalPosition, ls = k.m_LocalScale;
                Quaternion lr = k.m_LocalRotation;
                if (lp.x != chain[i].p.x || lp.y != chain[i].p.y || lp.z != chain[i].p.z) return false;
                if (lr.x != chain[i].r.x || lr.y != chain[i].r.y || lr.z != chain[i].r.z || lr.w != chain[i].r.w) return false;
                if (ls.x != chain[i].s.x || ls.y != chain[i].s.y || ls.z != chain[i].s.z) return false;
            }
            return i == c.m_ChainLength;
        }

        private static Vector3 unit(Vector3 v, Vector3 fallback, out float length)
        {
            float len = v.magnitude;
            length = len;
            if (len > 1e-12f) return v / len;
            return fallback;
        }

        internal static Obb boxShape(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Obb box;
            box.c = center;
            box.u0 = orientation * Vector3.right;
            box.u1 = orientation * Vector3.up;
            box.u2 = orientation * Vector3.forward;
            box.e0 = Math.Abs(halfExtents.x);
            box.e1 = Math.Abs(halfExtents.y);
            box.e2 = Math.Abs(halfExtents.z);
            box.rad = (float)Math.Sqrt((double)box.e0 * box.e0 + (double)box.e1 * box.e1 + (double)box.e2 * box.e2);
            return box;
        }

        // ---------------------------------------------------------------- queries

        internal static List<RaycastHit> rayAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-20f || maxDistance < 0f || float.IsNaN(maxDistance)) return hits;
            Vector3 dir = direction.normalized;
            List<Collider> cs = candidates(layerMask, qti);
            for (int i = 0; i < cs.Count; i++)
            {
                Obb box = worldShape(cs[i]);
                if (!nearSegment(box.c, box.rad, origin, dir, maxDistance)) continue;
                float t; Vector3 n;
                if (box.raycast(origin, dir, maxDistance, out t, out n))
                {
                    RaycastHit h = new RaycastHit();
                    h.m_Collider = cs[i];
                    h.m_Distance = t;
                    h.m_Point = origin + dir * t;
                    h.m_Normal = n;
                    hits.Add(h);
                }
            }
            return hits;
        }

        /// <summary>Whether a point lies within reach of the segment origin + dir * [0, maxDistance] (dir unit).</summary>
        private static bool nearSegment(Vector3 point, float reach, Vector3 origin, Vector3 dir, float maxDistance)
        {
            Vector3 w = point - origin;
            float t = Vector3.Dot(w, dir);
            if (t < 0f) t = 0f;
            if (t > maxDistance) t = maxDistance;
            Vector3 d = w - dir * t;
            return d.sqrMagnitude <= reach * reach * 1.0001f + 1e-6f;
        }

        internal static bool rayNearest(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti, out RaycastHit hitInfo)
        {
            return nearest(rayAll(origin, direction, maxDistance, layerMask, qti), out hitInfo);
        }

        private static bool nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            if (hits.Count == 0) return false;
            int best = 0;
            for (int i = 1; i < hits.Count; i++)
            {
                if (hits[i].m_Distance < hits[best].m_Distance) best = i;
            }
            hitInfo = hits[best];
            return true;
        }

        internal static bool sphereCastNearest(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti, out RaycastHit hitInfo)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            hitInfo = default(RaycastHit);
            if (direction.sqrMagnitude < 1e-20f || maxDistance < 0f || float.IsNaN(maxDistance)) return false;
            Vector3 dir = direction.normalized;
            List<Collider> cs = candidates(layerMask, qti);
            for (int i = 0; i < cs.Count; i++)
            {
                Obb box = worldShape(cs[i]);
                if (!nearSegment(box.c, box.rad + radius, origin, dir, maxDistance)) continue;
                float t; Vector3 point, n;
                if (box.sphereCast(origin, radius, dir, maxDistance, out t, out point, out n))
                {
                    RaycastHit h = new RaycastHit();
                    h.m_Collider = cs[i];
                    h.m_Distance = t;
                    h.m_Point = point;
                    h.m_Normal = n;
                    hits.Add(h);
                }
            }
            return nearest(hits, out hitInfo);
        }

        internal static List<RaycastHit> boxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-20f || maxDistance < 0f || float.IsNaN(maxDistance)) return hits;
            Vector3 dir = direction.normalized;
            Obb moving = boxShape(center, halfExtents, orientation);
            List<Collider> cs = candidates(layerMask, qti);
            for (int i = 0; i < cs.Count; i++)
            {
                Obb target = worldShape(cs[i]);
                if (!nearSegment(target.c, target.rad + moving.rad, moving.c, dir, maxDistance)) continue;
                float t; Vector3 n; bool initial;
                if (Obb.sweep(moving, dir, maxDistance, target, out t, out n, out initial))
                {
                    RaycastHit h = new RaycastHit();
                    h.m_Collider = cs[i];
                    if (initial)
                    {
                        h.m_Distance = 0f;
                        h.m_Point = Vector3.zero;
                        h.m_Normal = -dir;
                    }
                    else
                    {
                        h.m_Distance = t;
                        h.m_Normal = n;
                        h.m_Point = target.closestPoint(moving.c + dir * t);
                    }
                    hits.Add(h);
                }
            }
            return hits;
        }

        internal static List<Collider> overlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction qti)
        {
            List<Collider> found = new List<Collider>();
            List<Collider> cs = candidates(layerMask, qti);
            float r2 = radius * radius;
            for (int i = 0; i < cs.Count; i++)
            {
                Obb box = worldShape(cs[i]);
                float reach = box.rad + radius;
                if ((box.c - position).sqrMagnitude > reach * reach) continue;
                if ((box.closestPoint(position) - position).sqrMagnitude <= r2) found.Add(cs[i]);
            }
            return found;
        }

        internal static List<Collider> overlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction qti)
        {
            List<Collider> found = new List<Collider>();
            Obb query = boxShape(center, halfExtents, orientation);
            List<Collider> cs = candidates(layerMask, qti);
            for (int i = 0; i < cs.Count; i++)
            {
                Obb box = worldShape(cs[i]);
                float reach = box.rad + query.rad;
                if ((box.c - query.c).sqrMagnitude > reach * reach) continue;
                if (Obb.overlap(query, box)) found.Add(cs[i]);
            }
            return found;
        }

        // ---------------------------------------------------------------- ignored pairs

        private static readonly HashSet<ColliderPair> ignored = new HashSet<ColliderPair>();

        internal static void setIgnored(Collider a, Collider b, bool ignore)
        {
            ColliderPair p = new ColliderPair(a, b);
            if (ignore) ignored.Add(p); else ignored.Remove(p);
        }

        internal static bool isIgnored(Collider a, Collider b)
        {
            return ignored.Count > 0 && ignored.Contains(new ColliderPair(a, b));
        }

        // ---------------------------------------------------------------- trigger events

        private static HashSet<ColliderPair> touching = new HashSet<ColliderPair>();

        /// <summary>
        /// Once per frame: every trigger collider is tested against the other live colliders;
        /// OnTriggerEnter(Collider)/OnTriggerExit(Collider) go to the objects of both colliders (and
        /// to the object holding each one's Rigidbody) once per change. Colliders of one body (the
        /// same Rigidbody, or without one the same root object) never trigger each other. As in the
        /// engine, a destroyed, deactivated or disabled collider leaves its pairs without an exit.
        /// </summary>
        internal static void step()
        {
            List<Collider> all = live();

            // Drop ignored pairs whose colliders are gone.
            if (ignored.Count > 0)
            {
                ignored.RemoveWhere(p => p.a == null || p.b == null);
            }

            int n = all.Count;
            bool anyTrigger = false;
            for (int i = 0; i < n && !anyTrigger; i++) anyTrigger = all[i].isTrigger;

            HashSet<ColliderPair> now = new HashSet<ColliderPair>();
            if (anyTrigger)
            {
                Obb[] shapes = new Obb[n];
                Vector3[] mins = new Vector3[n];
                Vector3[] maxs = new Vector3[n];
                GameObject[] bodies = new GameObject[n];
                for (int i = 0; i < n; i++)
                {
                    shapes[i] = worldShape(all[i]);
                    shapes[i].aabbMinMax(out mins[i], out maxs[i]);
                    bodies[i] = bodyOf(all[i]);
                }
                // Sweep along x over the boxes sorted by their lower x bound; only pairs with a
                // trigger in them count.
                int[] order = new int[n];
                for (int i = 0; i < n; i++) order[i] = i;
                Array.Sort(order, (x, y) => mins[x].x.CompareTo(mins[y].x));
                List<int> open = new List<int>();
                for (int oi = 0; oi < n; oi++)
                {
                    int k = order[oi];
                    open.RemoveAll(a => maxs[a].x < mins[k].x);
                    for (int ai = 0; ai < open.Count; ai++)
                    {
                        int a = open[ai];
                        // Unity sends trigger messages only when at least one of the two colliders
                        // has a Rigidbody. This stub also pairs colliders that have no Rigidbody
                        // at all, and it groups such colliders by their root object instead.
                        if (!all[a].isTrigger && !all[k].isTrigger) continue;
                        if (ReferenceEquals(bodies[a], bodies[k])) continue;
                        if (maxs[a].y < mins[k].y || mins[a].y > maxs[k].y ||
                            maxs[a].z < mins[k].z || mins[a].z > maxs[k].z) continue;
                        if (isIgnored(all[a], all[k])) continue;
                        if (Obb.overlap(shapes[a], shapes[k])) now.Add(new ColliderPair(all[a], all[k]));
                    }
                    open.Add(k);
                }
            }

            HashSet<ColliderPair> before = touching;
            touching = now;

            List<ColliderPair> exits = new List<ColliderPair>();
            foreach (ColliderPair p in before)
            {
                if (now.Contains(p)) continue;
                // Gone without an exit when either side is destroyed, inactive or disabled.
                if (!isLive(p.a) || !isLive(p.b)) continue;
                exits.Add(p);
            }
            List<ColliderPair> enters = new List<ColliderPair>();
            foreach (ColliderPair p in now)
            {
                if (!before.Contains(p)) enters.Add(p);
            }

            // No OnTriggerStay is ever sent here. Unity sends it on every physics step for as long
            // as a trigger pair keeps touching.
            for (int i = 0; i < exits.Count; i++) notify(exits[i], "OnTriggerExit");
            for (int i = 0; i < enters.Count; i++) notify(enters[i], "OnTriggerEnter");
        }

        /// <summary>The object of the collider's Rigidbody; without one, its root object.</summary>
        private static GameObject bodyOf(Collider c)
        {
            Rigidbody rb = c.attachedRigidbody;
            return rb != null ? rb.gameObject : c.transform.root.gameObject;
        }

        private static bool isLive(Collider c)
        {
            if (c == null || !c.enabled) return false;
            GameObject go = c.gameObject;
            return go != null && go.activeInHierarchy;
        }

        private static void notify(ColliderPair p, string message)
        {
            // Each side hears about the other; a handler may have destroyed things meanwhile.
            if (isLive(p.a) && isLive(p.b)) send(p.a, p.b, message);
            if (isLive(p.a) && isLive(p.b)) send(p.b, p.a, message);
        }

        private static void send(Collider self, Collider other, string message)
        {
            GameObject go = self.gameObject;
            deliver(go, other, message);
            GameObject bodyObject = bodyOf(self);
            if (bodyObject != null && !ReferenceEquals(bodyObject, go)) deliver(bodyObject, other, message);
        }

        private static readonly Dictionary<Type, MethodInfo> handlerCache = new Dictionary<Type, MethodInfo>();
        private static readonly Dictionary<Type, MethodInfo> exitCache = new Dictionary<Type, MethodInfo>();

        private static void deliver(GameObject go, Collider other, string message)
        {
            if (go == null) return;
            Dictionary<Type, MethodInfo> cache = message == "OnTriggerEnter" ? handlerCache : exitCache;
            MonoBehaviour[] behaviours = go.GetComponents<MonoBehaviour>();
            for (int i = 0; i < behaviours.Length; i++)
            {
                MonoBehaviour mb = behaviours[i];
                if (mb == null) continue;
                Type type = mb.GetType();
                MethodInfo method;
                if (!cache.TryGetValue(type, out method))
                {
                    method = findHandler(type, message);
                    cache[type] = method;
                }
                if (method == null) continue;
                try
                {
                    if (method.GetParameters().Length == 1) method.Invoke(mb, new object[] { other });
                    else method.Invoke(mb, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        private static MethodInfo findHandler(Type type, string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, flags, null, new Type[] { typeof(Collider) }, null);
                if (m != null) return m;
                m = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        /// <summary>Forgets all trigger contacts and ignored pairs (e.g. between test runs).</summary>
        internal static void reset()
        {
            touching.Clear();
            ignored.Clear();
        }
    }

    /// <summary>One transform's local pose as last seen by the world-box cache.</summary>
    internal struct ChainLevel
    {
        public Transform t;
        public Vector3 p;
        public Quaternion r;
        public Vector3 s;
    }

    /// <summary>An unordered pair of colliders compared by reference.</summary>
    internal struct ColliderPair : IEquatable<ColliderPair>
    {
        public readonly Collider a;
        public readonly Collider b;

        public ColliderPair(Collider a, Collider b) { this.a = a; this.b = b; }

        public bool Equals(ColliderPair o)
        {
            return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
        }

        public override bool Equals(object obj) { return obj is ColliderPair && Equals((ColliderPair)obj); }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
        }
    }

    internal sealed class RefEq<T> : IEqualityComparer<T> where T : class
    {
        public static readonly RefEq<T> Instance = new RefEq<T>();
        public bool Equals(T x, T y) { return ReferenceEquals(x, y); }
        public int GetHashCode(T obj) { return RuntimeHelpers.GetHashCode(obj); }
    }

    /// <summary>An oriented box: centre, three unit axes and the half extents along them.</summary>
    internal struct Obb
    {
        public Vector3 c;
        public Vector3 u0, u1, u2;
        public float e0, e1, e2;
        public float rad;   // bounding-sphere radius about c

        private Vector3 u(int i) { return i == 0 ? u0 : (i == 1 ? u1 : u2); }
        private float e(int i) { return i == 0 ? e0 : (i == 1 ? e1 : e2); }

        public void aabbMinMax(out Vector3 min, out Vector3 max)
        {
            float hx = Math.Abs(u0.x) * e0 + Math.Abs(u1.x) * e1 + Math.Abs(u2.x) * e2;
            float hy = Math.Abs(u0.y) * e0 + Math.Abs(u1.y) * e1 + Math.Abs(u2.y) * e2;
            float hz = Math.Abs(u0.z) * e0 + Math.Abs(u1.z) * e1 + Math.Abs(u2.z) * e2;
            Vector3 h = new Vector3(hx, hy, hz);
            min = c - h;
            max = c + h;
        }

        public Bounds aabb()
        {
            Vector3 min, max;
            aabbMinMax(out min, out max);
            return new Bounds(c, max - min);
        }

        public float radiusAlong(Vector3 axis)
        {
            return e0 * Math.Abs(Vector3.Dot(u0, axis)) + e1 * Math.Abs(Vector3.Dot(u1, axis)) + e2 * Math.Abs(Vector3.Dot(u2, axis));
        }

        public Vector3 closestPoint(Vector3 p)
        {
            Vector3 d = p - c;
            Vector3 q = c;
            for (int i = 0; i < 3; i++)
            {
                float dist = Vector3.Dot(d, u(i));
                float ext = e(i);
                if (dist > ext) dist = ext;
                if (dist < -ext) dist = -ext;
                q += u(i) * dist;
            }
            return q;
        }

        /// <summary>
        /// Slab test. A ray starting inside the box does not hit it (as in the engine). dir is unit.
        /// </summary>
        public bool raycast(Vector3 origin, Vector3 dir, float maxDistance, out float tHit, out Vector3 normal)
        {
            tHit = 0f;
            normal = Vector3.zero;
            Vector3 d = origin - c;
            double tEnter = double.NegativeInfinity, tExit = double.PositiveInfinity;
            int enterAxis = -1;
            double enterSign = 0;
            for (int i = 0; i < 3; i++)
            {
                double o = Vector3.Dot(d, u(i));
                double v = Vector3.Dot(dir, u(i));
                double ext = e(i);
                if (Math.Abs(v) < 1e-12)
                {
                    if (o < -ext || o > ext) return false;
                    continue;
                }
                double t1 = (-ext - o) / v;
                double t2 = (ext - o) / v;
                double sign = -1; // entering through the -axis face
                if (t1 > t2) { double tmp = t1; t1 = t2; t2 = tmp; sign = 1; }
                if (t1 > tEnter) { tEnter = t1; enterAxis = i; enterSign = sign; }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            if (enterAxis < 0) return false;       // origin inside on every axis with no entry
            if (tEnter < 0) return false;          // starts inside (or box behind)
            if (tEnter > maxDistance) return false;
            tHit = (float)tEnter;
            normal = u(enterAxis) * (float)enterSign;
            return true;
        }

        /// <summary>
        /// Swept sphere against the box by sphere tracing on the (1-Lipschitz) distance to the box.
        /// A sphere that overlaps the box at the start does not hit it (as in the engine's SphereCast).
        /// </summary>
        public bool sphereCast(Vector3 origin, float radius, Vector3 dir, float maxDistance, out float tHit, out Vector3 point, out Vector3 normal)
        {
            tHit = 0f; point = Vector3.zero; normal = Vector3.zero;
            if (radius < 0f) radius = 0f;
            Vector3 q0 = closestPoint(origin);
            if ((q0 - origin).magnitude <= radius) return false;

            // Quick reject: the ray must meet the box grown by the radius.
            Obb grown = this;
            grown.e0 += radius; grown.e1 += radius; grown.e2 += radius;
            float tStart;
            Vector3 nDummy;
            if (!grown.raycast(origin, dir, maxDistance, out tStart, out nDummy)) return false;

            double scale = Math.Max(1e-3, Math.Max(radius, Math.Max(e0, Math.Max(e1, e2))));
            double eps = 1e-5 * scale;
            double t = tStart;
            for (int iter = 0; iter < 200; iter++)
            {
                Vector3 p = origin + dir * (float)t;
                Vector3 q = closestPoint(p);
                double gap = (p - q).magnitude - radius;
                if (gap <= eps)
                {
                    tHit = (float)t;
                    point = q;
                    Vector3 nn = p - q;
                    normal = nn.sqrMagnitude > 1e-20f ? nn.normalized : -dir;
                    return true;
                }
                t += gap;
                if (t > maxDistance) return false;
            }
            return false;
        }

        private static bool addAxis(List<Vector3> axes, Vector3 a)
        {
            float m = a.magnitude;
            if (m < 1e-6f) return false;
            axes.Add(a / m);
            return true;
        }

        private static List<Vector3> satAxes(Obb A, Obb B)
        {
            List<Vector3> axes = new List<Vector3>(15);
            for (int i = 0; i < 3; i++) addAxis(axes, A.u(i));
            for (int i = 0; i < 3; i++) addAxis(axes, B.u(i));
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    addAxis(axes, Vector3.Cross(A.u(i), B.u(j)));
            return axes;
        }

        /// <summary>Separating-axis test of two boxes (touching counts as overlap).</summary>
        public static bool overlap(Obb A, Obb B)
        {
            Vector3 d = B.c - A.c;
            List<Vector3> axes = satAxes(A, B);
            for (int i = 0; i < axes.Count; i++)
            {
                Vector3 L = axes[i];
                float dist = Math.Abs(Vector3.Dot(d, L));
                if (dist > A.radiusAlong(L) + B.radiusAlong(L) + 1e-6f) return false;
            }
            return true;
        }

        /// <summary>
        /// Box A moving along unit dir for up to maxDistance against the still box B: the
        /// separating-axis test with the overlap interval in time on each of the 15 axes.
        /// initial = the boxes overlap at the start.
        /// </summary>
        public static bool sweep(Obb A, Vector3 dir, float maxDistance, Obb B, out float tHit, out Vector3 normal, out bool initial)
        {
            tHit = 0f; normal = Vector3.zero; initial = false;
            Vector3 d = B.c - A.c;
            List<Vector3> axes = satAxes(A, B);
            double tFirst = double.NegativeInfinity, tLast = double.PositiveInfinity;
            Vector3 firstAxis = Vector3.zero;
            double firstSign = 0;
            for (int i = 0; i < axes.Count; i++)
            {
                Vector3 L = axes[i];
                double p = Vector3.Dot(d, L);
                double R = A.radiusAlong(L) + B.radiusAlong(L);
                double s = Vector3.Dot(dir, L);
                if (Math.Abs(s) < 1e-12)
                {
                    if (Math.Abs(p) > R) return false;
                    continue;
                }
                double t0 = (p - R) / s;
                double t1 = (p + R) / s;
                if (t0 > t1) { double tmp = t0; t0 = t1; t1 = tmp; }
                if (t0 > tFirst) { tFirst = t0; firstAxis = L; firstSign = s > 0 ? -1 : 1; }
                if (t1 < tLast) tLast = t1;
                if (tFirst > tLast) return false;
            }
            if (tLast < 0) return false;
            if (tFirst <= 0)
            {
                initial = true;
                return true;
            }
            if (tFirst > maxDistance) return false;
            tHit = (float)tFirst;
            normal = firstAxis * (float)firstSign;
            return true;
        }
    }
}

namespace UnityEngine.StandIn
{
    internal static partial class Hooks
    {
        /// <summary>Called by the frame loop once per frame after LateUpdate: trigger events, timed particles.</summary>
        static partial void stepPhysics()
        {
            // Unity runs trigger callbacks inside its physics step on the fixed timestep, so they
            // can fire zero or several times in one rendered frame. Here they come once for each
            // call of this hook.
            UnityEngine.PhysicsWorld.step();
            UnityEngine.ParticleSystem.stepAll();
        }
    }
}
