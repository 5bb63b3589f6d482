/*
 * Describes a box rotated by the unit vector dir. Points are brought into the box frame by
 * rotating with m_reverseRot, which is dir with y negated, and then compared against the half
 * extents. Edges are built in world space on first use and feed segment queries the same way as in
 * AxisAlignedBox.
 */
using System.Collections.Generic;
using Fix64 = Fixed;

namespace physic
{
	public struct OrientedBox
	{
		public FEVector2D center;
		public FEVector2D halfExtent;
		public FEVector2D dir;

		private List<Line> m_lines;
		private FEVector2D m_reverseRot;
		private bool m_init;

		public OrientedBox(FEVector2D center, FEVector2D halfExtent, Fix64 rotate) {
			dir = new FEVector2D (Fix64.Cos (rotate), Fix64.Sin (rotate));
			this.center = center;
			this.halfExtent = halfExtent;
			m_lines = new List<Line> ();
			m_reverseRot = new FEVector2D (dir.x, -dir.y);
			m_init = false;
		}

		/// <summary>
		/// The box starts at orign and runs length along d, and width is the full cross size. For
		/// example, orign (0,0), d (3,0), length 4 and width 2 give center (2,0) and half extents
		/// (2,1).
		/// </summary>
		public OrientedBox(FEVector2D orign, FEVector2D d, Fixed length, Fixed width){
			dir = d.normalized;
			center = orign + dir * length / 2;
			halfExtent = new FEVector2D (length, width) / 2;
			m_lines = new List<Line> ();
			m_reverseRot = new FEVector2D (dir.x, -dir.y);
			m_init = false;
		}

		public bool CollidingPoint(FEVector2D point) {
			FEVector2D d = point - center;
			FEVector2D p = d.RotateS (m_reverseRot);
			return p.x >= -halfExtent.x && p.x <= halfExtent.x
			&& p.y >= -halfExtent.y && p.y <= halfExtent.y;
		}

		public FEVector2D GetClosestPoint(FEVector2D position) {
			FEVector2D d = m_reverseRot.RotateS (position - center);
			FEVector2D t = d;
			d.x = Fixed.Clamp (d.x, -halfExtent.x, halfExtent.x);
			d.y = Fixed.Clamp (d.y, -halfExtent.y, halfExtent.y);
			// If clamping changed nothing, the point is inside and comes back unchanged.
			if (t == d) {
				return position;
			}
			return dir.RotateS (d) + center;
		}

		public bool CollidingRay(Ray ray) {
			// An origin inside the box counts as a hit without any edge test.
			FEVector2D p = (ray.orign - center).RotateS (m_reverseRot);
			if (p.x >= -halfExtent.x && p.x <= halfExtent.x
				&& p.y >= -halfExtent.y && p.y <= halfExtent.y)
				return true;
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
				// returned.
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
				// The Count check stops struct copies that share the list from adding the edges
				// twice; the corners are turned by dir and moved to the center.
				if (!m_init && m_lines.Count == 0) {
					m_init = true;

					FEVector2D tl = dir.RotateS(new FEVector2D (-halfExtent.x, -halfExtent.y)) + center;
					FEVector2D tr = dir.RotateS(new FEVector2D (halfExtent.x, -halfExtent.y)) + center;
					FEVector2D br = dir.RotateS(new FEVector2D (halfExtent.x, halfExtent.y)) + center;
					FEVector2D bl = dir.RotateS(new FEVector2D (-halfExtent.x, halfExtent.y)) + center;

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
