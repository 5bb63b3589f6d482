/*
 * Describes a polygon as an ordered vertex list, with segment, circle and point tests that treat
 * consecutive vertices as edges and wrap from the last vertex back to the first.
 */
using System;
using System.Collections.Generic;

using Fix64 = Fixed;

namespace physic
{
	public struct Polygon
	{
		public List<FEVector2D> points;

		public Polygon(List<FEVector2D> points) {
			this.points = points;
		}

		public void Ray(Ray ray, out RayResult result) {
			Line line;
			line = new Line ();
			for (int i = 0; i < points.Count; ++i) {
				// Edge i runs from the previous vertex to vertex i, so i = 0 joins the last vertex
				// to the first.
				line.start = points [(i - 1 + points.Count) % points.Count];
				line.end = points [i];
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


		public bool CollidingCircle(Circle circle) {
			if (CollidingPoint (circle.center))
				return true;
			for (int i = 0; i < points.Count; ++i) {
				// Each edge is checked as a segment, so a circle touching any edge collides even
				// when its center is outside.
				Ray ray = new Ray (points[i], points [(i + 1) % points.Count]);
				if (Collision.CheckRayCircle (ray, circle))
					return true;
			}
			return false;
		}

		/// bisector
		public bool CollidingPoint(FEVector2D point) {
			// The fan from points[0] is searched by bisection, so the polygon must be convex with
			// a consistent winding and at least three points. A point on the boundary returns
			// false because the comparisons are strict.
			int start = 1;
			int end = points.Count - 1;
			FEVector2D targetVec = point - points [0];


			if (FEVector2D.Det (points [start] - points [0], targetVec) <= 0
				|| FEVector2D.Det (points [end] - points [0], targetVec) >= 0)
				return false;
			while (start < end) {
				// mid rounds up so that start = mid always moves forward; the loop finds the last
				// fan vertex whose Det with the target is positive.
				int mid = (start + end + 1) >> 1;
				if (FEVector2D.Det (points [mid] - points [0], targetVec) > 0)
					start = mid;
				else
					end = mid - 1;
			}
			// Finally, the point must lie on the inner side of the edge from points[start] to
			// points[start + 1].
			return FEVector2D.Det (points [start + 1] - points [start], point - points [start]) > 0;
		}
	}
}
