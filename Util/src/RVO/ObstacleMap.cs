/*
 * Serializes obstacle polygons as an int count followed by each Obs, where an Obs is an int vertex
 * count followed by the x and y of each vertex as Fixed values. Read appends to the existing
 * obstacles list without clearing it, so reading into a filled map keeps the old polygons.
 */
using System.Collections.Generic;
namespace RVO
{
    public class ObstacleMap: Util.ISerializable
    {
        public void Write(Util.IStream os)
        {
            os.WriteInt32(obstacles.Count);
            for (int i = 0; i < obstacles.Count; i++) {
                obstacles[i].Write(os);
            }
        }

        public void Read(Util.IStream os)
        {
            var count = os.ReadInt32();
            for (int i = 0; i < count; i++) {
                Obs obs = new Obs();
                obs.Read(os);
                obstacles.Add(obs);
            }
        }

        public List<Obs> obstacles = new List<Obs>();

        /// <summary>
        /// One polygon given by its vertex list in vss.
        /// </summary>
        public class Obs : Util.ISerializable
        {
            public List<FEVector2D> vss;
            public void Write(Util.IStream os)
            {
                os.WriteInt32(vss.Count);
                for (int i = 0; i < vss.Count; i++) {
                    var v = vss[i];
                    os.WriteFixed(v.x);
                    os.WriteFixed(v.y);
                }
            }
            public void Read(Util.IStream os)
            {
                var count = os.ReadInt32();
                // Replaces any earlier vertex list, with capacity preset from the stored count.
                vss = new List<FEVector2D>(count);
                for (int i = 0; i < count; i++) {
                    FEVector2D v = default(FEVector2D);
                    v.x = os.ReadFixed();
                    v.y = os.ReadFixed();
                    vss.Add(v);
                }
            }
        }
    }
}
