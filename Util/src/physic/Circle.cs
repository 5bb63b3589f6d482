/*
 * Describes a circle by center and radius, with a point test and two segment tests that solve a
 * quadratic for where the segment meets the circle.
 */
namespace physic
{
	/// <summary>
	/// Circle.
	/// </summary>
	public struct Circle
	{
		public Circle(FEVector2D center, Fixed radius){
			this.center = center;
			this.radius = radius;
		}

		/// <summary>点在圆参与测试</summary>
		public bool CollidingPoint(FEVector2D point) {
			// Squared distances avoid a square root, and a point on the circumference counts as
			// inside.
			return (point - this.center).sqrMagnitude <= this.radius * this.radius;
		}

		/// <summary>射线碰撞</summary>
		public bool Ray(Ray ray) {
			if (CollidingPoint (ray.orign))
				return true;
			if (ray.length.AboutZero ())
				return false;

			// Solves |o + t·d − c|² = r² with d as the full segment, then takes the nearer root,
			// or the farther root if the nearer is negative, and accepts it if t is in [0,1]. For
			// example, origin (−2,0), end (2,0) and r 1 give a=16, b=−16, c=3, delta 64 and
			// t=0.25.
			FEVector2D rayDir = ray.end - ray.orign;
			FEVector2D originToCircle = ray.orign - center;

			Fixed b = (Fixed)2 * rayDir.Dot (originToCircle);
			Fixed a = rayDir.Dot (rayDir);
			Fixed c = originToCircle.Dot (originToCircle) - radius * radius;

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

		/// <summary>
		/// Unlike the bool form, an origin inside gives no automatic hit, and the normal points
		/// from the center through the hit point.
		/// </summary>
		public void Ray(Ray ray, out RayResult result) {
			result = default(RayResult);
			if (ray.length.AboutZero ())
				return;
			FEVector2D rayDir = ray.end - ray.orign;
			FEVector2D originToCircle = ray.orign - center;

			Fixed b = (Fixed)2 * rayDir.Dot (originToCircle);
			Fixed a = rayDir.Dot (rayDir);
			Fixed c = originToCircle.Dot (originToCircle) - radius * radius;

			Fixed delta = b * b - (Fixed)4 * a * c;
			if (delta < 0) {
				return;
			} else {
				Fixed deltaSqt = delta.Sqrt ();
				Fixed t = (- b - deltaSqt) / ((Fixed)2 * a);
				if (t < Fixed.Zero)
					t = (- b + deltaSqt) / ((Fixed)2 * a);

				if (t.Range01 ()) {
					result.hit = true;
					result.t = t;
					result.point = ray.orign + rayDir * t;
					result.normal = (result.point - center).normalized;
				}
			}
		}

		public FEVector2D center;
		public Fixed radius;
	}
}
