// Stand-in for the RobotStudio host: a face of a mesh body: its vertices and the wire (line) indices into them.
using System.Collections.Generic;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class MeshFace
    {
        public List<Vector3> Vertices { get; } = new List<Vector3>();

        public List<int> WireIndices { get; } = new List<int>();
    }
}
