// Stand-in for the RobotStudio host: the controller network scanner.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.Controllers.Discovery
{
    /// <summary>
    /// Finds the virtual controllers of the open station (one per station controller, at the loopback address).
    /// It never looks on a network, so it finds no real controller.
    /// </summary>
    public partial class NetworkScanner
    {
        public ControllerInfo[] GetControllers(NetworkScannerSearchCriterias criterias)
        {
            var found = new List<ControllerInfo>();
            if ((criterias & NetworkScannerSearchCriterias.Virtual) != 0 && Project.ActiveProject is Station station)
            {
                foreach (RsIrc5Controller controller in station.Irc5Controllers)
                {
                    if (Guid.TryParse(controller.SystemId, out Guid systemId))
                        found.Add(new ControllerInfo(systemId, controller.Name, true, IPAddress.Loopback));
                }
            }
            return found.ToArray();
        }

        public bool TryFind(Guid systemId, out ControllerInfo controllerInfo)
        {
            controllerInfo = GetControllers(NetworkScannerSearchCriterias.Real | NetworkScannerSearchCriterias.Virtual)
                .FirstOrDefault(c => c.SystemId == systemId);
            return controllerInfo != null;
        }
    }

    [Flags]
    public enum NetworkScannerSearchCriterias
    {
        None = 0,
        Real = 1,
        Virtual = 2
    }
}
