// Stand-in for the RobotStudio host: what the network scanner tells about a controller it found.
using System;
using System.Net;

namespace DRAVEVIO.Robotics.Controllers.Discovery
{
    public partial class ControllerInfo
    {
        public ControllerInfo(Guid systemId, string systemName, bool isVirtual, IPAddress ipAddress)
        {
            SystemId = systemId;
            SystemName = systemName;
            IsVirtual = isVirtual;
            IPAddress = ipAddress;
        }

        public Guid SystemId { get; }

        public string SystemName { get; }

        public bool IsVirtual { get; }

        public IPAddress IPAddress { get; }
    }
}
