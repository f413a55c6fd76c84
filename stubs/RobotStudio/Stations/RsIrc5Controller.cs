// Stand-in for the RobotStudio host: an IRC5 (virtual) controller of the station.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsIrc5Controller : ProjectObject
    {
        public RsIrc5Controller()
        {
            Tasks = new ProjectObjectCollection<RsTask>(this);
            MechanicalUnits = new ProjectObjectCollection<RsMechanicalUnit>(this);
        }

        public RsIrc5Controller(string name) : this() { Name = name; }

        /// <summary>The system id as the host writes it: a braced upper-case GUID string.</summary>
        public string SystemId { get; set; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public ProjectObjectCollection<RsTask> Tasks { get; }
        private SystemState _systemState = SystemState.Started;

        /// <summary>Setting another state raises SystemStateChanged.</summary>
        public SystemState SystemState
        {
            get { return _systemState; }
            set { if (_systemState == value) return; _systemState = value; SystemStateChanged?.Invoke(this, EventArgs.Empty); }
        }

        public event EventHandler SystemStateChanged;
        public ProjectObjectCollection<RsMechanicalUnit> MechanicalUnits { get; }

        /// <summary>The mechanical units that belong to the task.</summary>
        public static RsMechanicalUnit[] FindMechanicalUnitsByTask(RsTask task) =>
            (task?.Parent as RsIrc5Controller)?.MechanicalUnits.Where(m => m.Task == task).ToArray() ?? new RsMechanicalUnit[0];
    }
}
