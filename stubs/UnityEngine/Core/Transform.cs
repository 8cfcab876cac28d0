// Stand-in for UnityEngine.Transform (local TRS, world values through the parent chain, child order)
// and UnityEngine.RectTransform (stored rect values, no layout), plus RectTransformUtility (plain).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        protected Transform() { }

        public bool hasChanged { get; set; }

        // ---- local ----
        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = Quaternion.Normalize(value); hasChanged = true; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        // ---- world ----
        public Vector3 position
        {
            get { ThrowIfDestroyed(); return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { ThrowIfDestroyed(); localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { ThrowIfDestroyed(); return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { ThrowIfDestroyed(); localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = m_LocalScale;
                // Multiplies local scales along the chain per axis and ignores parent rotation,
                // whereas Unity's lossyScale accounts for rotated parents, so results differ under
                // rotated, non-uniformly scaled parents.
                for (Transform p = m_Parent; p != null; p = p.m_Parent) s = Vector3.Scale(p.m_LocalScale, s);
                return s;
            }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation) { this.localPosition = localPosition; this.localRotation = localRotation; }

        // ---- space conversion (exact affine composition through the parent chain) ----
        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_LocalRotation * Vector3.Scale(m_LocalScale, position) + m_LocalPosition;
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return DivScale(p, m_LocalScale);
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
        public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }
        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, vector);
            return m_Parent == null ? v : m_Parent.TransformVector(v);
        }
        public Vector3 TransformVector(float x, float y, float z) { return TransformVector(new Vector3(x, y, z)); }
        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = m_Parent == null ? vector : m_Parent.InverseTransformVector(vector);
            return DivScale(Quaternion.Inverse(m_LocalRotation) * v, m_LocalScale);
        }

        static Vector3 DivScale(Vector3 p, Vector3 s)
        {
            return new Vector3(s.x != 0f ? p.x / s.x : 0f, s.y != 0f ? p.y / s.y : 0f, s.z != 0f ? p.z / s.z : 0f);
        }

        // ---- motion ----
        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position += translation;
            else position += TransformDirection(translation);
        }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
        public void Translate(Vector3 translation, Transform relativeTo)
        {
            if (relativeTo) position += relativeTo.TransformDirection(translation);
            else position += translation;
        }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
            rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { if (target) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if (target) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        // ---- hierarchy ----
        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays) { ThrowIfDestroyed(); Runtime.SetParent(this, p, worldPositionStays); }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }
        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }
        /// <summary>
        /// Root transforms report 0 here; Unity returns the index among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() { return m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            // Root transforms are left as they are; Unity reorders them among the scene roots.
            if (m_Parent == null) return;
            List<Transform> l = m_Parent.m_Children;
            l.Remove(this);
            if (index < 0) index = 0;
            if (index > l.Count) index = l.Count;
            l.Insert(index, this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { if (m_Parent != null) SetSiblingIndex(m_Parent.m_Children.Count - 1); }
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }
        public void DetachChildren()
        {
            foreach (Transform c in m_Children.ToArray()) c.SetParent(null, true);
        }
        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in cur.m_Children) if (c.m_GameObject.m_Name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }
        public Transform FindChild(string n) { return Find(n); }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i];
        }

        // Copies the local values onto a clone (cloner use).
        internal virtual void CopyLocalsTo(Transform t)
        {
            t.m_LocalPosition = m_LocalPosition;
            t.m_LocalRotation = m_LocalRotation;
            t.m_LocalScale = m_LocalScale;
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public RectTransform() { }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

        Vector2 parentSize()
        {
            RectTransform p = m_Parent as RectTransform;
            return p != null ? p.rect.size : Vector2.zero;
        }
        // Position of the anchor reference point in the parent's local space.
        Vector2 anchorReference()
        {
            RectTransform p = m_Parent as RectTransform;
            if (p == null) return Vector2.zero;
            Rect pr = p.rect;
            Vector2 a = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
        }

        public Vector2 anchoredPosition
        {
            get { Vector2 r = anchorReference(); return new Vector2(m_LocalPosition.x - r.x, m_LocalPosition.y - r.y); }
            set { Vector2 r = anchorReference(); localPosition = new Vector3(value.x + r.x, value.y + r.y, m_LocalPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); m_LocalPosition.z = value.z; }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = parentSize();
                Vector2 size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ps);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { Vector2 a = anchoredPosition; return a - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 off = value - (anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot));
                m_SizeDelta -= off;
                anchoredPosition += Vector2.Scale(off, Vector2.one - m_Pivot);
            }
        }
        public Vector2 offsetMax
        {
            get { Vector2 a = anchoredPosition; return a + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 off = value - (anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot));
                m_SizeDelta += off;
                anchoredPosition += Vector2.Scale(off, m_Pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = parentSize();
            int i = (int)axis;
            Vector2 sd = m_SizeDelta;
            sd[i] = size - ps[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            m_SizeDelta = sd;
        }
        /// <summary>
        /// Empty body in this stub; Unity sets the anchors to the given parent edge and then the
        /// position and size along that axis.
        /// </summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size) { }
        /// <summary>
        /// Empty here; no layout or driven values are recomputed, since rect values are only
        /// stored.
        /// </summary>
        public void ForceUpdateRectTransforms() { }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        internal override void CopyLocalsTo(Transform t)
        {
            base.CopyLocalsTo(t);
            RectTransform r = t as RectTransform;
            if (r == null) return;
            r.m_AnchorMin = m_AnchorMin; r.m_AnchorMax = m_AnchorMax; r.m_SizeDelta = m_SizeDelta; r.m_Pivot = m_Pivot;
        }
    }

    // Plain: screen-space overlay maths only (no camera projection).
    public sealed class RectTransformUtility
    {
        /// <summary>
        /// cam is ignored: the screen point is mapped straight through the rect's inverse transform
        /// at its world z, while Unity with a non-null camera intersects the camera's ray through
        /// the point with the rect's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(p.x, p.y);
            return true;
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // Returns the screen point with the rect's world z and does no plane intersection,
            // unlike Unity, which projects onto the rect's plane.
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect != null ? rect.position.z : 0f);
            return rect != null;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            if (rect == null) return false;
            Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            return rect.rect.Contains(new Vector2(p.x, p.y));
        }
        /// <summary>
        /// The camera argument is dropped here, while Unity uses it to project the screen point
        /// onto the rect's plane.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) { return RectangleContainsScreenPoint(rect, screenPoint); }
    }
}
