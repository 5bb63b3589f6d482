/*
 * Gathers static 2D fixed-point collision helpers: bool overlap checks for pairs of shapes,
 * segment-versus-shape checks, and RayResult queries that also give the hit fraction, point and
 * normal. Segment checks use Ray as a bounded segment from orign to end, and the shape-specific
 * RayResult queries hand off to each shape's own Ray method.
 */
namespace physic
{
	public static class Collision
	{

		#region =================== Check Only ===================
		/* Circle 碰撞 */

		/*	circle and ...*/
		/// <summary> 圆与圆 </summary>
		public static bool CheckCircleAndCircle(Circle a, Circle b) {
			// The comparison is strict, so touching circles do not collide. For example, radii 1
			// and 2 with centers 3 apart give 9 < 9, which is false.
			Fixed r = a.radius + b.radius;
			return (a.center - b.center).sqrMagnitude < r * r;
		}
		/// <summary>圆与AABB</summary>
		public static bool CheckCircleAndAxisAlignedBox(Circle circle, AxisAlignedBox box) {
			// The center-inside case is decided first; otherwise the circle hits if the clamped
			// closest point lies strictly within the radius.
			if (box.CollidingPoint(circle.center))
				return true;
			FEVector2D closestPoint = box.GetClosestPoint (circle.center);
			return (circle.center - closestPoint).sqrMagnitude < circle.radius * circle.radius;
		}
		/// <summary> circle 和 obb </summary>
		public static bool CheckCircleAndOrientedBox(Circle circle, OrientedBox box) {
			if (box.CollidingPoint (circle.center))
				return true;
			FEVector2D closestPoint = box.GetClosestPoint (circle.center);
			return (circle.center - closestPoint).sqrMagnitude < circle.radius * circle.radius;
		}
		/// <summary> circle 和 三角形 </summary> 
		public static bool CheckCircleAndTriangle(Circle circle, Triangle triangle) {
			return false;
		}

		/// <summary> circle 和 点 </summary>
		public static bool CheckCircleAndPoint(Circle circle, FEVector2D point) {
			// The test is strict, so a point on the circumference is outside here, while
			// Circle.CollidingPoint counts it as inside.
			return (circle.center - point).sqrMagnitude < circle.radius * circle.radius;
		}

		/*	AABB and ... */
		/// <summary> AABB 和 AABB </summary>
		public static bool CheckAxisAlignedBoxAndAxisAlignedBox(AxisAlignedBox a, AxisAlignedBox b) {
			// The boxes overlap when the center gap on each axis is at most the sum of the half
			// extents, and touching counts. For example, centers (0,0) and (2,0.5) with halves
			// (1,1) overlap.
			FEVector2D d = a.center - b.center;
			d.x = Fixed.Abs (d.x);
			d.y = Fixed.Abs (d.y);
			FEVector2D sum = a.halfExtent + b.halfExtent;
			return d.x <= sum.x && d.y <= sum.y;
		}
		/// <summary> AABB 和 OBB </summary>
		public static bool CheckAxisAlignedBoxAndOrientedBox(AxisAlignedBox aabb, OrientedBox obb) {
			return false;
		}
		/// <summary> aabb 和 三角形 </summary>
		public static bool CheckAxisAlignedBoxAndTriangle(AxisAlignedBox box, Triangle triangle) {
			return false;
		}
		/// <summary> aabb 和 点 </summary>
		public static bool CheckAxisAlignedBoxAndPoint(AxisAlignedBox box, FEVector2D point) {
			return box.CollidingPoint (point);
		}

		/* OBB 和 ... */
		/// <summary> obb 和 obb </summary>
		public static bool CheckOrientedBoxAndOrientedBox(OrientedBox a, OrientedBox b) {
			return false;
		}
		/// <summary> obb 和 三角形 </summary> 
		public static bool CheckOrientedBoxAndTriangle(OrientedBox box, Triangle triangle) {
			return false;
		}
		/// <summary> obb 和 点 </summary>
		public static bool CheckOrientedBoxAndPoint(OrientedBox box, FEVector2D point) {
			return box.CollidingPoint (point);
		}

		/* 三角形 和... */
		/// <summary> 三角形和三角形 </summary>
		public static bool CheckTriangleAndTriangle(Triangle a, Triangle b) {
			return false;
		}

		/// <summary> 三角形 和 点 </summary>
		public static bool CheckTriangleAndPoint(Triangle triangle, FEVector2D point) {
			/// 判定：符号必须一致。
			FEVector2D line, relative;
			// The point is inside when the cross products of all three edges with the point have
			// the same sign, so either winding works. Values within Th3 of zero mean the point is
			// on that edge's line and are not sign-checked, and the third edge is skipped if the
			// first two already disagree.
			Fixed[] crossVal = new Fixed[3];
			bool[] isAbout0 = new bool[3];

			line = triangle.b - triangle.a;
			relative = point - triangle.a;
			crossVal[0] = line.Cross (relative);
			isAbout0[0] = Fixed.Approximately (crossVal [0], Fixed.Zero, Fixed.Th3);

			line = triangle.c - triangle.b;
			relative = point - triangle.b;
			crossVal[1] = line.Cross (relative);
			isAbout0[1] = Fixed.Approximately (crossVal [1], Fixed.Zero, Fixed.Th3);

			if (!isAbout0[0] && !isAbout0[1] && !(Fixed.Sign (crossVal [0]) == Fixed.Sign (crossVal [1])))
				return false;

			line = triangle.a - triangle.c;
			relative = point - triangle.c;
			crossVal[2] = line.Cross (relative);
			isAbout0[2] = Fixed.Approximately (crossVal [2], Fixed.Zero, Fixed.Th3);

			if (! (isAbout0[0] || isAbout0[2] || Fixed.Sign (crossVal [0]) == Fixed.Sign (crossVal [2]))
				|| ! (isAbout0[1] || isAbout0[2] || Fixed.Sign (crossVal [1]) == Fixed.Sign (crossVal [2])))
				return false;

			return true;
		}
		#endregion



		#region ======================ray ==========================
		public static bool CheckRayCircle(Ray ray, Circle circle){
			FEVector2D ray2origin = ray.orign - circle.center;

			Fixed rSqr = circle.radius * circle.radius;
			// The start counts if it lies on or inside the circle; the end counts only if strictly
			// inside.
			if (ray2origin.sqrMagnitude <= rSqr || (ray.end - circle.center).sqrMagnitude < rSqr)
				return true;

			FEVector2D rayDir = ray.end - ray.orign;
			FEVector2D originToCircle = ray.orign - circle.center;

			Fixed b = (Fixed)2 * rayDir.Dot (originToCircle);
			Fixed a = rayDir.Dot (rayDir);
			Fixed c = originToCircle.Dot (originToCircle) - circle.radius * circle.radius;

			Fixed delta = b * b - (Fixed)4 * a * c;
			if (delta < 0) {
				return false;
			} else {
				Fixed deltaSqt = delta.Sqrt ();
				Fixed t = (- b - deltaSqt) / ((Fixed)2 * a);
				if (t < Fixed.Zero)
					t = (- b + deltaSqt) / ((Fixed)2 * a);
				return t.Range01 ();
			}
		}

		public static bool CheckRayAxisAlignedBox(Ray line, AxisAlignedBox box){
			return box.Ray (line);
		}

		public static bool CheckRayOrientedBox(Ray line, OrientedBox box){
			return box.CollidingRay (line);
		}

		public static bool CheckRayTriangle(Ray ray, Triangle triangle){
			// A segment hits the triangle if either end lies inside or if it crosses any of the
			// three edges.
			if (CheckTriangleAndPoint (triangle, ray.orign))
				return true;
			if (CheckTriangleAndPoint (triangle, ray.end))
				return true;

			Line line = new Line (triangle.a, triangle.b);
			if (CheckRayLine (ray, line))
				return true;
			line = new Line (triangle.b, triangle.c);
			if (CheckRayLine (ray, line))
				return true;
			line = new Line (triangle.c, triangle.a);
			if (CheckRayLine (ray, line))
				return true;

			return false;
		}

		public static bool CheckRayLine(Ray a, Line b){
			FEVector2D a1 = b.start - a.orign;
			FEVector2D a2 = b.end - a.orign;
			FEVector2D a3 = b.start - a.end;
			FEVector2D a4 = b.end - a.end;


			FEVector2D na1 = - a1;
			FEVector2D na2 = - a2;
			FEVector2D na3 = - a3;
			FEVector2D na4 = - a4;

			// The first product is at most Epsilon when the segment's ends lie on opposite sides
			// of line b or touch it. The second does the same for b's ends against the segment's
			// line, and both must hold.
			return  (FEVector2D.Det (a1, a2) * FEVector2D.Det (a3, a4) <= Fixed.Epsilon)
			&& (FEVector2D.Det (na1, na3) * FEVector2D.Det (na2, na4) <= Fixed.Epsilon);
		}
		#endregion




		static public bool CheckLineAndLine(Line a, Line b) {
			// Line a is turned into a segment from start to end and tested with CheckRayLine.
			return CheckRayLine (new Ray (a.start, a.end), b);
		}



		#region ===================== Ray result =======================
		public static RayResult Ray(Ray ray, Line line) {
			FEVector2D rayDir = ray.end - ray.orign;
			FEVector2D lineDir = line.end - line.start;
			// Solves orign + t·rayDir = line.start + t2·lineDir with 2D determinants; parallel
			// lines, with a ratio near zero, never hit.
			Fixed rayRatio = FEVector2D.Det (rayDir, lineDir);
			if (rayRatio.AboutZero ())
				return default(RayResult);
			FEVector2D lineToRay = ray.orign - line.start;
			Fixed lineRatio = FEVector2D.Det (lineToRay, lineDir);
			Fixed t = - lineRatio / rayRatio;

			Fixed sign = FEVector2D.Det (rayDir, lineToRay);
			Fixed t2 = sign / rayRatio;

			// t is the fraction along the segment and t2 the fraction along the line, and both
			// must fall in [0,1]. For example, a hit halfway along the segment gives t 0.5.
			if (t >= 0 && t <= 1 && t2 >= 0 && t2 <= 1) {
				FEVector2D normal = lineDir.normalized.Rotate ((Fixed)90);

				FEVector2D point = ray.orign + t * (ray.end - ray.orign);

				return new RayResult{ hit = true, normal = normal, point = point, t = t };
			} else {
				return default(RayResult);
			}
		}

		public static RayResult Ray(Line line1, Line line2){
			FEVector2D dir1 = line1.end - line1.start;
			FEVector2D dir2 = line2.end - line2.start;

			Fixed ratio = FEVector2D.Det (dir1, dir2);
			if (ratio.AboutZero ())
				return default(RayResult);

			FEVector2D line1To2 = line1.start - line2.start;
			Fixed ratio1 = FEVector2D.Det (line1To2, dir2);
			// Solves the same equation as the segment version but builds no normal, and it finds
			// the point by lerping line1 at t.
			Fixed t = - ratio1 / ratio;

			Fixed ratio2 = FEVector2D.Det (dir1, line1To2);
			Fixed t2 = ratio2 / ratio;
			if (t < 0 || t > 1 || t2 < 0 || t2 > 1)
				return default(RayResult);

			FEVector2D point = FEVector2D.Lerp (line1.start, line1.end, t);


			return new RayResult{ hit = true, point = point, t = t };
		}

		/// <summary>
		/// Returns the result from Circle.Ray unchanged.
		/// </summary>
		public static RayResult Ray(Ray ray, Circle circle){
			RayResult result;
			circle.Ray (ray, out result);
			return result;
		}
		public static RayResult Ray(Ray ray, AxisAlignedBox box){
			RayResult result;
			box.Ray (ray, out result);
			return result;
		}

		public static RayResult Ray(Ray ray, OrientedBox box){
			RayResult result;
			box.Ray (ray, out result);
			return result;
		}
		#endregion
	}
}
