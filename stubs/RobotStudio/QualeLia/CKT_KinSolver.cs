// Stand-in for the RobotStudio host: a kinematic solver for a robot, optionally on a track.
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace QualeLia.AdditionalTools
{
    public partial class CKT_KinSolver : KinSolver<CKT_KinResult>
    {
        public CKT_KinSolver(Mechanism robot) : base(robot) { }
        public CKT_KinSolver(Mechanism robot, Mechanism track) : base(robot, track) { }
    }
}
