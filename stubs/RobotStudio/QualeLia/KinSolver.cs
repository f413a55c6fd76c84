// Stand-in for the RobotStudio host: a kinematic solver for a robot, optionally on a track (uses the mechanism's stated rule).
using System.Threading.Tasks;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace QualeLia.AdditionalTools
{
    public partial class KinSolver<TResult> where TResult : KinResult, new()
    {
        public KinSolver(Mechanism robot) : this(robot, null) { }
        public KinSolver(Mechanism robot, Mechanism track) { ParentMechanismRobot = robot; ParentMechanismTrack = track; }

        public Mechanism ParentMechanismRobot { get; }
        public Mechanism ParentMechanismTrack { get; }

        /// <summary>The global flange frame of the robot for the joint values; ok is false outside the limits.</summary>
        public Matrix4 KinForward(double[] jointValues, ref bool ok)
        {
            ForwardKinematicsResult r = ForwardKinematicsResult.Ok;
            Matrix4 m = ParentMechanismRobot.CalculateForwardKinematics(jointValues, ref r);
            ok = r == ForwardKinematicsResult.Ok;
            return m;
        }

        private TResult Solve(Matrix4 baseGlobal, Matrix4 tool, Matrix4 pose)
        {
            double[] j = ParentMechanismRobot.CalculateInverseKinematics(baseGlobal.Inverse() * pose, tool);
            return new TResult { Joints = j, OutsideLimits = j == null };
        }

        /// <summary>Joint values placing the tool at the global pose.</summary>
        public Task<TResult> KinInverseAsync(RsToolData tool, double[] startJointValues, Matrix4 pose) =>
            Task.FromResult(Solve(ParentMechanismRobot.Transform.GlobalMatrix, tool?.Frame.Matrix ?? Matrix4.Identity, pose));

        /// <summary>The same with the track at the given joint values (the robot base rides on the track flange).</summary>
        public Task<TResult> KinInverseAsync(RsToolData tool, double[] startJointValues, double[] trackValues, Matrix4 pose)
        {
            if (ParentMechanismTrack == null) return KinInverseAsync(tool, startJointValues, pose);
            ForwardKinematicsResult r = ForwardKinematicsResult.Ok;
            Matrix4 baseGlobal = ParentMechanismTrack.CalculateForwardKinematics(trackValues, ref r) * ParentMechanismRobot.TrackOffset;
            return Task.FromResult(Solve(baseGlobal, tool?.Frame.Matrix ?? Matrix4.Identity, pose));
        }

        /// <summary>Joint values placing the flange at the global pose.</summary>
        public Task<TResult> KinInverseAsync(double[] startJointValues, Matrix4 pose) =>
            Task.FromResult(Solve(ParentMechanismRobot.Transform.GlobalMatrix, Matrix4.Identity, pose));
    }
}
