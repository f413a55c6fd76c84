// Stand-in for the RobotStudio host: a project (station) document.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio
{
    public partial class Project : ProjectObject
    {
        private static Project _active;

        /// <summary>The project open in the host; setting it connects the host to its controllers and raises ActiveProjectChanged.</summary>
        public static Project ActiveProject
        {
            get { return _active; }
            set
            {
                if (_active == value) return;
                _active = value;
                Controllers.ControllerManager.OpenStation(value as Stations.Station);
                ActiveProjectChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static event EventHandler ActiveProjectChanged;

        public static UndoContext UndoContext { get; } = new UndoContext();
    }
}
