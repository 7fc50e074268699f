/*
 * Builds an adjacency structure from a flat index list, read as triangles (three indices each),
 * line segments (two) or bare vertices. Each index maps to one Vertex, and an edge between two
 * vertices is one shared object found through the vertex edge lists, so every edge keeps the
 * triangles that use it. EdgesOfRank filters edges by that triangle count, and CreateEdgesOfRank
 * turns the result into a new line-mode graph, for example the outline of a triangle mesh at rank
 * 1.
 */
using System.Collections.Generic;

namespace Beldero.Utils
{
    /// <summary>
    /// График ГРИД
    /// </summary>
    public class GraphMesh
    {

        /// <summary>
        /// Keyed by the index value, so repeated indices resolve to one Vertex.
        /// </summary>
        public Dictionary<int, Vertex> verts_map = new Dictionary<int, Vertex>();
        public Dictionary<int, Vertex>.ValueCollection vertices { get => verts_map.Values; }
        /// <summary>
        /// A side shared by two triangles is stored once.
        /// </summary>
        public HashSet<Edge> edges = new HashSet<Edge>();
        public List<Triangle> triangles = new List<Triangle>();

        /// <summary>
        /// Создать ГРИД
        /// </summary>
        /// <param name="indices">Массив индексов вершин</param>
        /// <param name="mode">Режим: 2 = линии, 3 = треугольники, иначе только вершины</param>
        public GraphMesh(IList<int> indices, int mode = 3)
        {
            if (mode == 3) // Создать треугольники
            {
                // The count is expected to be a multiple of 3 (of 2 in line mode); a trailing
                // partial group reads past the end of the list.
                for (int i = 0; i < indices.Count; i += 3)
                {
                    var tri = new Triangle(TryAddVertex(indices[i]), TryAddVertex(indices[i + 1]), TryAddVertex(indices[i + 2]));
                    // The Triangle constructor has already attached itself to these edges; this
                    // only registers edges not yet in the set.
                    if (!edges.Contains(tri.e0)) edges.Add(tri.e0);
                    if (!edges.Contains(tri.e1)) edges.Add(tri.e1);
                    if (!edges.Contains(tri.e2)) edges.Add(tri.e2);
                    triangles.Add(tri);
                }
            }
            else
            if (mode == 2) // Создать линии
            {
                for (int i = 0; i < indices.Count; i += 2)
                {
                    // GetEdge returns the existing edge for the pair or creates one, so a repeated
                    // or reversed segment resolves to the same Edge.
                    var edge = TryAddVertex(indices[i]).GetEdge(TryAddVertex(indices[i + 1]));
                    if (!edges.Contains(edge)) edges.Add(edge);
                }
            }
            else // Создать вершины
            {
                for (int i = 0; i < indices.Count; i++) TryAddVertex(indices[i]);
            }
        }


        private Vertex TryAddVertex(int i)
        {
            Vertex res;
            // Returns the stored vertex for this index, or creates and stores one.
            if (verts_map.TryGetValue(i, out res))
            {
                return res;
            }

            res = new Vertex(i);
            verts_map.Add(i, res);
            return res;
        }

        public static GraphMesh CreateEdgesOfRank(int[] indices, int n_min, int n_max = -1)
        {
            var graph = new GraphMesh(indices); // Создать ГРИД с вершинами и треугольниками

            var new_indeces = new List<int>(); // Запомнить индексы линий, которые попали в ранг
            // Example: triangles (0,1,2) and (2,1,3) share edge 1-2 (rank 2); with n_min 1 the
            // edges 0-1, 2-0, 1-3 and 3-2 are kept, in the set's enumeration order.
            foreach (var edge in graph.EdgesOfRank(n_min, n_max))
            {
                new_indeces.Add(edge.v0.id);
                new_indeces.Add(edge.v1.id);
            }

            // Line mode rebuilds fresh vertices and edges, so the result's edges have empty
            // triangle lists.
            return new GraphMesh(new_indeces.ToArray(), 2); // Создать ГРИД с линиями, попавшими в ранг
        }

        /// <summary>
        /// Вернуть список линий, которые принадлежат n_min..n_max граням (т.е. ранг линии)
        /// </summary>
        public IEnumerable<Edge> EdgesOfRank(int n_min, int n_max = -1)
        {
            // A negative n_max means exactly rank n_min.
            if (n_max < 0)
                n_max = n_min;
            foreach (var edge in edges) // Найти линии
            {
                // The rank is the number of triangles using the edge: 1 for a boundary edge, 2 for
                // an edge shared by two triangles, 0 for edges built in line mode.
                var n = edge.triangles.Count;
                if (n >= n_min && n <= n_max)
                {
                    yield return edge;
                }
            }
        }

        /// <summary>
        /// Вершина ГРИД
        /// </summary>
        public class Vertex
        {
            public int id;
            /// <summary>
            /// Filled by the Edge constructor with each edge that touches this vertex.
            /// </summary>
            public List<Edge> edges = new List<Edge>();

            public Vertex(int id)
            {
                this.id = id;
            }

            /// <summary>
            /// The hash is the index itself, matching Equals, which compares ids only.
            /// </summary>
            public override int GetHashCode()
            {
                return id;
            }

            public bool Equals(Vertex other)
            {
                return id.Equals(other.id);
            }

            public Edge GetEdge(Vertex other)
            {
                // Other gives the far endpoint of each edge, so the pair is matched by id
                // whichever way round the edge was created.
                for (int i = 0; i < edges.Count; i++)
                {
                    var edge = edges[i];
                    if (edge.Other(this).Equals(other))
                    {
                        return edge;
                    }
                }

                // The new Edge adds itself to both vertices' lists, so the next call for the same
                // pair returns it.
                return new Edge(this, other);
            }

            /// <summary>
            /// Вернуть первую линию вершины, отличную от данной
            /// </summary>
            public Edge OtherEdge(Edge e)
            {
                for (int i = 0; i < edges.Count; i++)
                {
                    var edge = edges[i];
                    if (!edge.Equals(e))
                    {
                        return edge;
                    }
                }

                // Null when every edge of this vertex equals e, or when it has no edges.
                return null;
            }
        }

        /// <summary>
        /// Линия ГРИД
        /// </summary>
        public class Edge
        {
            public Vertex v0;
            public Vertex v1;
            /// <summary>
            /// Filled by the Triangle constructor; its count is the edge's rank.
            /// </summary>
            public List<Triangle> triangles = new List<Triangle>();
            public Edge(Vertex v0, Vertex v1)
            {
                this.v0 = v0;
                this.v1 = v1;
                v0.edges.Add(this);
                v1.edges.Add(this);
            }

            public override int GetHashCode()
            {
                // XOR makes the hash independent of endpoint order, matching Equals, which accepts
                // both orders.
                return v0.GetHashCode() ^ v1.GetHashCode();
            }

            public bool Equals(Edge other)
            {
                return v0.Equals(other.v0) && v1.Equals(other.v1)
                    || v0.Equals(other.v1) && v1.Equals(other.v0);
            }

            /// <summary>
            /// Для данной вершины линии вернуть другую вершину линии
            /// </summary>
            public Vertex Other(Vertex v)
            {
                if (v.Equals(v0))
                {
                    return v1;
                }
                else if (v.Equals(v1))
                {
                    return v0;
                }

                // Null when v is neither endpoint.
                return null;
            }
        }

        /// <summary>
        /// Треугольник ГРИД
        /// </summary>
        public class Triangle
        {
            public Vertex v0;
            public Vertex v1;
            public Vertex v2;
            public Edge e0;
            public Edge e1;
            public Edge e2;
            public Triangle(Vertex v0, Vertex v1, Vertex v2)
            {
                this.v0 = v0;
                this.v1 = v1;
                this.v2 = v2;
                // Sides run v0-v1, v1-v2 and v2-v0; each reuses an existing edge for that pair,
                // and adding this triangle raises its rank.
                e0 = v0.GetEdge(v1);
                e0.triangles.Add(this);
                e1 = v1.GetEdge(v2);
                e1.triangles.Add(this);
                e2 = v2.GetEdge(v0);
                e2.triangles.Add(this);
            }

            public override int GetHashCode()
            {
                // The XOR hash ignores vertex order while Equals compares position by position, so
                // a rotated copy hashes the same but is not equal.
                return v0.GetHashCode() ^ v1.GetHashCode() ^ v2.GetHashCode();
            }

            public bool Equals(Triangle other)
            {
                return v0.Equals(other.v0) && v1.Equals(other.v1) && v2.Equals(other.v2);
            }
        }

    }
}
