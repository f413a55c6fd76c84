// Stand-in for the RobotStudio host: a controller reached through the controller SDK (an in-memory device).
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers.Discovery;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.Controllers
{
    /// <summary>
    /// One in-memory controller per system id: connecting again gives the same device, so its RobotWare options,
    /// RAPID tasks, IO signals and operating mode live on. A virtual controller starts in auto mode with one RAPID task
    /// per task of the station controller it stands for; a real one starts in manual mode.
    /// </summary>
    public partial class Controller : IDisposable
    {
        private static readonly Dictionary<Guid, Controller> _devices = new Dictionary<Guid, Controller>();

        private Controller(ControllerInfo info)
        {
            ControllerInfo = info;
            OperatingMode = info.IsVirtual ? ControllerOperatingMode.Auto : ControllerOperatingMode.ManualReducedSpeed;
            foreach (RsTask task in RobotStudio.Controllers.ControllerManager.FindStationController(info.SystemId)?.Tasks ?? new RsTask[0])
                Rapid.Tasks.Add(new Task(task.Name));
        }

        public static Controller Connect(ControllerInfo info, ConnectionType type, bool supressEvents)
        {
            if (!_devices.TryGetValue(info.SystemId, out var controller))
            {
                controller = new Controller(info);
                _devices.Add(info.SystemId, controller);
            }
            controller.IsDisposed = false;
            return controller;
        }

        public ControllerInfo ControllerInfo { get; }

        public string SystemName => ControllerInfo.SystemName;

        public ControllerOperatingMode OperatingMode { get; internal set; }

        public RobotWare RobotWare { get; } = new RobotWare();

        public Rapid Rapid { get; } = new Rapid();

        public IOSystem IOSystem { get; } = new IOSystem();

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public enum ConnectionType
    {
        Standalone,
        RobotStudio
    }

    public enum ControllerOperatingMode
    {
        Init,
        Auto,
        ManualReducedSpeed,
        ManualFullSpeed
    }
}
