// Stand-in for the RobotStudio host: a reference to a controller the host knows, with its connection.
using System;
using RobotStudio.Services.RobApi;

namespace DRAVEVIO.Robotics.RobotStudio.Controllers
{
    public partial class ControllerObjectReference
    {
        public ControllerObjectReference(Guid systemId, ControllerType controllerType, RobControllerConnection connection)
        {
            SystemId = systemId;
            ControllerType = controllerType;
            RobControllerConnection = connection;
        }

        public Guid SystemId { get; }

        public ControllerType ControllerType { get; }

        public RobControllerConnection RobControllerConnection { get; }
    }

    public enum ControllerType
    {
        RobotController,
        RealController
    }
}
