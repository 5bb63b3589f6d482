/*
 * Holds a triangulated 2D navigation mesh with a height per vertex, serialized through IStream,
 * and finds the triangle under a point through an array-backed binary space partition. Read fills
 * the vertices, the triangles and the BSP split planes. Init must then be called once: it computes
 * each triangle's bounding box and edge directions, registers its directed edges in an edge map,
 * and inserts it into the BSP. FindTriangle by position walks the BSP from the root, NewTriangle
 * uses the edge map to step to the neighbour across the edge a point has crossed, and GetH
 * interpolates height inside a triangle.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Util;

namespace Nav
{
    public class NavMesh : ISerializable
    {
        private const int LAYER = 6;

        /// <summary>
        /// Read compares the first two strings of the stream with these and returns without loading
        /// anything if either differs.
        /// </summary>
        public const string MAGIC = "NAVMESH";
        public const string VERSION = "1.0";

        /// <summary>
        /// Mesh vertex made of a planar position plus a height H, which GetH interpolates across
        /// triangles; ToString prints only x and y.
        /// </summary>
        public struct Vertice
        {
            public FEVector2D pos;
            public Fixed H;
            public Vertice(Fixed x, Fixed y, Fixed h)
            {
                pos.x = x;
                pos.y = y;
                H = h;
            }

            public override string ToString()
            {
                return pos.x.ToString() + " " + pos.y.ToString();
            }
        }

        public Vertice[] vertices;

        /// <summary>
        /// Refers to three indices into the owning mesh's vertex array; aabb and the three edge
        /// directions are valid only after Caculate, which Init calls for every triangle.
        /// </summary>
        public class Triangle
        {
            public int id;
            public int[] indices = new int[3];
            /// <summary>
            /// Read and written as-is; nothing in this class interprets it.
            /// </summary>
            public int area;

            public physic.Rect aabb;

            /// <summary>
            /// Unit directions of edges a→b, b→c and c→a, used as half-plane tests by Contains and
            /// NewTriangle and as reference axes by GetH.
            /// </summary>
            public FEVector2D _n10;
            public FEVector2D _n21;
            public FEVector2D _n02;
            private NavMesh m_nav;

            public FEVector2D center
            {
                get { return (m_nav.vertices[indices[0]].pos + m_nav.vertices[indices[1]].pos + m_nav.vertices[indices[2]].pos) / 3; }
            }

            public Triangle(NavMesh nav)
            {
                m_nav = nav;
            }

            /// <summary>
            /// Must run before Contains, GetH or BSP insertion, since all of them read aabb or the
            /// edge directions.
            /// </summary>
            public void Caculate()
            {
                var a = m_nav.vertices[indices[0]];
                var b = m_nav.vertices[indices[1]];
                var c = m_nav.vertices[indices[2]];

                aabb = new physic.Rect(
                    FEMath.Min(a.pos.x, b.pos.x, c.pos.x),
                    FEMath.Max(a.pos.x, b.pos.x, c.pos.x),
                    FEMath.Min(a.pos.y, b.pos.y, c.pos.y),
                    FEMath.Max(a.pos.y, b.pos.y, c.pos.y)
                );

                // Because each direction has unit length, Det(p - vertex, direction) equals the
                // signed distance of p from that edge's line.
                _n10 = (b.pos - a.pos).normalized;
                _n21 = (c.pos - b.pos).normalized;
                _n02 = (a.pos - c.pos).normalized;
            }

            /// <summary>
            /// The bounding-box test rejects most points cheaply. A point passes only if it lies on
            /// the non-negative side of all three edges, so points exactly on an edge count as
            /// inside. The vertex winding must therefore put the interior on the non-negative side.
            /// </summary>
            public bool Contains(FEVector2D p)
            {
                if (p.x >= aabb.xMin && p.x <= aabb.xMax && p.y >= aabb.yMin && p.y <= aabb.yMax)
                {
                    return FEVector2D.Det(p - m_nav.vertices[indices[0]].pos, _n10) >= Fixed.Zero &&
                     FEVector2D.Det(p - m_nav.vertices[indices[1]].pos, _n21) >= Fixed.Zero &&
                     FEVector2D.Det(p - m_nav.vertices[indices[2]].pos, _n02) >= Fixed.Zero;
                }

                return false;
            }

            /// <summary>
            /// detpA10/detca10 is p's distance from edge ab divided by c's distance from ab, which
            /// is c's barycentric weight. detpA02/detba02 is b's weight, measured the same way
            /// against edge ca, and a takes the remainder. Example: with p = c the first ratio is 1
            /// and the second is 0, so the result is c.H. The triangle must be non-degenerate,
            /// because both denominators are distances of a vertex from the opposite edge.
            /// </summary>
            public Fixed GetH(FEVector2D p)
            {
                var a = m_nav.vertices[indices[0]];
                var b = m_nav.vertices[indices[1]];
                var c = m_nav.vertices[indices[2]];

                var pA = p - a.pos;
                var detpA10 = FEVector2D.Det(pA, _n10);
                var detca10 = FEVector2D.Det(c.pos - a.pos, _n10);
                var detpA02 = FEVector2D.Det(pA, _n02);
                var detba02 = FEVector2D.Det(b.pos - a.pos, _n02);

                return (detpA10 / detca10 * c.H + detpA02 / detba02 * b.H + ((Fixed)1 - detpA10 / detca10 - detpA02 / detba02) * a.H);
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("{").Append(m_nav.vertices[indices[0]].ToString()).Append("}, ");
                sb.Append("{").Append(m_nav.vertices[indices[1]].ToString()).Append("}, ");
                sb.Append("{").Append(m_nav.vertices[indices[2]].ToString()).Append("}");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Split axis of a BSP node: Hori compares x, Vert compares y, and None marks a node
        /// without a split.
        /// </summary>
        public enum DIR
        {
            None,
            Hori,
            Vert,
        }

        /// <summary>
        /// Triangles stored here either straddle the split value or had no usable child node to
        /// descend into.
        /// </summary>
        public class BspNode
        {
            public DIR direction;
            public Fixed value;
            public List<Triangle> triangles = new List<Triangle>();
        }

        /// <summary>
        /// 63 = 2^LAYER - 1 slots form a complete binary tree of six levels stored as a heap: node
        /// i has children 2i+1 and 2i+2.
        /// </summary>
        public BspNode[] bsp = new BspNode[0x3f];

        /// <summary>
        /// Maps a directed edge's uId to the triangle that has that edge in its winding order;
        /// filled by Init.
        /// </summary>
        private Dictionary<int, Triangle> m_edges = new Dictionary<int, Triangle>();
        /// <summary>
        /// Ordered pair of vertex indices. Edge(1,2) and Edge(2,1) have different uIds, so a
        /// neighbouring triangle, which lists the shared edge in reverse order, gets its own entry.
        /// </summary>
        public struct Edge
        {
            public short idx1;
            public short idx2;

            public Edge(int idx1, int idx2)
            {
                this.idx1 = (short)idx1;
                this.idx2 = (short)idx2;
            }

            public int uId
            {
                // Packs idx2 into the high 16 bits and idx1 into the low bits, e.g. Edge(3,5)
                // gives 5*65536+3 = 327683. The constructor casts both indices to short, so vertex
                // indices must fit in a short for keys to stay distinct.
                get { return (idx2 << 16) + idx1; }
            }

            public bool Contains(int idx)
            {
                return idx1 == idx || idx2 == idx;
            }
        }

        public Triangle[] triangles;

        /// <summary>
        /// Allocates fresh vertex and triangle arrays sized by the counts in the stream, then reads
        /// one record per BSP slot. Init must follow to build the derived data. A bad magic or
        /// version returns early and leaves the existing data untouched.
        /// </summary>
        public void Read(IStream os)
        {
            if (os.ReadString() != MAGIC) return;
            if (os.ReadString() != VERSION) return;

            vertices = new Vertice[os.ReadInt32()];
            for (int i = 0; i < vertices.Length; i++)
            {
                var x = os.ReadFixed();
                var y = os.ReadFixed();
                var h = os.ReadFixed();
                vertices[i] = new Vertice(x, y, h);
            }

            triangles = new Triangle[os.ReadInt32()];
            for (int i = 0; i < triangles.Length; i++)
            {
                triangles[i] = new Triangle(this);
                triangles[i].id = os.ReadInt32();
                triangles[i].indices[0] = os.ReadInt32();
                triangles[i].indices[1] = os.ReadInt32();
                triangles[i].indices[2] = os.ReadInt32();
                triangles[i].area = os.ReadInt32();
            }

            // The node count is not stored: the stream carries exactly bsp.Length records, and
            // each node's triangle list stays empty until Init.
            for (int i = 0; i < bsp.Length; i++)
            {
                bsp[i] = new BspNode();
                bsp[i].direction = (DIR)os.ReadInt32();
                bsp[i].value = os.ReadFixed();
            }
        }

        /// <summary>
        /// Mirrors Read field for field and in the same order. Derived data (bounding boxes, edge
        /// map, BSP triangle lists) is not written, and every bsp slot must be non-null, as it is
        /// after Read.
        /// </summary>
        public void Write(IStream os)
        {
            os.WriteString(MAGIC);
            os.WriteString(VERSION);

            os.WriteInt32(vertices.Length);
            for (int i = 0; i < vertices.Length; i++)
            {
                os.WriteFixed(vertices[i].pos.x);
                os.WriteFixed(vertices[i].pos.y);
                os.WriteFixed(vertices[i].H);
            }

            os.WriteInt32(triangles.Length);
            for (int i=0; i< triangles.Length; i++)
            {
                os.WriteInt32(triangles[i].id);
                os.WriteInt32(triangles[i].indices[0]);
                os.WriteInt32(triangles[i].indices[1]);
                os.WriteInt32(triangles[i].indices[2]);
                os.WriteInt32(triangles[i].area);
            }

            for (int i = 0; i < bsp.Length; i++)
            {
                os.WriteInt32((int)bsp[i].direction);
                os.WriteFixed(bsp[i].value);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key. A second Init therefore throws, and so do two
        /// triangles that list the same directed edge in the same order.
        /// </summary>
        public void Init()
        {
            for (int i = 0; i < triangles.Length; i++)
            {
                var t = triangles[i];
                t.Caculate();

                m_edges.Add(new Edge(t.indices[0], t.indices[1]).uId, t);
                m_edges.Add(new Edge(t.indices[1], t.indices[2]).uId, t);
                m_edges.Add(new Edge(t.indices[2], t.indices[0]).uId, t);

                Build(t, 0);
            }
        }

        /// <summary>
        /// Descends from the root. A triangle wholly below the split value moves to child 2i+1, one
        /// wholly above moves to 2i+2, and one that straddles it is kept at this node. It is also
        /// kept here when the child lies past the array or has direction None. Example: with a Hori
        /// split at x=10, a triangle spanning x 2..8 goes to node 1, and one spanning 5..12 stays
        /// at node 0.
        /// </summary>
        private void Build(Triangle triangle, int index)
        {
            var head = bsp[index];
            int next = index;
            switch (head.direction)
            {
                case DIR.Hori:
                    if (triangle.aabb.xMax < head.value)
                    {
                        next = 2 * index + 1;
                    }
                    else if (triangle.aabb.xMin > head.value)
                    {
                        next = 2 * index + 2;
                    }
                    else
                    {
                        head.triangles.Add(triangle);
                    }
                    break;
                case DIR.Vert:
                    if (triangle.aabb.yMax < head.value)
                    {
                        next = 2 * index + 1;
                    }
                    else if (triangle.aabb.yMin > head.value)
                    {
                        next = 2 * index + 2;
                    }
                    else
                    {
                        head.triangles.Add(triangle);
                    }
                    break;
                default:
                    break;
            }
            if (next != index && next < bsp.Length && bsp[next].direction != DIR.None)
                Build(triangle, next);
            else
                head.triangles.Add(triangle);
        }

        /// <summary>
        /// Tests the triangles stored at this node first, then follows the child on p's side of the
        /// split: x below value goes to 2i+1, otherwise 2i+2. A point exactly on the value goes
        /// right, which is harmless because straddling triangles stay at the parent and were
        /// already tested. Returns null when the walk runs past the array or reaches a None node
        /// without a hit, e.g. for a point outside the mesh.
        /// </summary>
        private Triangle Locate(FEVector2D pos, int index)
        {
            if (index < bsp.Length)
            {
                var head = bsp[index];
                for (int i = 0; i < head.triangles.Count; i++)
                {
                    var t = bsp[index].triangles[i];

                    if (t.Contains(pos))
                        return t;
                }
                switch (head.direction)
                {
                    case DIR.Hori:
                        return Locate(pos, index * 2 + 1 + (pos.x < head.value ? 0 : 1));
                    case DIR.Vert:
                        return Locate(pos, index * 2 + 1 + (pos.y < head.value ? 0 : 1));
                    default:
                        break;
                }
            }

            return null;
        }

        public Triangle FindTriangle(FEVector2D pos)
        {
            return Locate(pos, 0);
        }

        /// <summary>
        /// Uses the id as an array position and does not compare it with the id field read from the
        /// stream; out-of-range ids throw.
        /// </summary>
        public Triangle FindTriangle(int triangleId)
        {
            return triangles[triangleId];
        }

        /// <summary>
        /// Returns null when no triangle owns that directed edge, as happens for a border edge seen
        /// from outside.
        /// </summary>
        public Triangle FindTriangle(Edge edge)
        {
            Triangle ret;
            m_edges.TryGetValue(edge.uId, out ret);
            return ret;
        }

        /// <summary>
        /// Finds the first edge of old that p lies outside of and returns the triangle on the other
        /// side of that edge. Returns null if that edge is on the mesh border, and old itself if p
        /// is inside. Only one step is taken, so a point several triangles away needs repeated
        /// calls.
        /// </summary>
        public Triangle NewTriangle(Triangle old, FEVector2D p)
        {
            var a0 = vertices[old.indices[0]].pos;
            var a1 = vertices[old.indices[1]].pos;
            var a2 = vertices[old.indices[2]].pos;

            var detA = FEVector2D.Det(p - a0, old._n10);
            if (detA < Fixed.Zero)
            {
                // The neighbour lists the shared edge in the opposite order, so the lookup swaps
                // the indices.
                return FindTriangle(new Edge(old.indices[1], old.indices[0]));
            }

            var detB = FEVector2D.Det(p - a1, old._n21);
            if (detB < Fixed.Zero)
            {
                return FindTriangle(new Edge(old.indices[2], old.indices[1]));
            }

            var detC = FEVector2D.Det(p - a2, old._n02);
            if (detC < Fixed.Zero)
            {
                return FindTriangle(new Edge(old.indices[0], old.indices[2]));
            }

            return old;
        }
    }
}
