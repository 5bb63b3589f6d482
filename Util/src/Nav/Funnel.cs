/*
 * Turns the triangle corridor from AStar into a waypoint list by funnel string-pulling. The funnel
 * state in cur holds an apex oo and the current left and right boundary vertices. Each crossed
 * edge either narrows one side, or, when its new vertex falls outside the funnel, makes a boundary
 * vertex the new apex and emits it as a waypoint. Waypoints gather in tempPath, where AddPoint
 * merges points closer than LIMIT in squared distance, and EndProcess handles the goal and copies
 * the path out. Caculate must run first, as it resets tempPath and cur.
 */
using System;
using System.Collections.Generic;

namespace Nav
{
    public class Funnel
    {
        /// <summary>
        /// Squared-distance threshold, used both to merge near-duplicate waypoints and to keep the
        /// funnel closed on edges with an endpoint too near the apex.
        /// </summary>
        static readonly Fixed LIMIT = Fixed.Th3;

        /// <summary>
        /// Funnel state: apex oo plus the left and right boundary vertices by position and mesh
        /// index.
        /// </summary>
        class F
        {
            public FEVector2D oo;
            public FEVector2D leftVex;
            public FEVector2D righVex;
            public int leftIdx;
            // 记录存储的是顶点在 verternList中的序号
            public int righIdx;
            public bool Contains(int idx)
            {
                return idx == leftIdx || idx == righIdx;
            }
        }

        Navigate m_nav;

        F cur;

        /// <summary>
        /// Reused across calls and cleared at the start of each Caculate.
        /// </summary>
        public LinkedList<FEVector2D> tempPath = new LinkedList<FEVector2D>();

        public Funnel(Navigate nav)
        {
            m_nav = nav;
        }

        void VisitEdge(NavMesh.Edge edge)
        {
            // Both sides are -1 until the funnel opens. idx is the edge vertex already on a funnel
            // side, and newIdx is the new vertex.
            if (cur.leftIdx >= 0 && cur.righIdx >= 0)
            {
                // If neither endpoint is on the funnel, newIdx is idx1 and idx is idx2.
                int newIdx = cur.Contains(edge.idx1) ? edge.idx2 : edge.idx1;
                int idx = cur.Contains(edge.idx1) ? edge.idx1 : edge.idx2;

                var oth = m_nav.GetPos(newIdx);
                var oov = m_nav.GetPos(idx);

                // p1 relates the left side to the new vertex, and p2 relates the new vertex to the
                // right side. A product of zero or more means the vertex lies between the sides,
                // so the funnel narrows.
                Fixed p1 = FEVector2D.Det(cur.leftVex - cur.oo, oth - cur.oo);
                Fixed p2 = FEVector2D.Det(oth - cur.oo, cur.righVex - cur.oo);
                // 两条边夹住了边
                if (p1 * p2 >= 0)
                {
                    // If the edge holds the left vertex, the new vertex replaces the right side,
                    // otherwise the left side.
                    if (edge.Contains(cur.leftIdx))
                    { // 说明是右边界，重复更新
                        cur.righIdx = newIdx;
                        cur.righVex = oth;
                    }
                    else
                    { // 说明是左边界，重复更新
                        cur.leftIdx = newIdx;
                        cur.leftVex = oth;
                    }
                }
                else
                {
                    // The new vertex lies outside the funnel; p1 < 0 picks the branch that can
                    // move the apex to the left vertex.
                    bool isLeft = p1 < 0;
                    if (isLeft)
                    { // edge右夹角在外部
                        // When the shared vertex is the right one, only leftIdx is changed and no
                        // waypoint is emitted.
                        if (cur.righIdx == idx)
                        {
                            cur.leftIdx = newIdx;
                        }
                        else
                        {
                            // 更新位置
                            cur.oo = cur.leftVex;

                            cur.righIdx = newIdx;
                            cur.righVex = oth;
                            
                            cur.leftVex = m_nav.GetPos(cur.leftIdx);

                            AddPoint(cur.oo);
                        }
                    }
                    else
                    { // edge左夹角在外部
                        if (cur.leftIdx == idx)
                        {
                            cur.righIdx = newIdx;
                        }
                        else
                        {
                            cur.oo = cur.righVex;


                            cur.leftVex = oth;
                            cur.leftIdx = newIdx;

                            cur.righVex = m_nav.GetPos(cur.righIdx);

                            AddPoint(cur.oo);
                        }
                    }
                }
            }
            else
            {
                // Until the funnel opens, the first edge with both endpoints farther than LIMIT
                // (squared) from the apex sets the sides, and the cross-product sign decides which
                // endpoint is left; other edges are skipped.
                var p1 = m_nav.GetPos(edge.idx1);
                var p2 = m_nav.GetPos(edge.idx2);
                var v1 = p1 - cur.oo;
                var v2 = p2 - cur.oo;
                if (v1.sqrMagnitude > LIMIT && v2.sqrMagnitude > LIMIT)
                {
                    bool isLeft = FEVector2D.Det(v1, v2) > 0;
                    cur.leftIdx = isLeft ? edge.idx1 : edge.idx2;
                    cur.righIdx = isLeft ? edge.idx2 : edge.idx1;
                    cur.leftVex = isLeft ? p1 : p2;
                    cur.righVex = isLeft ? p2 : p1;
                }

            }
        }

        /// <summary>
        /// Appends to result without clearing it; the start point is always the first point added.
        /// </summary>
        internal void Caculate(FEVector2D start, FEVector2D end,
            LinkedList<AStarNode> nodes, List<FEVector2D> result)
        {
            tempPath.Clear();

            AddPoint(start);

            cur = new F()
            {
                oo = start,
                leftIdx = -1,
                righIdx = -1,
            };

            var temp = nodes.First;
            while (temp != null)
            {
                var node = temp.Value;
                // Advances before visiting, so VisitEdge never depends on the linked-list
                // position.
                temp = temp.Next;
                VisitEdge(node.edge);
            }

            EndProcess(end, result);
        }

        /// <summary>
        /// A point within LIMIT squared distance of the last waypoint replaces it rather than being
        /// appended, so near-duplicates collapse to the later point.
        /// </summary>
        void AddPoint(FEVector2D point)
        {
            var node = tempPath.Last;
            if (node != null)
            {
                if ((node.Value - point).sqrMagnitude <= LIMIT)
                {
                    node.Value = point;
                }
                else
                {
                    tempPath.AddLast(point);
                }
            }
            else
            {
                tempPath.AddLast(point);
            }
        }


        /// <summary>
        /// If the funnel is open and the goal lies outside it, the boundary vertex on the goal's
        /// side is added as a last corner before the goal. If the goal is inside, or the funnel
        /// never opened, the goal follows directly.
        /// </summary>
        void EndProcess(FEVector2D end, List<FEVector2D> result)
        {
            if (cur.leftIdx >= 0 && cur.righIdx >= 0)
            {
                Fixed p1 = FEVector2D.Det(cur.leftVex - cur.oo, end - cur.oo);
                Fixed p2 = FEVector2D.Det(end - cur.oo, cur.righVex - cur.oo);
                if (p1 * p2 >= 0)
                {
                }
                else if (p1 < 0)
                {
                    AddPoint(cur.leftVex);
                }
                else
                {
                    AddPoint(cur.righVex);
                }
            }

            AddPoint(end);

            var temp = tempPath.First;
            while (temp != null)
            {
                result.Add(temp.Value);
                temp = temp.Next;
            }
        }
    }
}
