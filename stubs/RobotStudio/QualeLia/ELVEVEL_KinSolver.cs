// Stand-in for the RobotStudio host: a kinematic solver for a robot, optionally on a track.
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace QualeLia.AdditionalTools
{
    public partial class ELVEVEL_KinSolver : KinSolver<ELVEVEL_KinResult>
    {
        public ELVEVEL_KinSolver(Mechanism robot) : base(robot) { }
        public ELVEVEL_KinSolver(Mechanism robot, Mechanism track) : base(robot, track) { }
    }
}
