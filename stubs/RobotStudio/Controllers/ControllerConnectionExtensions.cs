// Stand-in for the RobotStudio host: a station controller's connection, from the host's controller references.
using System;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;

namespace RobotStudio.Services.Controller
{
    public static partial class ControllerConnectionExtensions
    {
        /// <summary>The connection of the robot controller reference with the controller's system id, or null.</summary>
        public static RobControllerConnection GetControllerConnection(this RsIrc5Controller controller) =>
            ControllerManager.ControllerReferences.FirstOrDefault(r => r.ControllerType == ControllerType.RobotController
                && Guid.TryParse(controller.SystemId, out Guid id) && id == r.SystemId)?.RobControllerConnection;
    }
}
