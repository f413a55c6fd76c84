// Stand-in for the RobotStudio host: a mechanism (robot, track or positioner) with a simple stated kinematic rule.
using System;
using System.Linq;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum MechanismType { Robot, SerialKinematicsRobot, TrackMotion, Device, Tool, ExternalAxis, ClosedKinematicSystem, OrientableDevice, TcpRobot = Robot, SerialRobot = SerialKinematicsRobot, GantryRobot = ClosedKinematicSystem, GanttryRobot = ClosedKinematicSystem }
    public enum ForwardKinematicsResult { Ok, NoError = Ok, Success = Ok, OutsideLimits, Failed }

    /// <summary>
    /// The kinematic rule of this stand-in: a robot (six joints) places its flange, in its base frame, at
    /// translation (j1, j2, j3) in metres with the rotation of Euler angles Z-Y-X (j4, j5, j6) in radians;
    /// any other mechanism moves its flange along its base X axis by the sum of its joint values.
    /// Inverse kinematics is the exact inverse of that rule (one solution; outside the limits gives none).
    /// </summary>
    public partial class Mechanism : GraphicComponent
    {
        private double[] _joints;

        public Mechanism(MechanismType type, int joints)
        {
            MechanismType = type;
            _joints = new double[joints];
            LowerLimits = Enumerable.Repeat(-10.0, joints).ToArray();
            UpperLimits = Enumerable.Repeat(10.0, joints).ToArray();
        }

        public MechanismType MechanismType { get; set; }
        private bool IsRobot => MechanismType == MechanismType.Robot || MechanismType == MechanismType.SerialKinematicsRobot;
        public bool MultiAxisRobot { get; set; }
        public int NumActiveJoints => _joints.Length;
        /// <summary>The numbers (from 1) of the active joints.</summary>
        public int[] GetActiveJoints() => Enumerable.Range(1, _joints.Length).ToArray();
        public double[] LowerLimits { get; set; }
        public double[] UpperLimits { get; set; }
        public double[] HomePosition { get; set; }

        /// <summary>The tool frames a tool mechanism defines.</summary>
        public System.Collections.Generic.List<ToolDataInfo> ToolDataInfos { get; } = new System.Collections.Generic.List<ToolDataInfo>();
        public ToolDataInfo[] GetToolDataInfo() => ToolDataInfos.ToArray();

        /// <summary>A track that carries this robot, and the offset of the robot base on its flange.</summary>
        public Mechanism Track { get; set; }
        public Matrix4 TrackOffset { get; set; } = Matrix4.Identity;

        public double[] GetJointValues() => (double[])_joints.Clone();

        public bool SetJointValues(double[] values, bool updateController = false)
        {
            if (values == null) return false;
            for (int i = 0; i < _joints.Length && i < values.Length; i++) _joints[i] = values[i];
            JointValuesChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Raised when the joint values are set.</summary>
        public event EventHandler JointValuesChanged;

        /// <summary>The flange frame for the present joint values.</summary>
        public Flange GetFlange(int index = 0) => new Flange(this, Local(_joints));

        /// <summary>The task driving the mechanism: the task whose robot it is, else the task of its mechanical unit.</summary>
        public RsTask Task
        {
            get
            {
                Station station = GetInternalParentOfType<Station>() ?? Station.ActiveStation;
                if (station == null) return null;
                foreach (RsIrc5Controller c in station.Irc5Controllers)
                {
                    RsTask t = c.Tasks.FirstOrDefault(k => k.Mechanism == this) ?? c.MechanicalUnits.FirstOrDefault(m => m.Mechanism == this)?.Task;
                    if (t != null) return t;
                }
                return null;
            }
        }

        /// <summary>The attachment that holds this mechanism, or the one that holds the nearest parent that is attached.</summary>
        public Attachment FindAttachmentRecursiveUpwards()
        {
            Station station = GetInternalParentOfType<Station>();
            for (ProjectObject o = this; station != null && o != null; o = o.Parent)
                foreach (Attachment a in station.Attachments)
                    if (a.AttachmentChild == o) return a;
            return null;
        }

        public Task<bool> SetJointValuesAsync(double[] values, bool updateController = false) => System.Threading.Tasks.Task.FromResult(SetJointValues(values, updateController));

        public double[] GetHomePosition() => HomePosition ?? new double[_joints.Length];

        public JointType[] GetJointTypes() =>
            Enumerable.Range(0, _joints.Length).Select(i => IsRobot && i >= 3 || MechanismType != MechanismType.Robot && MechanismType != MechanismType.TrackMotion ? JointType.Revolute : JointType.Prismatic).ToArray();

        public void GetJointLimits(out double[] lower, out double[] upper)
        {
            lower = (double[])LowerLimits.Clone(); upper = (double[])UpperLimits.Clone();
        }

        public void GetJointLimits(double[] jointValues, ref double[] lower, ref double[] upper) => GetJointLimits(out lower, out upper);

        private bool InLimits(double[] j) => j.Select((v, i) => v >= LowerLimits[i] - 1e-9 && v <= UpperLimits[i] + 1e-9).All(b => b);

        /// <summary>The flange frame in the base frame by the rule above.</summary>
        private Matrix4 Local(double[] j)
        {
            double v(int i) => i < j.Length ? j[i] : 0;
            if (IsRobot)
                return new Matrix4(new Vector3(v(0), v(1), v(2)), new Vector3(v(3), v(4), v(5)));
            return new Matrix4(new Vector3(j.Sum(), 0, 0));
        }

        /// <summary>The global flange frame for the joint values.</summary>
        public Matrix4 CalculateForwardKinematics(double[] jointValues, ref ForwardKinematicsResult result)
        {
            result = InLimits(jointValues) ? ForwardKinematicsResult.Ok : ForwardKinematicsResult.OutsideLimits;
            return Transform.GlobalMatrix * Local(jointValues);
        }

        /// <summary>The frame of joint i (base 0) for the joint values: the flange frame of the joints up to it.</summary>
        public bool GetJointTransform(int index, double[] jointValues, ref Matrix4 transform)
        {
            if (index < 0 || index >= _joints.Length) return false;
            double[] j = jointValues.Take(index + 1).ToArray();
            transform = Transform.GlobalMatrix * Local(j);
            return true;
        }

        public Matrix4 GetJointTransform(int index)
        {
            Matrix4 m = Matrix4.Identity;
            GetJointTransform(index, _joints, ref m);
            return Transform.GlobalMatrix.Inverse() * m;
        }

        /// <summary>Joint values that place the tool (frame on the flange) at the pose given in the base frame; null when outside the limits.</summary>
        public double[] CalculateInverseKinematics(Matrix4 poseInBase, Matrix4 tool)
        {
            Matrix4 flange = poseInBase * tool.Inverse();
            double[] j;
            if (IsRobot)
            {
                Vector3 t = flange.Translation, e = flange.EulerZYX;
                j = new[] { t.x, t.y, t.z, e.x, e.y, e.z }.Take(_joints.Length).ToArray();
            }
            else
            {
                j = new double[_joints.Length];
                if (j.Length > 0) j[0] = flange.Translation.x;
            }
            return InLimits(j) ? j : null;
        }

        /// <summary>The same for a pose given in global coordinates when isGlobal, else in the base frame.</summary>
        public Task<double[]> CalculateInverseKinematicsAsync(Matrix4 pose, Matrix4 tool, bool isGlobal) =>
            System.Threading.Tasks.Task.FromResult(CalculateInverseKinematics(isGlobal ? Transform.GlobalMatrix.Inverse() * pose : pose, tool));

        /// <summary>The same for a pose given in the base frame.</summary>
        public Task<double[]> CalculateInverseKinematicsAsync(Matrix4 poseInBase, Matrix4 tool) => CalculateInverseKinematicsAsync(poseInBase, tool, false);

        /// <summary>The same; the preferred joint values and arm angles do not change the single solution of the rule.</summary>
        public Task<double[]> CalculateInverseKinematicsAsync(Matrix4 pose, double[] preferredJointValues, double[] armAngles, Matrix4 tool, bool isGlobal) =>
            CalculateInverseKinematicsAsync(pose, tool, isGlobal);

        public Task<double[]> CalculateInverseKinematicsAsync(RsTarget target, RsToolData tool, bool useConfiguration) =>
            CalculateInverseKinematicsAsync(target.Transform.GlobalMatrix, tool?.Frame.Matrix ?? Matrix4.Identity, true);

        public ConfigurationData GetConfiguration() => GetConfiguration(_joints);
        public ConfigurationData GetConfiguration(double[] jointValues) => ConfigurationData.FromJointValues(jointValues);

        public async Task<ConfigurationData[]> GetAllConfigurationsAsync(RsTarget target, RsToolData tool, bool useConfiguration)
        {
            double[] j = await CalculateInverseKinematicsAsync(target, tool, useConfiguration);
            return j == null ? new ConfigurationData[0] : new[] { GetConfiguration(j) };
        }

        /// <summary>The configurations of the present joint values (one, by the rule above).</summary>
        public Task<ConfigurationData[]> GetAllConfigurationsAsync(bool useConfiguration) => System.Threading.Tasks.Task.FromResult(new[] { GetConfiguration() });

        public Task<ConfigurationData[]> GetAllConfigurationsAsync(RsMoveInstruction instruction, bool useConfiguration)
        {
            RsTarget t = instruction.GetToTarget();
            return t == null ? System.Threading.Tasks.Task.FromResult(new ConfigurationData[0]) : GetAllConfigurationsAsync(t, instruction.GetToolData(), useConfiguration);
        }

        /// <summary>True when inverse kinematics finds joint values within the limits for the global pose.</summary>
        public async Task<bool> CanReachAsync(Matrix4 pose, Matrix4 tool) => await CalculateInverseKinematicsAsync(pose, tool, true) != null;

        /// <summary>The track carrying this mechanism (null if none) and the offset of the mechanism on it.</summary>
        public Mechanism GetTrackAndOffset(ref Matrix4 offset)
        {
            offset = TrackOffset;
            return Track;
        }
    }
}
