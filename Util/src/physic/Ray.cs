/*
 * Describes a bounded segment by origin, direction and length, and end is computed from them each
 * time.
 */
using Fix64 = Fixed;

namespace physic
{
	public struct Ray
	{
		public FEVector2D orign;
		public FEVector2D dir;
		public FEVector2D end{
			get{ return orign + dir * length; }
		}
		public Fix64 length;

		public Ray(FEVector2D start, FEVector2D dir, Fix64 length){
			orign = start;
			this.dir = dir;
			this.length = length;
		}

		public Ray(FEVector2D start, FEVector2D end){
			FEVector2D sub = end - start;
			orign = start;
			length = sub.magnitude;
			// For example, (0,0) to (3,4) gives length 5 and dir (0.6,0.8).
			dir = sub / length;
		}
	}
}
