using UnityEngine;

namespace Beldero.Utils
{
    public static class VectorExtensions
    {
        public static Vector2 To2D(this Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static Vector3 To3D(this Vector2 v, float z = 0f)
        {
            return new Vector3(v.x, v.y, z);
        }

        /// <summary>
        /// Per component: (4, 9) / (2, 3) gives (2, 3).
        /// </summary>
        public static Vector2 Div(this Vector2 a, Vector2 b)
        {
            return new Vector2(a.x / b.x, a.y / b.y);
        }

        public static Vector2 Mul(this Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }

        /// <summary>
        /// A corner: ix and iy pick min (0) or max (1) on each axis.
        /// </summary>
        public static Vector2 vertex(this Rect r, int ix, int iy)
        {
            return new Vector2(ix == 0 ? r.xMin : r.xMax, iy == 0 ? r.yMin : r.yMax);
        }

        public static Vector3 vertex(this Bounds b, int ix, int iy, int iz)
        {
            return new Vector3(ix == 0 ? b.min.x : b.max.x, iy == 0 ? b.min.y : b.max.y, iz == 0 ? b.min.z : b.max.z);
        }

        public static Vector2 size(this Rect r)
        {
            return r.size;
        }

        public static Vector2 min(this Rect r)
        {
            return r.min;
        }

        public static Vector2 max(this Rect r)
        {
            return r.max;
        }

        /// <summary>
        /// The rect grown to take in the point.
        /// </summary>
        public static Rect Encapsulate(this Rect r, Vector2 p)
        {
            return Rect.MinMaxRect(Mathf.Min(r.xMin, p.x), Mathf.Min(r.yMin, p.y), Mathf.Max(r.xMax, p.x), Mathf.Max(r.yMax, p.y));
        }

        /// <summary>
        /// The x-y face of the box.
        /// </summary>
        public static Rect ToRect(this Bounds b)
        {
            return Rect.MinMaxRect(b.min.x, b.min.y, b.max.x, b.max.y);
        }

        /// <summary>
        /// The box over the rect, centred at z and depth deep.
        /// </summary>
        public static Bounds ToBounds(this Rect r, float z, float depth)
        {
            return new Bounds(new Vector3(r.center.x, r.center.y, z), new Vector3(r.width, r.height, depth));
        }

        /// <summary>
        /// A point in the space of from, taken into this transform's space.
        /// </summary>
        public static Vector3 InverseTransformPoint(this Transform t, Vector3 p, Transform from)
        {
            return t.InverseTransformPoint(from.TransformPoint(p));
        }
    }
}
