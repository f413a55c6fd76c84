// Stand-in for the RobotStudio host: a jointtarget (robot axes and external axes).
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsJointTarget : RsDataDeclaration
    {
        private RobotAxisValues _rax = new RobotAxisValues();
        private ExternalAxisValues _eax = new ExternalAxisValues();

        public RsJointTarget() { DataType = "jointtarget"; }

        public bool Visible { get; set; } = true;
        public double FrameSize { get; set; } = 0.1;
        public void Highlight() { }
        public void ResetHighlight() { }

        public RobotAxisValues GetRobotAxes(bool useSIUnits) => _rax.Clone();
        public void SetRobotAxes(RobotAxisValues values, bool useSIUnits) { _rax = values.Clone(); }
        public void SetRobotAxes(RobotAxisValues values, Mechanism mechanism, bool useSIUnits) { SetRobotAxes(values, useSIUnits); }
        public ExternalAxisValues GetExternalAxes() => GetExternalAxes(true);
        public void SetExternalAxes(ExternalAxisValues values) { SetExternalAxes(values, true); }
        public ExternalAxisValues GetExternalAxes(bool useSIUnits) => _eax.Clone();
        public void SetExternalAxes(ExternalAxisValues values, bool useSIUnits) { _eax = values.Clone(); }

        /// <summary>Sets the robot of the jointtarget's task to its joint values; false when there is none or they are refused.</summary>
        public System.Threading.Tasks.Task<bool> JumpToAsync(bool updateController)
        {
            Mechanism robot = GetInternalParentOfType<RsTask>()?.Mechanism;
            return robot == null ? System.Threading.Tasks.Task.FromResult(false) : robot.SetJointValuesAsync(GetJointValues(robot, true), updateController);
        }

        /// <summary>The joint values for the mechanism: its first joints from the robot axes.</summary>
        public double[] GetJointValues(Mechanism mechanism, bool useSIUnits)
        {
            double[] r = _rax.GetAxisValues();
            int n = mechanism != null ? mechanism.NumActiveJoints : r.Length;
            double[] v = new double[n];
            for (int i = 0; i < n && i < r.Length; i++) v[i] = r[i];
            return v;
        }
    }
}
