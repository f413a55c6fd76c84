// Stand-in for the RobotStudio host: a mechanical unit of a controller (a mechanism driven by one task).
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum MechanicalUnitActivationMode { Active, Inactive, OnlyDisabled, Activated, Deactivated, Enabled = Active, Disabled = Inactive }
    public enum MechanicalUnitType { Robot, TrackMotion, ExternalAxis, RailTrack = TrackMotion, IRBP, IRBT, ExternalRobot, ExternalAxisRail = TrackMotion, ExternalMechanicalUnit = ExternalAxis }

    public partial class RsMechanicalUnit : ProjectObject
    {
        public RsMechanicalUnit(string name, Mechanism mechanism, RsTask task) { Name = name; Mechanism = mechanism; Task = task; }

        public Mechanism Mechanism { get; set; }
        public RsTask Task { get; set; }
        public MechanicalUnitType MechanicalUnitType { get; set; }
        public MechanicalUnitActivationMode ActivationMode { get; set; } = MechanicalUnitActivationMode.Active;
        public bool ActivationAllowed { get; set; } = true;
        public bool DeactivationAllowed { get; set; } = true;
        public bool Conveyor { get; set; }
        public bool IsConveyor() => Conveyor;
        public Transform BaseFrame => Mechanism?.Transform ?? new Transform();

        /// <summary>Logical axes (eax_a = 1 ... eax_f = 6) this unit drives, one per active joint, in order.</summary>
        public int[] LogicalAxes { get; set; } = new int[0];

        public int[] GetLogicalAxis() => LogicalAxes;

        /// <summary>The flange of the unit's mechanism, null when it has none.</summary>
        public Flange? GetDefaultFlange() => Mechanism?.GetFlange(0);

        /// <summary>The mechanism joints this unit drives (base 1).</summary>
        public int[] GetActiveJoints() => Enumerable.Range(1, LogicalAxes.Length).ToArray();

        /// <summary>The indexes (base 0) of the unit's joints in its mechanism's joint list.</summary>
        public int[] GetMechanismJointIndex() => Enumerable.Range(0, LogicalAxes.Length).ToArray();
    }
}
