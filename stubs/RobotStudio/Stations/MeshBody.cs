// Stand-in for the RobotStudio host: a body of a mesh.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class MeshBody
    {
        public List<MeshFace> Faces { get; } = new List<MeshFace>();
    }
}
