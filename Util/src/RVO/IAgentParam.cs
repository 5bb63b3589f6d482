/*
 * Supplies an agent's integer layer mask and its Fixed radius and maximum speed.
 */
using Util;
namespace RVO
{
    public interface IAgentParam
    {
        int layerMask { get; }

        Fixed radius { get; }

        Fixed maxSpeed { get; }
    }
}
