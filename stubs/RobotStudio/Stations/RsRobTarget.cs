// Stand-in for the RobotStudio host: a robtarget (a frame in its work object, a robot configuration and external axes).
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsRobTarget : RsDataDeclaration
    {
        private ExternalAxisValues _eax = new ExternalAxisValues();

        public RsRobTarget() { DataType = "robtarget"; }

        /// <summary>The frame relative to the work object of the target that uses it.</summary>
        public Transform Frame { get; } = new Transform();
        public ConfigurationData ConfigurationData { get; set; } = new ConfigurationData();
        public ConfigurationStatus ConfigurationStatus { get; set; } = ConfigurationStatus.NotInitialized;

        /// <summary>Sets the configuration values (no joint values known); the status becomes Valid.</summary>
        public void SetConfiguration(int cf1, int cf4, int cf6, int cfx)
        {
            ConfigurationData = new ConfigurationData(cf1, cf4, cf6, cfx, null);
            ConfigurationStatus = ConfigurationStatus.Valid;
        }
        /// <summary>True when the robtarget is written inline in the instruction instead of as a declaration.</summary>
        public bool IsInline { get; set; }

        /// <summary>The move instructions of the task's paths whose arguments name this robtarget.</summary>
        public RsMoveInstruction[] GetReferencingInstructions()
        {
            System.Collections.Generic.List<RsMoveInstruction> list = new System.Collections.Generic.List<RsMoveInstruction>();
            RsTask task = GetInternalParentOfType<RsTask>();
            if (task == null) return list.ToArray();
            foreach (RsPathProcedure p in task.PathProcedures)
                foreach (RsInstruction i in p.Instructions)
                    if (i is RsMoveInstruction m && System.Array.IndexOf(m.GetAllRobTargets(), this) >= 0) list.Add(m);
            return list.ToArray();
        }

        public ExternalAxisValues GetExternalAxes(bool useSIUnits) => _eax.Clone();
        public void SetExternalAxes(ExternalAxisValues values, bool useSIUnits) { _eax = values.Clone(); }
        public ExternalAxisValues GetExternalAxes() => GetExternalAxes(true);
        public void SetExternalAxes(ExternalAxisValues values) { SetExternalAxes(values, true); }
    }
}
