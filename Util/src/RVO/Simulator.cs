using System;
using System.Collections.Generic;

namespace RVO
{
    /**
     * <summary>Defines the simulation.</summary>
     */
    public class Simulator
    {
        /**
		 * <summary>Adds a new agent to the simulation.</summary>
		 *
		 * <param name="agent">The agent to add.</param>
		 */
        public void AddAgent(Agent agent)
        {
            agents_.AddLast(agent);
        }

        /**
* <summary>Removes an agent from the simulation.</summary>
*
* <param name="agent">The agent to remove.</param>
*/
        public void RmvAgent(Agent agent)
        {
            agents_.Remove(agent);
        }

        /**
         * <summary>Adds a new obstacle to the simulation.</summary>
         *
         * <param name="uId">The id shared by all edges of the obstacle.</param>
         * <param name="vertices">List of the vertices of the polygonal obstacle in
         * counterclockwise order.</param>
         *
         * <remarks>To add a "hole" in the environment, simply list the vertices of
         * the obstacle in clockwise order.</remarks>
         *
         * <seealso cref="Simulator.BuildObstacles" />
         */
        public void AddObstacle(int uId, IList<FEVector2D> vertices)
        {
            // Fewer than two vertices form no edge, so the call does nothing.
            if (vertices.Count < 2) {
                return;
            }

            // Index of this polygon's first edge, so the last edge can close the ring back to it.
            int obstacleNo = obstacles_.Count;

            for (int i = 0; i < vertices.Count; ++i) {
                Obstacle obstacle = new Obstacle(uId);
                obstacle.point_ = vertices[i];

                if (i != 0) {
                    obstacle.previous_ = obstacles_[obstacles_.Count - 1];
                    obstacle.previous_.next_ = obstacle;
                }

                // The last vertex links to the first to close the ring. With two vertices this
                // yields two edges pointing in opposite directions.
                if (i == vertices.Count - 1) {
                    obstacle.next_ = obstacles_[obstacleNo];
                    obstacle.next_.previous_ = obstacle;
                }

                // Points toward the next vertex, wrapping from the last back to the first.
                // Example: (0,0) to (2,0) gives (1,0).
                obstacle.direction_ = (vertices[
                i == vertices.Count - 1 ? 0 : i + 1] -
                    vertices[i]).normalized;

                // A two-vertex obstacle is a segment, and both of its ends count as convex.
                if (vertices.Count == 2) {
                    obstacle.convex_ = true;
                } else {
                    // A vertex is convex when the next vertex is not right of the line from the
                    // previous vertex through this one. Collinear counts as convex.
                    obstacle.convex_ = (RVOMath.leftOf(
                        vertices[i == 0 ? vertices.Count - 1 : i - 1],
                        vertices[i],
                        vertices[i == vertices.Count - 1 ? 0 : i + 1]) >= Fixed.Zero);
                }
                obstacles_.Add(obstacle);
            }
        }

        /**
* <summary>Removes all edges of an obstacle from the simulation.</summary>
*
* <param name="uId">The id of the obstacle to remove.</param>
*/
        public void RmvObstacle(int uId)
        {
            // Runs backwards so RemoveAt does not shift an unchecked element into the current
            // index. kdTree_ is only rebuilt by BuildObstacles, which this does not call.
            for (int i = obstacles_.Count - 1; i >= 0; i--) {
                if (obstacles_[i].id_ == uId) {
                    obstacles_.RemoveAt(i);
                }
            }
        }

        public void Clear()
        {
            agents_.Clear();
            obstacles_.Clear();
            // Queries see no obstacles until BuildObstacles runs again.
            kdTree_ = new KdTree();
        }

        /**
         * <summary>Performs a simulation step and updates the two-dimensional
         * position and two-dimensional velocity of each agent.</summary>
         */
        public void DoStep(Fixed timeStep_)
        {
            LinkedListNode<Agent> node = agents_.First;

            while (node != null) {
                Agent agent = node.Value;
                node = node.Next;
                // Agents with zero maxSpeed get no neighbour search and no new velocity this step.
                if (agent.maxSpeed == Fixed.Zero) {
                    continue;
                }
                agent.computeNeighbors(this);
                agent.computeNewVelocity(timeStep_);
            }
        }

        /**
        * <summary>Computes the neighbors of a specified agent.</summary>
        *
        * <param name="agent">The agent whose neighbors are to be
        * computed.</param>
        * <param name="rangeSq">The squared range around the agent.</param>
        *
        * <seealso cref="Agent.computeNeighbors()" />
        */
        internal void computeAgentNeighbors(Agent agent, ref Fixed rangeSq)
        {
            LinkedListNode<Agent> node = agents_.First;

            while (node != null) {
                Agent other = node.Value;
                node = node.Next;
                // Only agents sharing at least one layerMask bit are candidates. rangeSq is passed
                // by ref, so insertAgentNeighbor can tighten it for the remaining agents.
                if (other != agent && (other.layerMask & agent.layerMask) != 0 &&
                    (other.position - agent.position).sqrMagnitude < rangeSq) {
                    agent.insertAgentNeighbor(other, ref rangeSq);
                }
            }
        }

        /**
         * <summary>Processes the obstacles that have been added so that they are
         * accounted for in the simulation.</summary>
         *
         * <remarks>Obstacles added to the simulation after this function has been
         * called are not accounted for in the simulation.</remarks>
         *
         * <seealso cref="Simulator.AddObstacle" />
         */
        public void BuildObstacles()
        {
            kdTree_.buildObstacleTree(obstacles_);
        }

        /**
         * <summary>Queries the visibility between two points within a specified
         * radius.</summary>
         *
         * <returns>True if point1 and point2 are mutually visible within the radius; false
         * otherwise.</returns>
         *
         * <param name="point1">The first point between which visibility is to be
         * tested.</param>
         * <param name="point2">The second point between which visibility is to be
         * tested.</param>
         * <param name="radius">The radius within which visibility is to be
         * tested.</param>
         */
        public bool queryVisibility(FEVector2D point1, FEVector2D point2,
            Fixed radius)
        {
            // Uses the tree from the last BuildObstacles, not the current obstacle list.
            return kdTree_.queryVisibility(point1, point2, radius);
        }

        private LinkedList<Agent> agents_ = new LinkedList<Agent>();

        private IList<Obstacle> obstacles_ = new List<Obstacle>();

        internal KdTree kdTree_ = new KdTree();
    }
}
