// Stand-in for the RobotStudio host: the controller side of a connection (operating mode and motors state).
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

        /// <summary>Sets the controller (motors) state; a change is raised to the subscribers.</summary>
        public void SetControllerState(RobControllerState state)
        {
            if (state == _state)
                return;
            _state = state;
            foreach (var callback in _stateSubscribers.ToArray())
                callback(state);
        }

        /// <summary>Sets the operating mode (the key switch); a change is raised to the subscribers.</summary>
        public void SetOperatingMode(RobControllerOperatingMode mode)
        {
            if (mode == _mode)
                return;
            _mode = mode;
            foreach (var callback in _modeSubscribers.ToArray())
                callback(mode);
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
