namespace RVO
{
    /**
     * <summary>Static obstacle used in the world.</summary>
     */
    public class Obstacle
    {
        /**
		 * <summary>Constructs and initializes an obstacle for internal use.</summary>
		 * <param name="id">The obstacle's id.</param>
		 */
        internal Obstacle(int id)
        {
            this.id_ = id;
        }
        internal int layerMask;

        /// <summary>
        /// Every edge of one polygon gets the same id, so RmvObstacle drops the whole polygon.
        /// </summary>
        internal int id_
        {
            get; private set;
        }

        /**
         * <summary>A reference to the next obstacle edge in the counterclockwise
         * circumference of the obstacle.</summary>
         */
        internal Obstacle next_;

        /**
         * <summary>A reference to the previous obstacle edge in the counterclockwise
         * circumference of the obstacle.</summary>
         */
        internal Obstacle previous_;

        /// <summary>
        /// Unit vector from point_ toward next_.point_, as set in AddObstacle.
        /// </summary>
        internal FEVector2D direction_;

        /// <summary>
        /// The start vertex of this edge.
        /// </summary>
        internal FEVector2D point_;

        /**
         * <summary>A value stating whether this obstacle is convex or not.</summary>
         */
        internal bool convex_;
    }
}
