using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Utils
{
    public static class MeshUtils
    {
        // Corners of a rect, counter-clockwise from the minimum, turned by quarter turns.
        private static Vector2[] Corners(Rect r, int quarter_turns)
        {
            var c = new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) };
            var turned = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                turned[i] = c[((i + quarter_turns) % 4 + 4) % 4];
            }
            return turned;
        }

        /// <summary>
        /// Fills the mesh with one quad: its corners from rect (moved by matrix when given), uv
        /// from uv, uv2 from uv2 and uv3 from uv3 when given; each int turns its rect by quarter
        /// turns.
        /// </summary>
        public static void SetSpriteMesh(Mesh mesh, Matrix4x4? matrix, Rect rect, int rect_turns, Rect uv, int uv_turns, Rect uv2, int uv2_turns, Rect? uv3, int uv3_turns)
        {
            var vertices = new List<Vector3>();
            foreach (var p in Corners(rect, rect_turns))
            {
                vertices.Add(matrix.HasValue ? matrix.Value.MultiplyPoint3x4(p) : (Vector3)p);
            }
            mesh.Clear();
            mesh.vertices = vertices.ToArray();
            mesh.uv = Corners(uv, uv_turns);
            mesh.uv2 = Corners(uv2, uv2_turns);
            if (uv3.HasValue)
            {
                mesh.uv3 = Corners(uv3.Value, uv3_turns);
            }
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateBounds();
        }

        /// <summary>
        /// A new quad over rect with uv over the unit square; it is marked for RuntimeAssets when
        /// mark_gc is set.
        /// </summary>
        public static Mesh SpriteMesh(Rect rect, bool mark_gc = true)
        {
            var mesh = new Mesh { name = "SpriteMesh" };
            var unit = new Rect(0, 0, 1, 1);
            SetSpriteMesh(mesh, null, rect, 0, unit, 0, unit, 0, null, 0);
            return mesh.MarkGC(mark_gc);
        }

        /// <summary>
        /// The box around the vertices.
        /// </summary>
        public static Bounds CalculateBounds(this Mesh mesh)
        {
            mesh.RecalculateBounds();
            return mesh.bounds;
        }

        /// <summary>
        /// The rect in the mesh's space that the whole uv square [0, 1] maps to, for a mesh whose
        /// positions follow its uv linearly, as a sprite's do.
        /// </summary>
        public static Rect FullUVRect(this Mesh mesh)
        {
            var uv = mesh.uv;
            var v = mesh.vertices;
            if (uv.Length == 0 || uv.Length != v.Length)
            {
                return new Rect();
            }
            int ix0 = 0, ix1 = 0, iy0 = 0, iy1 = 0;
            for (int i = 1; i < uv.Length; i++)
            {
                if (uv[i].x < uv[ix0].x) ix0 = i;
                if (uv[i].x > uv[ix1].x) ix1 = i;
                if (uv[i].y < uv[iy0].y) iy0 = i;
                if (uv[i].y > uv[iy1].y) iy1 = i;
            }
            float sx = uv[ix1].x > uv[ix0].x ? (v[ix1].x - v[ix0].x) / (uv[ix1].x - uv[ix0].x) : 0f;
            float sy = uv[iy1].y > uv[iy0].y ? (v[iy1].y - v[iy0].y) / (uv[iy1].y - uv[iy0].y) : 0f;
            float x0 = v[ix0].x - uv[ix0].x * sx, y0 = v[iy0].y - uv[iy0].y * sy;
            return new Rect(x0, y0, sx, sy);
        }
    }
}
