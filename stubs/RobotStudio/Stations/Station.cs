// Stand-in for the RobotStudio host: a station (the project holding controllers and graphic components).
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Math;

using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class Station : Project, IHasGraphicComponents
    {
        public Station()
        {
            Irc5Controllers = new ProjectObjectCollection<RsIrc5Controller>(this);
            GraphicComponents = new ProjectObjectCollection<GraphicComponent>(this);
            Attachments = new ProjectObjectCollection<Attachment>(this);
            Transform = new Transform();
        }

        /// <summary>The active project when it is a station.</summary>
        public static Station ActiveStation => Project.ActiveProject as Station;

        public ProjectObjectCollection<RsIrc5Controller> Irc5Controllers { get; }
        public ProjectObjectCollection<GraphicComponent> GraphicComponents { get; }
        public Transform Transform { get; }
        /// <summary>The user coordinate system.</summary>
        public Transform UCS { get; set; } = new Transform();

        /// <summary>The task the station's commands work on.</summary>
        public RsTask ActiveTask
        {
            get => _activeTask;
            set
            {
                if (_activeTask == value) return;
                RsTask old = _activeTask;
                _activeTask = value;
                ActiveTaskChanged?.Invoke(this, new ProjectObjectPropertyChangedEventArgs("ActiveTask", old, value));
            }
        }
        private RsTask _activeTask;
        public event ProjectObjectPropertyChangedEventHandler ActiveTaskChanged;

        public ProjectObjectCollection<Attachment> Attachments { get; }
        public TemporaryGraphicCollection TemporaryGraphics { get; } = new TemporaryGraphicCollection();
        /// <summary>The documents saved with the station.</summary>
        public List<ProjectDocument> Documents { get; } = new List<ProjectDocument>();
        public IOSignalCollection IOSignals { get; } = new IOSignalCollection();
        public SimulationConfigurationCollection SimulationConfigurations { get; } = new SimulationConfigurationCollection();

        /// <summary>The object of the station (at any depth) with the given unique id, null when there is none.</summary>
        public ProjectObject GetObjectFromUniqueId(string uniqueId) => Descendants().FirstOrDefault(o => o.UniqueId == uniqueId);

        /// <summary>Every graphic component of the station (nested ones too) that is of the given type.</summary>
        public GraphicComponent[] FindGraphicComponentsByType(Type type) => Descendants().OfType<GraphicComponent>().Where(type.IsInstanceOfType).ToArray();
    }
}
