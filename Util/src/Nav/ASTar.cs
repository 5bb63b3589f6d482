/*
 * Finds a chain of adjacent navmesh triangles from the triangle holding a start point to the one
 * holding a goal point, using A* over triangles. Node records live in one array indexed by
 * triangle id, allocated on the first search and reused after that. A search counter stamps each
 * node, so state left over from earlier searches is reset lazily in GetNode instead of clearing
 * the whole array. Search expands triangles from a heap keyed on cost so far plus the
 * straight-line distance from triangle centre to goal. SearchPath then walks the prev links back
 * from the goal to build the result list.
 */
using System;
using System.Collections.Generic;

namespace Nav
{
    public class AStar
    {
        /// <summary>
        /// Per-triangle search record; its fields are only meaningful while searchId equals the
        /// current m_searchId.
        /// </summary>
        class Node
        {
            public const int UNVISIT = 0;
            public const int OPEN = 1;
            public const int CLOSED = 2;

            int m_triangleId;

            public int triangleId
            {
                get { return m_triangleId; }
            }

            /// <summary>
            /// Search number this node's state belongs to; fresh nodes start at 0, which no search
            /// ever uses.
            /// </summary>
            public int searchId;

            public int state;
            /// <summary>
            /// Triangle id of the predecessor on the best known route, or -1 for the start and for
            /// cleared nodes.
            /// </summary>
            public int prev;
            /// <summary>
            /// Edge crossed to enter this triangle, stored as the reversed side of the predecessor;
            /// Funnel walks these edges in path order.
            /// </summary>
            public NavMesh.Edge edge;

            // costSoFar is known accurate cost from start to this point
            public Fixed costSoFar;

            // 估算到终点的开销
            public Fixed estimatedCostToEnd;

            /// <summary>
            /// Key used by the open heap's comparer.
            /// </summary>
            public Fixed totalCost
            {
                get
                {
                    return costSoFar + estimatedCostToEnd;
                }
            }


            public Node(int id)
            {
                m_triangleId = id;
            }


            public void Clear()
            {
                state = UNVISIT;
                prev = -1;
            }
        }

        private Navigate m_nav;
        private Node[] m_nodes;

        /// <summary>
        /// Open set, ordered through the comparer passed in the constructor on totalCost.
        /// </summary>
        private Util.BinaryStack<Node> m_opens;

        private int m_searchId;

        public AStar(Navigate nav)
        {
            m_nav = nav;
            m_opens = new Util.BinaryStack<Node>((x, y) =>
                {
                    return x.totalCost.CompareTo(y.totalCost);
                });
        }

        /// <summary>
        /// Returns false when either point lies in no triangle of the mesh.
        /// </summary>
        internal bool SearchPath(FEVector2D from, FEVector2D to, LinkedList<AStarNode> path)
        {
            // 查找所在三角形
            var fromTriangle = m_nav.FindTriangle(from);
            if (fromTriangle == null) return false;
            var toTriangle = m_nav.FindTriangle(to);
            if (toTriangle == null) return false;
            return SearchPath(from, fromTriangle, to, toTriangle, path);
        }


        internal bool SearchPath(FEVector2D from, NavMesh.Triangle fromTriangle,
            FEVector2D to, NavMesh.Triangle toTriangle,
            LinkedList<AStarNode> path)
        {
            // Sized from the mesh's triangle count on first use, so node ids match triangle ids.
            if (m_nodes == null)
            {
                m_nodes = new Node[m_nav.triangleCount];
                for (int i = 0; i < m_nodes.Length; i++)
                {
                    m_nodes[i] = new Node(i);
                }
            }

            if (fromTriangle == null || toTriangle == null) return false;

            Node tonode = Search(fromTriangle, to, toTriangle);
            if (tonode != null)
            {
                // Walks prev links from the goal back to the start, inserting at the front so the
                // list reads start to goal. The start triangle itself is not added, so when both
                // points share a triangle the list stays empty but true is returned.
                while (tonode.triangleId != fromTriangle.id)
                {
                    path.AddFirst(new AStarNode() { triangleId = tonode.triangleId, edge = tonode.edge });
                    tonode = m_nodes[tonode.prev];
                }
                return true;
            }

            return false;

        }


        /// <summary>
        /// Returns the node for a triangle, clearing its state first if it was last touched by a
        /// different search.
        /// </summary>
        private Node GetNode(int face)
        {
            Node node = m_nodes[face];
            if (node.searchId != m_searchId)
            {
                node.Clear();
                node.searchId = m_searchId;
            }
            return node;
        }


        private Fixed Estimate(NavMesh.Triangle tri, FEVector2D to)
        {
            // 此处考虑的是中心位置到目标点的距离
            return (tri.center - to).magnitude;
        }

        private Node Search(NavMesh.Triangle fromTriangle, FEVector2D to, NavMesh.Triangle toTriangle)
        {
            // Advances the search stamp; if the increment would wrap to zero or below it restarts
            // at 1, so the default stamp 0 never matches.
            m_searchId = m_searchId + 1 <= 0 ? 1 : m_searchId + 1;

            m_opens.Clear();

            Node from = GetNode(fromTriangle.id);
            from.state = Node.OPEN;
            from.prev = -1;
            // 起点的已经过代价为0
            from.costSoFar = Fixed.Zero;
            from.estimatedCostToEnd = Estimate(fromTriangle, to);
            m_opens.Add(from);

            while (m_opens.count > 0)
            {
                // 获取估算所需代价最小的结点
                var n = m_opens.Pop();
                n.state = Node.CLOSED;

                if (n.triangleId == toTriangle.id)
                {
                    return n;
                }

                // The reversed pair (idx2, idx1) of each side is looked up to find the triangle
                // across it; null means none is found there and the side is skipped.
                var p = m_nav.FindTriangle(n.triangleId);
                for (int i = 0; i < p.indices.Length; i++)
                {
                    int idx1 = p.indices[i];
                    // The modulo 3 assumes three indices per triangle.
                    int idx2 = p.indices[(i + 1) % 3];

                    NavMesh.Edge edge = new NavMesh.Edge(idx2, idx1);
                    var mp = m_nav.FindTriangle(edge);
                    if (mp == null) continue;

                    // 已走过的代价
                    var costSoFar = n.costSoFar + m_nav.Distance(n.edge, idx2, idx1);

                    Node m = GetNode(mp.id);
                    if (m.state == Node.CLOSED)
                    {
                        if (m.costSoFar <= costSoFar) continue;
                    }
                    else if (m.state == Node.OPEN)
                    {
                        if (m.costSoFar <= costSoFar) continue;

                        // The heap entry is found by a linear scan, removed and re-added so its
                        // position reflects the lowered cost.
                        int index = m_opens.Find((it) => it.triangleId == mp.id);
                        m_opens.Remove(index);

                        m.costSoFar = costSoFar;
                        m.prev = n.triangleId;
                        m.edge = edge;
                        m_opens.Add(m);
                    }
                    else
                    {
                        m.state = Node.OPEN;
                        m.costSoFar = costSoFar;
                        m.estimatedCostToEnd = Estimate(mp, to);
                        m.prev = n.triangleId;
                        m.edge = edge;

                        m_opens.Add(m);
                    }

                }
            }
            return null;
        }
    }

    internal class AStarNode
    {
        public int triangleId;
        public NavMesh.Edge edge;
    }
}
