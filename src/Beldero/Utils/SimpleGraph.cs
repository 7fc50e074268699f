/*
 * A general graph whose nodes hold data and keep one-way link lists, made mutual only when AddLink
 * is asked to. Nodes are removed softly: setting Valid to false stores cluster 0, every
 * enumerator, count and search skips such nodes, and Cleanup later drops them from the node list
 * and from the surviving nodes' links. Clusterize grows clusters breadth-first along links from
 * roots picked by StartingNode, numbers them from 1 in each node's Cluster, and returns a new
 * graph with one node per cluster, linked wherever members of two clusters are linked.
 */
using System;
using System.Collections.Generic;

namespace Beldero.Utils
{

    /// <summary>
    /// Простой граф общего вида
    /// </summary>
    public class SimpleGraph<T>
    {

        /// <summary>
        /// Последовательность корректных вершин графа
        /// </summary>
        public IEnumerable<Node> Nodes
        {
            get
            {
                foreach (var node in nodes)
                {
                    if (node.Valid)
                    {
                        yield return node;
                    }
                }
            }
        }

        /// <summary>
        /// Количество корректных вершин графа
        /// </summary>
        public int NodesCount
        {
            // Counted afresh on each read by scanning every stored node, invalid ones included.
            get
            {
                var res = 0;
                foreach (var node in nodes)
                {
                    if (node.Valid)
                    {
                        res++;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Схлопнуть граф: удалить пустышки между узлами, оставить только корректные вершины
        /// </summary>
        public void Cleanup()
        {
            // Walks backwards so RemoveAt never shifts an index still to be visited; each survivor
            // also drops its links to invalid nodes.
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                var node = nodes[i];
                if (!node.Valid)
                {
                    nodes.RemoveAt(i);
                }
                else
                {
                    node.Cleanup();
                }
            }

            nodes.TrimExcess();
        }

        /// <summary>
        /// Добавить вершину
        /// </summary>
        public Node Add(T data)
        {
            // No duplicate check is made; Find can be used first to reuse a node with equal data.
            var node = new Node(data);
            nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Найти вершину с похожими данными
        /// </summary>
        public Node Find(T data)
        {
            // Linear scan returning the first valid node whose Data equals the argument, or null.
            foreach (var node in nodes)
            {
                if (node.Valid && node.Data.Equals(data))
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Вернуть лучшую вершину для старта (например в случае рекурсивного обхода графа)
        /// </summary>
        public static Node StartingNode(IEnumerable<Node> nodes, bool cluster_only = false)
        {
            // Picks the valid node with the fewest links (or, with cluster_only, the fewest
            // same-cluster links); the strict comparisons keep the first node on ties. With no
            // valid node the result is null.
            Node best_node = null, best_links_node = null;
            int best_links = int.MaxValue;
            int best_cluster_links = int.MaxValue;

            foreach (var node in nodes)
            {
                if (node.Valid)
                {
                    if (best_node == null || (cluster_only
                        ? node.ClusterLinksCount < best_links
                        : node.LinksCount < best_links))
                    {
                        best_node = node;
                        best_links = cluster_only
                            ? node.ClusterLinksCount
                            : node.LinksCount;
                        // A count of zero cannot be beaten, so the scan stops early.
                        if (best_links == 0)
                        {
                            return best_node;
                        }
                    }

                    // In the default mode the node with the fewest same-cluster links is tracked
                    // as well.
                    if (!cluster_only)
                    {
                        var cluster_links = node.ClusterLinksCount;
                        if (best_links_node == null || cluster_links < best_cluster_links)
                        {
                            best_links_node = node;
                            best_cluster_links = cluster_links;
                        }
                    }
                }
            }

            // Example: A has 3 links, 1 in its cluster; B has 2 links, both in its cluster.
            // best_node is B (2), best_links_node is A (1), and since 1 < 2, A is returned.
            if (!cluster_only && best_cluster_links < best_links)
            {
                return best_links_node;
            }
            return best_node;
        }

        /// <summary>
        /// Разбить граф на кластеры данных по указанному алгоритму
        /// </summary>
        public SimpleGraph<List<Node>> ClusterizeData(
            Func<T, T, bool> same_as,
            bool successive = true
            )
        {
            // Adapts a predicate on data into the node predicate Clusterize expects, ignoring the
            // cluster list.
            return Clusterize((node0, node1, clusters) => same_as(node0.Data, node1.Data), successive);
        }

        public SimpleGraph<List<Node>> ClusterizeData(
            Func<T, T, List<List<Node>>, bool> same_as,
            bool successive = true
            )
        {
            return Clusterize((node0, node1, clusters) => same_as(node0.Data, node1.Data, clusters), successive);
        }

        /// <summary>
        /// Разбить граф на кластеры, сгрупированные по тому или иному признаку
        /// </summary>
        public SimpleGraph<List<Node>> Clusterize(
            Func<Node, Node, List<List<Node>>, bool> same_as,
            bool successive = true
            )
        {
            // clusters[i] holds the nodes of cluster number i + 1.
            List<List<Node>> clusters = new List<List<Node>>();

            var left_nodes = new HashSet<Node>();
            foreach (var node in Nodes)
            {
                // Only valid nodes take part; every one starts unassigned (-1).
                node.Cluster = -1;

                left_nodes.Add(node);
            }

            var start_node = StartingNode(left_nodes);
            // Neighbours rejected by a cluster are kept here as preferred roots for later
            // clusters, so new clusters start next to finished ones.
            var other_nodes = new HashSet<Node>();

            int cluster_count = 0;
                // Each pass assigns at least the root, so the loop ends once every valid node has
                // a cluster.
                while (left_nodes.Count != 0)
            {
                List<Node> cluster = new List<Node>();
                var cluster_set = new HashSet<Node>();
                clusters.Add(cluster);
                cluster_count++;
                var cluster_root = start_node;

                // The result is discarded; this call shows the predicate the new root while the
                // last list in clusters is still empty.
                same_as(cluster_root, cluster_root, clusters);

                cluster_root.Cluster = cluster_count;
                cluster.Add(cluster_root);
                cluster_set.Add(cluster_root);

                left_nodes.Remove(cluster_root);
                other_nodes.Remove(cluster_root);

                start_node = null;
                // Indexed rather than foreach because the list grows while it is walked, so newly
                // added members also have their links examined: a breadth-first flood.
                for (int i = 0; i < cluster.Count; i++)
                {
                    var node1 = cluster[i];

                    foreach (var node2 in node1.Links)
                    {
                        // Nodes already placed in any cluster are never reconsidered.
                        if (node2.Cluster != -1 || cluster_set.Contains(node2))
                        {
                            continue;
                        }

                        if (!same_as(node1, node2, clusters))
                        {
                            // With successive, the last rejected neighbour becomes the next root;
                            // otherwise the next root comes from StartingNode below.
                            if (successive)
                            {
                                start_node = node2;
                                other_nodes.Add(node2);
                            }

                            continue;
                        }

                        // Example: a chain a-b-c holding 1, 1, 2 with equality as the predicate:
                        // starting at a, b joins cluster 1 and c is rejected, so c roots cluster
                        // 2.
                        node2.Cluster = cluster_count;
                        cluster.Add(node2);
                        cluster_set.Add(cluster_root);

                        left_nodes.Remove(node2);
                        other_nodes.Remove(node2);
                    }
                }

                // A rejected neighbour that another member took in has a cluster by now.
                if (start_node != null && start_node.Cluster != -1)
                {
                    start_node = null;
                }
                // Falls back to the best remaining rejected neighbour, then to any unassigned
                // node; both sets hold only unassigned nodes, because assigned ones are removed
                // from them.
                if (start_node == null)
                {
                    start_node = StartingNode(other_nodes);
                }
                if (start_node == null)
                {
                    start_node = StartingNode(left_nodes);
                }
            }


            // Cluster graph node i carries clusters[i], so its index equals cluster number minus
            // one.
            var clusters_graph = new SimpleGraph<List<Node>>();

            for (int i = 0; i < clusters.Count; i++)
            {
                clusters_graph.Add(clusters[i]);
            }

            for (int i = 0; i < clusters.Count; i++)
            {
                var cluster0 = clusters[i];
                var clusters_node0 = clusters_graph.nodes[i];

                foreach (var node0 in cluster0)
                {
                    foreach (var node1 in node0.Links)
                    {
                        // Cluster numbers start at 1, hence the minus one; links inside one
                        // cluster resolve to the same node and AddLink ignores self-links, while
                        // repeated pairs are ignored as duplicates.
                        var clusters_node1 = clusters_graph.nodes[node1.Cluster - 1];
                        clusters_node0.AddLink(clusters_node1, true);
                    }
                }
            }

            return clusters_graph;
        }

        /// <summary>
        /// Holds invalid nodes as well until Cleanup removes them.
        /// </summary>
        private List<Node> nodes = new List<Node>();

        /// <summary>
        /// Вершина простого графа общего вида
        /// Обеспечивает возможность работы с данными, хранящимися в вершине графа
        /// </summary>
        public class Node
        {
            public T Data;

            /// <summary>
            /// The setter turns any value below 1 into -1, so 0 (invalid) can be set only through
            /// Valid; assigning Cluster to an invalid node overwrites the 0 and makes it valid
            /// again.
            /// </summary>
            public int Cluster
            {
                get => cluster;
                set
                {
                    cluster = value >= 1 ? value : -1;
                }
            }
            /// <summary>
            /// -1 means no cluster, 0 means invalid, and 1 or more is a cluster number.
            /// </summary>
            int cluster = -1;

            public Node(T data)
            {
                Data = data;
            }

            /// <summary>
            /// Setting true is ignored; setting false leaves the node in lists and link lists,
            /// hidden from every enumerator until Cleanup.
            /// </summary>
            public bool Valid
            {
                get => cluster != 0;
                set
                {
                    if (!value)
                    {
                        cluster = 0;
                    }
                }
            }

            public IEnumerable<Node> Links
            {
                get
                {
                    if (links != null)
                        foreach (var link in links)
                        {
                            if (link.Valid)
                            {
                                yield return link;
                            }
                        }
                }
            }

            /// <summary>
            /// Null until the first accepted AddLink, and set back to null by Cleanup when no valid
            /// link remains.
            /// </summary>
            private List<Node> links;

            public int LinksCount
            {
                get
                {
                    if (links == null)
                    {
                        return 0;
                    }

                    var res = 0;
                    foreach (var link in links)
                    {
                        if (link.Valid)
                        {
                            res++;
                        }
                    }
                    return res;
                }
            }

            /// <summary>
            /// Схлопнуть граф: удалить пустышки между узлами, оставить только корректные вершины
            /// </summary>
            public void Cleanup()
            {
                if (links == null)
                {
                    return;
                }

                for (int i = links.Count - 1; i >= 0; i--)
                {
                    if (!links[i].Valid)
                    {
                        links.RemoveAt(i);
                    }
                }


                // Returning the list to null keeps empty nodes as cheap as never-linked ones; the
                // other members all treat null as no links.
                if (links.Count == 0)
                {
                    links = null;
                    return;
                }
                links.TrimExcess();
            }

            /// <summary>
            /// Counts valid links whose cluster value equals this node's; before clustering every
            /// node holds -1, so all valid links count.
            /// </summary>
            public int ClusterLinksCount
            {
                get
                {
                    if (links == null)
                    {
                        return 0;
                    }

                    var res = 0;
                    foreach (var link in links)
                    {
                        if (link.Valid && link.cluster == cluster)
                        {
                            res++;
                        }
                    }
                    return res;
                }
            }

            /// <summary>
            /// Returns the first valid neighbour other than prev (compared by reference), limited
            /// to this node's cluster when asked; passing the node just left lets a caller step
            /// along a chain. Null when none fits.
            /// </summary>
            public Node Other(Node prev, bool cluster_only = false)
            {
                if (links == null)
                {
                    return null;
                }

                foreach (var link in links)
                {
                    if (link.Valid && link != prev)
                    {
                        if (!cluster_only || link.cluster == cluster)
                        {
                            return link;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// The same as above, except that every node in the set is excluded, which lets a
            /// caller skip all nodes already visited.
            /// </summary>
            public Node Other(HashSet<Node> prev, bool cluster_only = false)
            {
                if (links == null)
                {
                    return null;
                }

                foreach (var link in links)
                {
                    if (link.Valid && !prev.Contains(link))
                    {
                        if (!cluster_only || link.cluster == cluster)
                        {
                            return link;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Ищет смежную вершину с похожими данными
            /// </summary>
            public Node FindLink(T data)
            {
                // Searches only this node's own links, with the same Data.Equals test as Find.
                if (links == null)
                {
                    return null;
                }

                foreach (var link in links)
                {
                    if (link.Valid && link.Data.Equals(data))
                    {
                        return link;
                    }
                }

                return null;
            }

            /// <summary>
            /// Добавляет вершину в смежные
            /// </summary>
            public void AddLink(Node node, bool bidirectional = false)
            {
                // Self, null and invalid targets are refused, and an existing link is not added
                // twice.
                if (node == this)
                {
                    return;
                }
                if (node == null)
                {
                    return;
                }
                if (!node.Valid)
                {
                    return;
                }

                if (links == null)
                {
                    links = new List<Node>();
                }
                else if (links.Contains(node))
                {
                    return;
                }

                links.Add(node);

                if (bidirectional)
                {
                    // The reverse call passes bidirectional as false, so the recursion stops after
                    // one step; if the reverse link already exists, that call returns at the
                    // Contains check.
                    node.AddLink(this);
                }
            }
            
            /// <summary>
            /// Удаляет вершину из смежных
            /// </summary>
            public void RemoveLink(Node node, bool bidirectional = false)
            {
                if (node == this)
                {
                    return;
                }
                if (node == null)
                {
                    return;
                }

                if (links != null)
                {
                    // Removal does not check validity, so links to invalid nodes can also be
                    // removed here.
                    links.Remove(node);
                }

                if (bidirectional)
                {
                    node.RemoveLink(this);
                }
            }

            /// <summary>
            /// Проверить вершину на наличие в смежных
            /// </summary>
            public bool LinkedTo(Node node, bool self_linked = false)
            {
                if (node == this)
                {
                    // A node is never stored in its own links, so self-linkage is decided by the
                    // flag alone.
                    return self_linked;
                }
                if (node == null)
                {
                    return false;
                }
                // An invalid node counts as not linked even if it is still in the list.
                if (!node.Valid)
                {
                    return false;
                }

                if (links == null)
                {
                    return false;
                }

                foreach (var link in links)
                {
                    if (link == node)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Проверить на наличие в смежных хотя бы одну вершину из нескольких
            /// </summary>
            public bool LinkedToAny(IEnumerable<Node> nodes, bool self_linked = false)
            {
                if (links == null)
                {
                    return false;
                }

                // Invalid candidates are skipped; the first candidate found in the links returns
                // true.
                foreach (var node in nodes)
                {
                    if (node.Valid)
                    {
                        if (self_linked && node == this)
                        {
                            return true;
                        }

                        foreach (var link in links)
                        {
                            if (link == node)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Проверить на наличие в смежных все вершины из нескольких
            /// </summary>
            public bool LinkedToAll(IEnumerable<Node> nodes, bool self_linked = false)
            {
                if (links == null)
                {
                    return false;
                }

                // ok starts false, so an empty candidate set, or one whose nodes are all invalid,
                // gives false.
                bool ok = false;
                foreach (var node in nodes)
                {
                    if (node.Valid)
                    {
                        ok = false;

                        if (self_linked && node == this)
                        {
                            ok = true;

                        }
                        else
                        {
                            foreach (var link in links)
                            {
                                if (link == node)
                                {
                                    ok = true;
                                    break;
                                }
                            }
                        }

                        // The first valid candidate not found among the links ends the check with
                        // false.
                        if (!ok)
                        {
                            return false;
                        }
                    }
                }

                return ok;
            }
        }
    }
}
