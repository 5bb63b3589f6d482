/*
 * Wraps a NavMesh and wires AStar and Funnel together. Find runs the triangle search into a
 * shared, reused node list and, when any triangles were crossed, smooths them into waypoints
 * appended to points. It also answers the vertex, triangle and distance queries that the two
 * helpers call back.
 */
using System.Collections.Generic;

namespace Nav
{
    public class Navigate
    {
        private NavMesh m_mesh;

        private AStar m_astar;
        private Funnel m_funnel;
        /// <summary>
        /// Corridor buffer shared by both Find overloads and cleared at the start of each call.
        /// </summary>
        private LinkedList<AStarNode> m_nodes = new LinkedList<AStarNode>();

        public int triangleCount
        {
            get
            {
                return m_mesh.triangles.Length;
            }
        }

        public Navigate(NavMesh mesh)
        {
            m_mesh = mesh;
            m_astar = new Nav.AStar(this);

            m_funnel = new Funnel(this);
        }

        public NavMesh.Triangle FindTriangle(FEVector2D pos)
        {
            return m_mesh.FindTriangle(pos);
        }

        public NavMesh.Triangle FindTriangle(int triangleId)
        {
            return m_mesh.FindTriangle(triangleId);
        }

        public NavMesh.Triangle FindTriangle(NavMesh.Edge edge)
        {
            return m_mesh.FindTriangle(edge);
        }

        public bool Find(FEVector2D from, FEVector2D to, List<FEVector2D> points)
        {
            m_nodes.Clear();
            if (m_astar == null)
            {
                m_astar = new AStar(this);
            }
            if (m_astar.SearchPath(from, to, m_nodes))
            {
                // When start and goal share a triangle the corridor is empty, so true is returned
                // with no points added.
                if (m_nodes.Count > 0) m_funnel.Caculate(from, to, m_nodes, points);
                return true;
            }
            return false;
        }

        public bool Find(FEVector2D from, NavMesh.Triangle fromTriangle, FEVector2D to, NavMesh.Triangle toTriangle,
            List<FEVector2D> points)
        {
            m_nodes.Clear();
            if (m_astar == null)
            {
                m_astar = new AStar(this);
            }
            if (m_astar.SearchPath(from, fromTriangle, to, toTriangle, m_nodes))
            {
                if (m_nodes.Count > 0) m_funnel.Caculate(from, to, m_nodes, points);
                return true;
            }
            return false;
        }

        public FEVector2D GetPos(int idx)
        {
            return m_mesh.vertices[idx].pos;
        }

        /// <summary>
        /// Distance between the midpoints of two edges. Example: edge (0,0)-(2,0) has midpoint
        /// (1,0), and vertices (1,2),(1,4) give midpoint (1,3), so the result is 3.
        /// </summary>
        internal Fixed Distance(NavMesh.Edge edge, int idx1, int idx2)
        {
            var p1 = (GetPos(edge.idx1) + GetPos(edge.idx2)) / 2;
            var p2 = (GetPos(idx1) + GetPos(idx2)) / 2;
            return (p1 - p2).magnitude;
        }
    }
}
