// Stand-in for the Unity engine's Camera, Ray, Bounds and colliders (UnityEngine): real
// orthographic and perspective projection and ray casts; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        float m_aspect = -1f;

        /// <summary>
        /// A new camera starts orthographic in this stub, unlike Unity, where a newly added Camera
        /// is perspective.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        /// <summary>The viewport, in parts of the screen.</summary>
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        public Rect pixelRect {
            get => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight);
            set => rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height);
        }
        public int pixelWidth => targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width);
        public int pixelHeight => targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height);
        public float aspect { get => m_aspect > 0 ? m_aspect : (float)pixelWidth / pixelHeight; set => m_aspect = value; }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => All().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera current { get; internal set; }
        public static Camera[] allCameras => All().ToArray();

        internal static IEnumerable<Camera> All() =>
            EngineHost.AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled).OrderBy(c => c.depth);

        // Half extents of the view at distance z in camera space.
        Vector2 HalfSize(float z) {
            float h = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToScreenPoint(Vector3 p) {
            var v = WorldToViewportPoint(p);
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p) {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            var half = HalfSize(local.z);
            return new Vector3((local.x / half.x + 1) / 2, (local.y / half.y + 1) / 2, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) {
            var r = pixelRect;
            return ViewportToWorldPoint(new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z));
        }
        public Vector3 ViewportToWorldPoint(Vector3 v) {
            var half = HalfSize(v.z);
            var local = new Vector3((v.x * 2 - 1) * half.x, (v.y * 2 - 1) * half.y, v.z);
            return transform.position + transform.rotation * local;
        }
        public Ray ScreenPointToRay(Vector3 s) {
            var near = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            var dir = orthographic ? transform.forward : (near - transform.position).normalized;
            return new Ray(near, dir);
        }

        Matrix4x4? m_projection, m_worldToCamera;

        public Matrix4x4 worldToCameraMatrix {
            get => m_worldToCamera ?? Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            set => m_worldToCamera = value;
        }
        public void ResetWorldToCameraMatrix() => m_worldToCamera = null;
        public void ResetProjectionMatrix() => m_projection = null;
        /// <summary>
        /// Replacement shaders are ignored in this stub, while Unity renders the camera's objects
        /// with the given shader until ResetReplacementShader.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }

        public Matrix4x4 projectionMatrix {
            set => m_projection = value;
            get {
                if (m_projection.HasValue) return m_projection.Value;
                var half = HalfSize(nearClipPlane);
                if (orthographic) return Matrix4x4.Ortho(-half.x, half.x, -half.y, half.y, nearClipPlane, farClipPlane);
                var m = new Matrix4x4();
                m.m00 = nearClipPlane / half.x;
                m.m11 = nearClipPlane / half.y;
                m.m22 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
                m.m23 = -2 * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
                m.m32 = -1;
                return m;
            }
        }
    }

    public struct Ray
    {
        Vector3 m_direction;
        public Vector3 origin;
        public Vector3 direction { get => m_direction; set => m_direction = value.normalized; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + m_direction * distance;
        public override string ToString() => "Origin: " + origin + ", Dir: " + m_direction;
    }

    public struct RaycastHit
    {
        public float distance { get; set; }
        public Collider collider { get; set; }
        /// <summary>
        /// This stub never fills textureCoord, so it stays zero, whereas Unity gives the UV
        /// coordinate at the hit point when the collider is a MeshCollider.
        /// </summary>
        public Vector2 textureCoord { get; set; }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
        public bool Raycast(Ray ray, out float enter) {
            float d = Vector3.Dot(ray.direction, normal);
            enter = 0;
            if (Math.Abs(d) < 1e-9f) return false;
            enter = -(Vector3.Dot(ray.origin, normal) + distance) / d;
            return enter > 0;
        }
    }

    public class UnityException : Exception { }

    public struct Bounds
    {
        public Vector3 center, extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size { get => extents * 2; set => extents = value * 0.5f; }
        public Vector3 min { get => center - extents; set => SetMinMax(value, max); }
        public Vector3 max { get => center + extents; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;

        // Slab test; the distance along the ray to the first face, 0 when the origin is inside.
        public bool IntersectRay(Ray ray, out float distance) {
            float tMin = 0f, tMax = float.MaxValue;
            distance = 0;
            for (int i = 0; i < 3; i++) {
                float o = i == 0 ? ray.origin.x : i == 1 ? ray.origin.y : ray.origin.z;
                float d = i == 0 ? ray.direction.x : i == 1 ? ray.direction.y : ray.direction.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z;
                float hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Math.Abs(d) < 1e-9f) { if (o < lo || o > hi) return false; continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            distance = tMin;
            return true;
        }
        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);

        // The world box around a local box under a transform.
        internal static Bounds Transformed(Bounds local, Transform t) {
            var b = new Bounds(t.TransformPoint(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++) {
                var c = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
                b.Encapsulate(t.TransformPoint(c));
            }
            return b;
        }

        public static bool operator ==(Bounds a, Bounds b) => a.center == b.center && a.extents == b.extents;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);
        public override bool Equals(object o) => o is Bounds b && this == b;
        public override int GetHashCode() => center.GetHashCode() ^ extents.GetHashCode();
        public override string ToString() => "Center: " + center + ", Extents: " + extents;
    }

    public class Collider : Component
    {
        bool m_enabled = true;
        public bool enabled { get => m_enabled; set => m_enabled = value; }

        internal virtual Bounds LocalBounds => new Bounds();
        public Bounds bounds => Bounds.Transformed(LocalBounds, transform);

        // The ray meets the collider's box in its own space; the hit comes back in world space.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            hitInfo = default(RaycastHit);
            var t = transform;
            var localOrigin = t.InverseTransformPoint(ray.origin);
            var localDir = t.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
            if (!LocalBounds.IntersectRay(new Ray(localOrigin, localDir), out float d)) return false;
            var point = t.TransformPoint(localOrigin + localDir.normalized * d);
            float distance = (point - ray.origin).magnitude;
            if (distance > maxDistance) return false;
            hitInfo = new RaycastHit { distance = distance, collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// The ray meets only the mesh's bounding box in this stub, while Unity tests against the
        /// mesh's triangles, so hits here can fall in empty space inside the box.
        /// </summary>
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds();
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>The nearest enabled collider of an active object on the ray.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (var go in EngineHost.AllGameObjects()) {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.GetComponents<Collider>()) {
                    // The slab test gives distance 0 when the ray starts inside a box, so such a
                    // collider counts as hit here, whereas Unity does not detect colliders that
                    // contain the ray's origin.
                    if (!c.enabled || !c.Raycast(ray, out var hit, maxDistance)) continue;
                    if (!found || hit.distance < hitInfo.distance) { hitInfo = hit; found = true; }
                }
            }
            return found;
        }
    }
}
