/*
 * Declares a 2D ray hit result holding a flag, a Fixed parameter, a point and a normal, and a
 * shape contract that tests collision with a point, a circle, or a line from beg to end.
 */
namespace physic
{
    public struct RayResult
    {
        public bool hit;
        public Util.Fixed t;
        public Util.FEVector2D point;
        public Util.FEVector2D normal;
    }
    public interface IShape
    {
        bool CollidingPoint(Util.FEVector2D c);

        bool CollidingCircle(Util.FEVector2D c, Util.Fixed r);

        bool CollidingLine(Util.FEVector2D beg, Util.FEVector2D end);
    }
}
