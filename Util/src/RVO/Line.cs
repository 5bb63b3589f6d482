using Util;

namespace RVO
{
    /**
    * <summary>Defines a directed line.</summary>
    */
    public struct Line
    {
        /**
         * <summary>The direction of the directed line.</summary>
         */
        public FEVector2D direction;

        /**
         * <summary>A point on the directed line.</summary>
         */
        public FEVector2D point;
    }
}
