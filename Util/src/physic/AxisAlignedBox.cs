/*
 * Describes an axis-aligned box by its center and half extents, with tests for point containment,
 * closest point and segment hits. The four edges used by the segment tests are built once, on
 * first use, into m_lines.
 */
using System.Collections.Generic;
using Fix64 = Fixed;

namespace physic
{
	public struct AxisAlignedBox
	{
		internal FEVector2D center;
		internal FEVector2D halfExtent;

		private List<Line> m_lines;
		private bool m_init;

		public AxisAlignedBox(FEVector2D center, FEVector2D halfExtent){
			this.center = center;
			this.halfExtent = halfExtent;

			m_lines = new List<Line> ();
			m_init = false;
		}

		/// <summary>
		/// The offset is clamped to the extents. For example, with center (0,0), half (2,1) and
		/// position (5,0.5), the result is (2,0.5); points inside come back unchanged.
		/// </summary>
		public FEVector2D GetClosestPoint(FEVector2D position) {
			FEVector2D d = position - center;
			d.x = Fixed.Clamp (d.x, -halfExtent.x, halfExtent.x);
			d.y = Fixed.Clamp (d.y, -halfExtent.y, halfExtent.y);
			return center + d;
		}

		/// <summary>点在box内</summary>
		public bool CollidingPoint(FEVector2D point) {
			FEVector2D d = point - center;
			return d.x >= -halfExtent.x && d.x <= halfExtent.x
			&& d.y >= -halfExtent.y && d.y <= halfExtent.y;
		}
		/// <summary>射线碰撞</summary>
		public bool Ray(Ray ray) {
			// A segment whose origin lies inside counts as a hit even if it never meets an edge.
			if (CollidingPoint (ray.orign)) return true;
			for (int i = 0; i < lines.Count; ++i) {
				Line line = lines [i];
				if (Collision.CheckRayLine (ray, line)) {
					return true;
				}
			}
			return false;
		}

		public void Ray(Ray ray, out RayResult result) {
			for (int i = 0; i < lines.Count; ++i) {
				Line line = lines [i];
				// Edges with a negative Det are skipped, and the first hit in edge order is
				// returned, which need not be the nearest one.
				Fix64 val = FEVector2D.Det (ray.orign - line.start, line.end - line.start);
				if (val < 0)
					continue;
				result = Collision.Ray (ray, line);

				if (result.hit) {
					return;
				}
			}
			result = default(RayResult);
		}



		private List<Line> lines{
			get{
				// The Count check keeps struct copies, which share the same list, from adding the
				// edges twice; the corners go around as tl, tr, br, bl.
				if (!m_init && m_lines.Count == 0) {
					m_init = true;

					FEVector2D tl = new FEVector2D (center.x - halfExtent.x, center.y - halfExtent.y);
					FEVector2D tr = new FEVector2D (center.x + halfExtent.x, center.y - halfExtent.y);
					FEVector2D br = new FEVector2D (center.x + halfExtent.x, center.y + halfExtent.y);
					FEVector2D bl = new FEVector2D (center.x - halfExtent.x, center.y + halfExtent.y);

					m_lines.Add (new Line (tl, tr));
					m_lines.Add (new Line (tr, br));
					m_lines.Add (new Line (br, bl));
					m_lines.Add (new Line (bl, tl));
				}
				return m_lines;
			}
		}
	}
}
