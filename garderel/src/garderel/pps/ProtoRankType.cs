/*
 * Only two distinct rank values exist; the other four names alias them.
 */
namespace garderel.pps
{
    public enum ProtoRankType
    {
        Challenge = 0,
        Season = 1,
        /// <summary>
        /// Pve and Target equal Challenge (0), and Pvp and LD_PVP equal Season (1).
        /// </summary>
        Pve = Challenge, Target = Challenge, Pvp = Season, LD_PVP = Season,
    }
}
