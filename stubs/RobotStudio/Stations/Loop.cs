// Stand-in for the RobotStudio host: a closed loop of coedges bounding a face.
using System.Collections.Generic;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class Loop
    {
        /// <summary>The loop along the corners of a polygon, back to the first corner.</summary>
        public Loop(IList<Vector3> corners, Face face = null)
        {
            for (int i = 0; i < corners.Count; i++)
                Coedges.Add(new Coedge(new Edge(corners[i], corners[(i + 1) % corners.Count]), false) { Face = face });
        }

        public List<Coedge> Coedges { get; } = new List<Coedge>();
    }
}
