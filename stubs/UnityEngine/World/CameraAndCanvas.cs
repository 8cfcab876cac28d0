// Stands in for UnityEngine Camera (state plus a simple pinhole projection from the transform,
// fieldOfView and the screen or target-texture size), Canvas, CanvasGroup and their enums.
// Nothing is rendered.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Math.Max(1, Screen.width); } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Math.Max(1, Screen.height); } }
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        /// <summary>The first live camera tagged "MainCamera"; else one named "Main Camera"; else the first live camera; else null.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null, named = null;
                for (int i = 0; i < s_Live.Count; i++)
                {
                    Camera c = s_Live[i];
                    if (c == null || !c.enabled) continue;
                    if (c.m_GameObject.CompareTag("MainCamera")) return c;
                    if ((object)named == null && c.m_GameObject.name == "Main Camera") named = c;
                    if ((object)first == null) first = c;
                }
                // When no live camera carries the MainCamera tag, this stub falls back to one
                // named "Main Camera" and then to the first live camera, unlike Unity, whose
                // Camera.main gives null in that case.
                return (object)named != null ? named : first;
            }
        }

        private static readonly List<Camera> s_Live = new List<Camera>();

        // The stand-in runtime calls these as the camera becomes live (enabled, object active in a
        // scene), stops being so, or is destroyed.
        internal override void StandInEnable() { if (!s_Live.Contains(this)) s_Live.Add(this); }
        internal override void StandInDisable() { s_Live.Remove(this); }
        internal override void StandInDestroy() { s_Live.Remove(this); }

        /// <summary>Enabled cameras on active objects, in the order they became live.</summary>
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> result = new List<Camera>(s_Live.Count);
                for (int i = 0; i < s_Live.Count; i++)
                {
                    Camera c = s_Live[i];
                    if (c != null && c.enabled) result.Add(c);
                }
                return result.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        /// <summary>
        /// Render does nothing in this stub, unlike Unity, which renders the camera's view when
        /// called; likewise the command buffers added below are only kept in a list and never
        /// executed, whereas Unity runs them at their camera event during rendering.
        /// </summary>
        public void Render() { }

        private readonly List<KeyValuePair<CameraEvent, CommandBuffer>> commandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            commandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            commandBuffers.RemoveAll(kv => kv.Key == evt && ReferenceEquals(kv.Value, buffer));
        }

        public void RemoveCommandBuffers(CameraEvent evt) { commandBuffers.RemoveAll(kv => kv.Key == evt); }
        public void RemoveAllCommandBuffers() { commandBuffers.Clear(); }
        public int commandBufferCount { get { return commandBuffers.Count; } }

        // ---- projection: the camera looks along its transform's forward (+z); screen origin bottom-left.

        private Vector3 toView(Vector3 world)
        {
            Transform t = transform;
            return Quaternion.Inverse(t.rotation) * (world - t.position);
        }

        private Vector3 fromView(Vector3 view)
        {
            Transform t = transform;
            return t.position + t.rotation * view;
        }

        private float tanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0); } }

        /// <summary>Viewport x,y in 0..1 across the view; z = depth along the camera's forward.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = toView(position);
            float nx, ny;
            if (orthographic)
            {
                nx = v.x / (orthographicSize * aspect);
                ny = v.y / orthographicSize;
            }
            else
            {
                float w = v.z;
                if (Math.Abs(w) < 1e-12f) w = w < 0f ? -1e-12f : 1e-12f;
                nx = v.x / (w * tanHalfFov * aspect);
                ny = v.y / (w * tanHalfFov);
            }
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 vp = WorldToViewportPoint(position);
            return new Vector3(vp.x * pixelWidth, vp.y * pixelHeight, vp.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = position.z;
            Vector3 v;
            if (orthographic) v = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
            else v = new Vector3(nx * z * tanHalfFov * aspect, ny * z * tanHalfFov, z);
            return fromView(v);
        }

        /// <summary>Screen x,y in pixels and z = distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        /// <summary>From the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            if (orthographic) return new Ray(origin, transform.forward);
            return new Ray(origin, origin - transform.position);
        }

        public Ray ViewportPointToRay(Vector3 pos)
        {
            return ScreenPointToRay(new Vector3(pos.x * pixelWidth, pos.y * pixelHeight, pos.z));
        }

        /// <summary>
        /// A pose that frames the bounds: the current rotation, backed off from the bounds' centre
        /// far enough for the bounds' sphere to fit the vertical field of view.
        /// </summary>
        public void GetPerspectiveFocusTransforms(out Vector3 position, out Quaternion rotation, Bounds bounds, int flags)
        {
            rotation = transform.rotation;
            float radius = bounds.extents.magnitude;
            float half = (float)Math.Sin(Math.Max(1e-3, fieldOfView * 0.5 * Math.PI / 180.0));
            float distance = radius / half;
            position = bounds.center - (rotation * Vector3.forward) * distance;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public bool pixelPerfect { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;

        /// <summary>The top-most Canvas among this one and its parents.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                Transform t = transform != null ? transform.parent : null;
                while (t != null)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                    t = t.parent;
                }
                return root;
            }
        }

        public bool isRootCanvas { get { return ReferenceEquals(rootCanvas, this); } }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
