// Stand-in for the RobotStudio host: the mesh of one level of detail of a part, and its levels.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class MeshPart
    {
        public List<MeshBody> Bodies { get; } = new List<MeshBody>();
    }

    public enum DetailLevels
    {
        DetailLevel0,
        DetailLevel1,
        DetailLevel2
    }
}
