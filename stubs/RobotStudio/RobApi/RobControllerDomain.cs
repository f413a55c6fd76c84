// Stand-in for the RobotStudio host: the controller side of a connection (operating mode and motors state).
// The device's rule: it stands in Auto with its motors off; nothing on this machine turns its key or its motors.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    public partial class RobControllerDomain
    {
        private readonly RobControllerConnection _conn;
        private readonly List<Action<RobControllerOperatingMode>> _modeSubscribers = new List<Action<RobControllerOperatingMode>>();
        private readonly List<Action<RobControllerState>> _stateSubscribers = new List<Action<RobControllerState>>();
        private RobControllerOperatingMode _mode = RobControllerOperatingMode.Auto;
        private RobControllerState _state = RobControllerState.MotorsOFF;

        internal RobControllerDomain(RobControllerConnection conn)
        {
            _conn = conn;
        }

        /// <summary>The controller's identity as an XML document (name, system id, address, serial number).</summary>
        public Task<string> GetControllerInfoXml(RobControllerInfoType infoType)
        {
            var info = _conn.ControllerInfo;
            var xml = new System.Xml.Linq.XElement("ControllerInfo",
                new System.Xml.Linq.XElement("Name", info.Name),
                new System.Xml.Linq.XElement("SystemId", info.SystemId),
                new System.Xml.Linq.XElement("IPAddress", info.IPAddress),
                new System.Xml.Linq.XElement("SerialNo", info.SerialNo));
            return Task.FromResult(xml.ToString());
        }

        public Task<RobControllerState> GetControllerState()
        {
            return Task.FromResult(_state);
        }

        public Task<RobControllerOperatingMode> GetOperatingMode()
        {
            return Task.FromResult(_mode);
        }

        public Task<uint> SubscribeOnModeChange(Action<RobControllerOperatingMode> callback)
        {
            return Task.FromResult(_conn.AddSubscription(_modeSubscribers, callback));
        }

        public Task<uint> SubscribeOnStateChange(Action<RobControllerState> callback)
        {
            return Task.FromResult(_conn.AddSubscription(_stateSubscribers, callback));
        }
    }

    public enum RobControllerInfoType
    {
        Info
    }

    public enum RobControllerOperatingMode
    {
        Auto,
        Manual
    }

    public enum RobControllerState
    {
        Undefined,
        Initializing,
        MotorsOFF,
        MotorsOn,
        EmergencyStop,
        EmergencyStopReset,
        Failure
    }
}
