// Stand-in for the RobotStudio host: the controller side of a connection (operating mode and motors state).
// The device's rule: it stands in Auto, a virtual controller with its motors on and a real one with them off; nothing
// on this machine turns its key. Its system inputs (RobIODomain.SystemInputs) act as a controller's do:
// Motors On turns the motors on, Motors Off turns them off and stops execution, Start / Start at Main start execution
// while the motors are on, Stop stops it. Each change is raised to the subscribers.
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
        private RobControllerState _state;

        internal RobControllerDomain(RobControllerConnection conn)
        {
            _conn = conn;
            _state = conn.ControllerInfo.Type == RobCtrlType.Virtual ? RobControllerState.MotorsOn : RobControllerState.MotorsOFF;
        }

        /// <summary>Runs a system input that went high.</summary>
        internal void RunSystemInput(RobSystemInput input)
        {
            switch (input)
            {
                case RobSystemInput.MotorsOn:
                    if (_state == RobControllerState.MotorsOFF)
                        SetState(RobControllerState.MotorsOn);
                    break;
                case RobSystemInput.MotorsOff:
                    _conn.Rapid.SetControllerExecutionState(RobControllerExecutionState.Stopped);
                    if (_state == RobControllerState.MotorsOn)
                        SetState(RobControllerState.MotorsOFF);
                    break;
                case RobSystemInput.Start:
                case RobSystemInput.StartMain:
                    if (_state == RobControllerState.MotorsOn)
                        _conn.Rapid.SetControllerExecutionState(RobControllerExecutionState.Running);
                    break;
                case RobSystemInput.Stop:
                    _conn.Rapid.SetControllerExecutionState(RobControllerExecutionState.Stopped);
                    break;
            }
        }

        private void SetState(RobControllerState state)
        {
            _state = state;
            foreach (var callback in _stateSubscribers.ToArray())
                callback(state);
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

    /// <summary>The actions a controller's system inputs are configured with.</summary>
    public enum RobSystemInput
    {
        MotorsOn,
        MotorsOff,
        Start,
        StartMain,
        Stop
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
