/*
 * Draws a rounded rectangle of size, centred on the object's origin, into the MeshFilter's mesh.
 * Each LateUpdate compares a key built from the settings with the last one built, and regenerates
 * only when they differ. Outline gives the edge points, AddFan fills an outline as a fan for the
 * shadow and the body, and the border is a strip from the outer outline to an inset one; all three
 * go into one shared vertex, colour and triangle list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Builds a rounded-rectangle mesh into the MeshFilter: a shadow offset behind, the body with a
    /// vertical gradient (gradientColor0 at the top, gradientColor1 at the bottom) and a border
    /// ring borderSize wide inside its edge. It rebuilds when a parameter changes.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    public class RoundRectMesh : MonoBehaviour
    {
        [Serializable]
        public class RoundRect
        {
            public float borderRadius = 20f;
            public float borderSize = 4f;
            public Vector2 shadowPosition = new Vector2(0f, -8f);
            public Color gradientColor0 = Color.white;
            public Color gradientColor1 = Color.white;
            public Color borderColor = Color.black;
        }

        /// <summary>
        /// Each corner arc gets 8 segments, so 9 points, and every outline has 36 points.
        /// </summary>
        private const int cornerSegments = 8;
        private static readonly Color shadowColor = new Color(0f, 0f, 0f, 0.5f);

        public RoundRect roundRect = new RoundRect();
        public Vector2 size = new Vector2(400f, 300f);

        private string _builtFor;

        private void Start()
        {
            Rebuild();
        }

        private void LateUpdate()
        {
            Rebuild();
        }

        private void Rebuild()
        {
            // size lives outside roundRect, so JsonUtility leaves it out and it is appended to the
            // key by hand.
            var key = JsonUtility.ToJson(roundRect) + size;
            if (key == _builtFor)
            {
                return;
            }
            _builtFor = key;

            var vertices = new List<Vector3>();
            var colors = new List<Color>();
            var triangles = new List<int>();
            var outline = Outline(0f);
            if (roundRect.shadowPosition != Vector2.zero)
            {
                // The shadow is added before the body, so its triangles come first in the index
                // list.
                AddFan(outline, roundRect.shadowPosition, c => shadowColor, vertices, colors, triangles);
            }
            float half = size.y * 0.5f;
            // The blend runs from 0 at the bottom edge to 1 at the top: with size.y 300, half is
            // 150, and p.y 150 gives 1, which is gradientColor0; the centre, at p 0, gets the
            // midpoint colour.
            AddFan(outline, Vector2.zero, p => Color.Lerp(roundRect.gradientColor1, roundRect.gradientColor0, (p.y + half) / size.y), vertices, colors, triangles);
            if (roundRect.borderSize > 0f)
            {
                var inner = Outline(roundRect.borderSize);
                // Both outlines have the same point count, so point i of one pairs with point i of
                // the other, stored as outer at start+2i and inner at start+2i+1.
                int start = vertices.Count;
                for (int i = 0; i < outline.Count; i++)
                {
                    vertices.Add(outline[i]);
                    vertices.Add(inner[i]);
                    colors.Add(roundRect.borderColor);
                    colors.Add(roundRect.borderColor);
                    // The modulo makes the last pair join the first, which closes the ring.
                    int a = start + i * 2, b = start + (i + 1) % outline.Count * 2;
                    triangles.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            }

            var filter = GetComponent<MeshFilter>();
            var mesh = filter.sharedMesh ?? new Mesh { name = "RoundRect" };
            // Clearing first keeps the old triangles from pointing past the new vertex array while
            // it is replaced.
            mesh.Clear();
            mesh.vertices = vertices.ToArray();
            mesh.colors = colors.ToArray();
            mesh.triangles = triangles.ToArray();
            filter.sharedMesh = mesh;
        }

        // The edge inset by the given amount, counter-clockwise from the top-right corner.
        private List<Vector2> Outline(float inset)
        {
            float w = size.x * 0.5f - inset, h = size.y * 0.5f - inset;
            // Insetting the radius by the same amount keeps the corner centres in place: radius 20
            // and border 4 on a 400 wide rect both give a centre at x 180, so the ring keeps an
            // even width.
            float r = Mathf.Clamp(roundRect.borderRadius - inset, 0f, Mathf.Min(w, h));
            var points = new List<Vector2>();
            var centres = new[] { new Vector2(w - r, h - r), new Vector2(r - w, h - r), new Vector2(r - w, r - h), new Vector2(w - r, r - h) };
            for (int corner = 0; corner < 4; corner++)
            {
                for (int s = 0; s <= cornerSegments; s++)
                {
                    // Corner k sweeps angles from k quarter turns to k+1, starting at the
                    // top-right, so the four arcs follow one another counter-clockwise.
                    float a = (corner + (float)s / cornerSegments) * Mathf.PI * 0.5f;
                    points.Add(centres[corner] + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r);
                }
            }
            return points;
        }

        private static void AddFan(List<Vector2> outline, Vector2 offset, Func<Vector2, Color> color, List<Vector3> vertices, List<Color> colors, List<int> triangles)
        {
            int centre = vertices.Count;
            vertices.Add(offset);
            colors.Add(color(Vector2.zero));
            foreach (var p in outline)
            {
                vertices.Add(p + offset);
                colors.Add(color(p));
            }
            for (int i = 0; i < outline.Count; i++)
            {
                // Triangles go centre, next, current, the reverse of the outline's
                // counter-clockwise turn.
                triangles.AddRange(new[] { centre, centre + 1 + (i + 1) % outline.Count, centre + 1 + i });
            }
        }
    }
}
