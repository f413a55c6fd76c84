// Stand-in for the RobotStudio host: a simulation configuration (simulated objects, per-controller and per-task settings, event table).
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum VirtualTimeMode
    {
        Continuous,
        Episode,
        RestartedFromEachCycle
    }

    public enum SimulationRunMode
    {
        Continuous,
        SingleCycle
    }

    public partial class SimulationConfiguration : ProjectObject
    {
        public bool DataRecordingEnabled { get; set; }
        public VirtualTimeMode VirtualTimeMode { get; set; }
        public List<ProjectObject> SimulatedObjects { get; } = new List<ProjectObject>();
        public EventTable EventTable { get; } = new EventTable();
        public ControllerSimulationConfigurationCollection ControllerConfigurations { get; } = new ControllerSimulationConfigurationCollection();
    }

    public partial class SimulationConfigurationCollection : List<SimulationConfiguration>
    {
    }

    public partial class EventTable
    {
        public List<EventTableEntry> EventTableEntries { get; } = new List<EventTableEntry>();
    }

    public partial class EventTableEntry
    {
        public string Name { get; set; }
        public bool Active { get; set; }

        public object Copy() => new EventTableEntry { Name = Name, Active = Active };
    }

    public partial class ControllerSimulationConfiguration
    {
        public SimulationRunMode RunMode { get; set; }
        public TaskSimulationConfigurationCollection TaskConfigurations { get; } = new TaskSimulationConfigurationCollection();
    }

    public partial class ControllerSimulationConfigurationCollection
    {
        private readonly Dictionary<RsIrc5Controller, ControllerSimulationConfiguration> _byController = new Dictionary<RsIrc5Controller, ControllerSimulationConfiguration>();

        public ControllerSimulationConfiguration this[RsIrc5Controller controller]
        {
            get
            {
                if (!_byController.TryGetValue(controller, out var conf))
                    _byController[controller] = conf = new ControllerSimulationConfiguration();
                return conf;
            }
        }
    }

    public partial class TaskSimulationConfiguration
    {
        public bool Active { get; set; } = true;
        public string EntryPoint { get; set; } = "main";
    }

    public partial class TaskSimulationConfigurationCollection
    {
        private readonly Dictionary<RsTask, TaskSimulationConfiguration> _byTask = new Dictionary<RsTask, TaskSimulationConfiguration>();

        public TaskSimulationConfiguration this[RsTask task]
        {
            get
            {
                if (!_byTask.TryGetValue(task, out var conf))
                    _byTask[task] = conf = new TaskSimulationConfiguration();
                return conf;
            }
        }
    }
}
