// Stand-in for the RobotStudio host: the IO system of a controller connection (signals kept in memory).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    /// <summary>
    /// Signals live in memory. A write sets the value; a pulse sets it for ActivePulseLength ms and then
    /// back, PulseNo times, before the write returns. Each change is raised to that signal's subscribers and
    /// handed to the info stream. A signal cross-connected to a system input (SystemInputs) has the controller
    /// run that input when it goes high. Writing an unknown signal gives Status -1.
    /// </summary>
    public partial class RobIODomain
    {
        private readonly RobControllerConnection _conn;
        private readonly Dictionary<string, RobIOSignalObject> _signals = new Dictionary<string, RobIOSignalObject>();
        private readonly Dictionary<string, List<Action<string, RobIOSignalValue, RobIOSignalLogicalState>>> _subscribers =
            new Dictionary<string, List<Action<string, RobIOSignalValue, RobIOSignalLogicalState>>>();

        internal RobIODomain(RobControllerConnection conn)
        {
            _conn = conn;
        }

        /// <summary>System inputs cross-connected to signals: signal name, the input it drives.</summary>
        public Dictionary<string, RobSystemInput> SystemInputs { get; } = new Dictionary<string, RobSystemInput>();

        /// <summary>Adds a signal to the controller's IO configuration.</summary>
        public void AddSignal(string name, RobIOSignalType type, uint digitalValue = 0)
        {
            _signals[name] = new RobIOSignalObject(name, type, new RobIOSignalValue { IsDigital = true, DigitalValue = digitalValue });
        }

        public Task<RobIOSignalObject[]> SearchIOSignals(RobIOSignalSearchProperties properties)
        {
            var found = _signals.Values.Where(s =>
                properties.Method == RobIOSignalSearchMethod.Any ||
                (properties.Method == RobIOSignalSearchMethod.Name && s.Name == properties.Name) ||
                (properties.Method == RobIOSignalSearchMethod.Contains && s.Name.Contains(properties.Name ?? string.Empty)));
            return Task.FromResult(found.Select(s => s.Copy()).ToArray());
        }

        public Task<uint> SubscribeOnIOSignal(string name, bool raiseNow, Action<string, RobIOSignalValue, RobIOSignalLogicalState> callback)
        {
            var cookie = _conn.AddSubscription(_subscribers, name, callback);
            if (raiseNow && _signals.TryGetValue(name, out var signal))
                callback(name, signal.LogicalValue.Copy(), default(RobIOSignalLogicalState));
            return Task.FromResult(cookie);
        }

        public async Task<RobIOSignalWriteResult> TryWriteIOSignal(string name, RobIOSignalWriteMode mode, RobIOSignalValue value, RobIOSignalWriteArguments arguments)
        {
            if (!_signals.TryGetValue(name, out var signal))
                return new RobIOSignalWriteResult { Status = -1 };
            if (arguments != null && arguments.Delay > 0)
                await Task.Delay(arguments.Delay);
            if (mode == RobIOSignalWriteMode.Pulse)
            {
                var before = signal.LogicalValue.DigitalValue;
                var pulses = arguments == null ? 1 : System.Math.Max(1, arguments.PulseNo);
                for (var i = 0; i < pulses; i++)
                {
                    SetValue(signal, value.DigitalValue);
                    if (arguments != null && arguments.ActivePulseLength > 0)
                        await Task.Delay(arguments.ActivePulseLength);
                    SetValue(signal, before);
                }
            }
            else
                SetValue(signal, value.DigitalValue);
            return new RobIOSignalWriteResult { Status = 0 };
        }

        private void SetValue(RobIOSignalObject signal, uint digitalValue)
        {
            if (signal.LogicalValue.DigitalValue == digitalValue)
                return;
            signal.LogicalValue.DigitalValue = digitalValue;
            if (_subscribers.TryGetValue(signal.Name, out var list))
                foreach (var callback in list.ToArray())
                    callback(signal.Name, signal.LogicalValue.Copy(), default(RobIOSignalLogicalState));
            _conn.InfoStream.SignalChanged(signal.Name, digitalValue);
            if (digitalValue != 0 && SystemInputs.TryGetValue(signal.Name, out var systemInput))
                _conn.Controller.RunSystemInput(systemInput);
        }
    }
}
