/*
 * Fixed-point 2D geometry helpers for the RVO code.
 */
namespace RVO
{
    public struct RVOMath
    {
        /// <summary>
        /// 2D cross product, positive when vector2 turns counterclockwise from vector1;
        /// det((1,0),(0,1)) = 1.
        /// </summary>
        internal static Fixed det(FEVector2D vector1, FEVector2D vector2)
        {
            return vector1.x * vector2.y - vector1.y * vector2.x;
        }

        /// <summary>
        /// The projection parameter r of vector3 onto segment vector1→vector2 picks the nearest
        /// point: an endpoint below 0 or above 1, else the foot of the perpendicular. Example:
        /// segment (0,0)-(2,0) with point (1,1) gives r = 0.5, offset (0,1), result 1.
        /// </summary>
        internal static Fixed distSqPointLineSegment(FEVector2D vector1,
            FEVector2D vector2, FEVector2D vector3)
        {
            FEVector2D aux1 = vector3 - vector1;
            FEVector2D aux2 = vector2 - vector1;
            Fixed r = (aux1 * aux2) / aux2.sqrMagnitude;

            if (r < Fixed.Zero) {
                return aux1.sqrMagnitude;
            } else if (r > Fixed.One) {
                return (vector3 - vector2).sqrMagnitude;
            }
            return (aux1 - r * aux2).sqrMagnitude;
        }

        /// <summary>
        /// Equals det(b - a, c - a), so it is positive when c lies left of the directed line a→b;
        /// Simulator treats zero or above as convex.
        /// </summary>
        internal static Fixed leftOf(FEVector2D a, FEVector2D b, FEVector2D c)
        {
            return det(a - c, b - a);
        }

        internal static Fixed sqr(Fixed scalar)
        {
            return scalar * scalar;
        }

        internal static Fixed sqrt(Fixed scalar)
        {
            return scalar.Sqrt();
        }


        /**
         * <summary>A sufficiently small positive number.</summary>
         */
        internal static Fixed RVO_EPSILON = Fixed.Th4;
    }
}
