// Stand-in for the RobotStudio host: a target, the pair of a work object and a robtarget.
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    /// <summary>The target's global frame = work object global frame * reference frame * robtarget frame.</summary>
    public partial class RsTarget : ProjectObject
    {
        public RsTarget(RsWorkObject workObject, RsRobTarget robTarget)
        {
            WorkObject = workObject;
            RobTarget = robTarget;
            ReferenceFrame = new Transform(() => WorkObject?.GlobalMatrix ?? Matrix4.Identity);
            Transform = new RsTargetTransform(this);
        }

        public RsWorkObject WorkObject { get; set; }
        public RsRobTarget RobTarget { get; set; }
        public Transform Transform { get; }
        public bool Visible { get; set; } = true;
        public double FrameSize { get; set; } = 0.1;
        public void Highlight() { }
        public void ResetHighlight() { }

        /// <summary>The name of its robtarget.</summary>
        public override string Name
        {
            get { return RobTarget?.Name ?? base.Name; }
            set { if (RobTarget != null) RobTarget.Name = value; else base.Name = value; }
        }

        /// <summary>Moves the robot of the target's task so that the tool reaches the target (its configuration first, then any);
        /// false when it cannot.</summary>
        public async System.Threading.Tasks.Task<bool> JumpToAsync(RsToolData tool, bool updateController)
        {
            Mechanism robot = GetInternalParentOfType<RsTask>()?.Mechanism;
            if (robot == null) return false;
            double[] joints = await robot.CalculateInverseKinematicsAsync(this, tool, true) ?? await robot.CalculateInverseKinematicsAsync(this, tool, false);
            return joints != null && await robot.SetJointValuesAsync(joints, updateController);
        }

        /// <summary>The frame the robtarget is expressed in, relative to the work object (identity by default).</summary>
        public Transform ReferenceFrame { get; }

        private sealed class RsTargetTransform : Transform
        {
            private readonly RsTarget _t;
            public RsTargetTransform(RsTarget t) : base(() => t.ReferenceFrame.GlobalMatrix) { _t = t; }
            public override Matrix4 Matrix
            {
                get { return _t.RobTarget?.Frame.Matrix ?? Matrix4.Identity; }
                set { if (_t.RobTarget != null) _t.RobTarget.Frame.Matrix = value; }
            }
        }
    }
}
