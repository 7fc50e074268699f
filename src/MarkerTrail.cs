/*
 * Builds a dynamic mesh with one textured quad per trail segment. AddSegment appends segments and
 * fills gaps with interpolated ones. Rebuild regenerates the vertices on each call, with an
 * optional per-segment jitter, and rewrites UVs and triangles only when the segment count has
 * changed.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter),typeof(MeshRenderer))]
public class MarkerTrail : MonoBehaviour
{
    public List<TrailSegment> segments;

    /// <summary>
    /// Largest gap between segments, as a fraction of size, before filler segments are added.
    /// </summary>
    public float min_shift = 0.1f;

    private Mesh mesh;
    private int last_count;

    // Use this for initialization
    void Start()
    {
        // Start empties the list and prepares a dynamic mesh on the MeshFilter.
        segments = new List<TrailSegment>();
        var mshf = GetComponent<MeshFilter>();
        if (mshf == null)
        {
            mshf = gameObject.AddComponent<MeshFilter>();
        }
        mesh = mshf.mesh;
        if (mesh == null)
        {
            mesh = new Mesh();
            mshf.mesh = mesh;
        }
        mesh.MarkDynamic();
    }


    public void AddSegment(Vector3 pos, float size, bool interpolate=true)
    {
        // Positions are flattened to z = 0.
        pos.z = 0;
        if (segments.Count > 0 && interpolate)
        {
            var last = segments[segments.Count - 1];
            var d = (pos - last.pos).magnitude;
            // n is the gap counted in steps of size*min_shift: size 1, min_shift 0.1 and a gap of
            // 0.35 give n = 3.5, rounded to 4 segments at t = 0.25, 0.5, 0.75 and 1. A gap under
            // one step adds nothing, so the point is dropped.
            var n = d / (size * min_shift);
            if (n >= 1)
            {
                //make sure that two consecutive segments don't offset each other more than they overlap
                int s = Mathf.RoundToInt(n);
                for (int i = 0; i < s; i++)
                {
                    float t = (i + 1f) / s;
                    segments.Add(new TrailSegment(
                         Vector3.Lerp(last.pos, pos, t),
                         Mathf.Lerp(last.size, size, t)
                         ));
                }
            }
        }
        else
        {
            segments.Add(new TrailSegment(pos, size));
        }
    }

    public void Rebuild(float phase=0, float amplitude=0)
    {
        // A changed count invalidates the index buffer, so the mesh is cleared before new arrays
        // are set.
        if (segments.Count != last_count)
        {
            mesh.Clear();
        }

        if (segments.Count == 0)
            return;

        var v = new List<Vector3>(); //verts
        var u = new List<Vector2>(); //uv
        var t = new List<int>(); //triangles

        foreach (var s in segments)
        {
            s.AddSprite(v, u, t, phase, amplitude);
        }

        // Vertices are set on every call because the jitter moves them; UVs and triangles depend
        // only on the count.
        mesh.vertices = v.ToArray();
        if (segments.Count != last_count)
        {
            mesh.uv = u.ToArray();
            mesh.triangles = t.ToArray();
        }

        last_count = segments.Count;
    }

    public class TrailSegment
    {
        public Vector3 pos;
        public float size;

        public Vector2 phase;

        public TrailSegment(Vector3 pos, float size)
        {
            this.pos = pos;
            this.size = size;
            // A random per-axis phase between 0 and 2π keeps the segments jittering out of step.
            phase = new Vector2(Random.value, Random.value) * Mathf.PI * 2;
        }

        public void AddSprite(List<Vector3> vertices, List<Vector2> uv, List<int> triangles, float phase, float amplitude)
        {
            // Offset of up to amplitude*size on each axis, driven by the shared phase argument.
            Vector3 shift = new Vector3(Mathf.Sin(this.phase.x + phase), Mathf.Sin(this.phase.y + phase), 0) * amplitude * size;

            // The quad has half-width size and is centred at pos; u is the index of its first
            // vertex.
            int u = vertices.Count;
            vertices.Add(pos + new Vector3(-size, -size) + shift);    //bottom-left
            uv.Add(new Vector2(0, 0));

            vertices.Add(pos + new Vector3(size, -size) + shift);     //bottom-right
            uv.Add(new Vector2(1, 0));

            vertices.Add(pos + new Vector3(-size, size) + shift);     //top-left
            uv.Add(new Vector2(0, 1));

            vertices.Add(pos + new Vector3(size, size) + shift);      //top-right
            uv.Add(new Vector2(1, 1));

            triangles.Add(u + 1);
            triangles.Add(u + 0);
            triangles.Add(u + 2);

            triangles.Add(u + 2);
            triangles.Add(u + 3);
            triangles.Add(u + 1);
        }
    }
}
