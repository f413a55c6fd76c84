// Stand-in for the RobotStudio host: the info stream of a controller connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    /// <summary>
    /// Channels are defined for a motion (MOC) value of a mechanical unit or for an IO signal (EIO) and get
    /// ids 1, 2, ... While started, each motion value given to FeedMotion and each change of a defined IO signal
    /// is sent to the subscribers on the channels defined for it, stamped with the time of the last motion value.
    /// </summary>
    public partial class RobInfoStreamDomain
    {
        private readonly RobControllerConnection _conn;
        private readonly Dictionary<uint, (string Name, object SignalType, int ObjectIndex)> _channels = new Dictionary<uint, (string, object, int)>();
        private readonly List<Action<IEnumerable<IRobInfoStreamData>>> _subscribers = new List<Action<IEnumerable<IRobInfoStreamData>>>();
        private uint _nextChannel = 1;
        private uint _clock;

        internal RobInfoStreamDomain(RobControllerConnection conn)
        {
            _conn = conn;
        }

        public bool IsStarted { get; private set; }

        public bool IsConnected { get; private set; }

        public RobInfoStreamProtocol Protocol { get; private set; } = RobInfoStreamProtocol.Log;

        /// <summary>The event data of each motion segment, by the segment data the stream reported.</summary>
        public Dictionary<string, string> SegmentEventData { get; } = new Dictionary<string, string>();

        public Task Connect(int timeout)
        {
            IsConnected = true;
            return Task.CompletedTask;
        }

        public Task Disconnect()
        {
            IsConnected = false;
            return Task.CompletedTask;
        }

        public Task SetProtocol(RobInfoStreamProtocol protocol)
        {
            Protocol = protocol;
            return Task.CompletedTask;
        }

        public Task Start()
        {
            IsStarted = true;
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            IsStarted = false;
            return Task.CompletedTask;
        }

        public Task UndefineAll()
        {
            _channels.Clear();
            return Task.CompletedTask;
        }

        public Task<uint> DefineMoc(int domain, RobInfoStreamMocSignalType signalType, string mechUnit, int objectIndex, int rate, int latency)
        {
            return Task.FromResult(Define(mechUnit, signalType, objectIndex));
        }

        public Task<uint> DefineEio(string signalName, RobInfoStreamEioSigType signalType, int option)
        {
            return Task.FromResult(Define(signalName, signalType, 0));
        }

        public Task<uint> Subscribe(Action<IEnumerable<IRobInfoStreamData>> callback)
        {
            return Task.FromResult(_conn.AddSubscription(_subscribers, callback));
        }

        /// <summary>Gives the stream a motion value of a mechanical unit at a controller time (ms).</summary>
        public void FeedMotion(uint timeStamp, string mechUnit, RobInfoStreamMocSignalType signalType, int objectIndex, object value)
        {
            _clock = timeStamp;
            Send(c => c.Name == mechUnit && Equals(c.SignalType, signalType) && c.ObjectIndex == objectIndex, value);
        }

        internal void SignalChanged(string signalName, uint value)
        {
            Send(c => c.Name == signalName && c.SignalType is RobInfoStreamEioSigType, value);
        }

        private uint Define(string name, object signalType, int objectIndex)
        {
            var id = _nextChannel++;
            _channels[id] = (name, signalType, objectIndex);
            return id;
        }

        private void Send(Func<(string Name, object SignalType, int ObjectIndex), bool> match, object value)
        {
            if (!IsStarted)
                return;
            var data = _channels.Where(c => match(c.Value))
                .Select(c => (IRobInfoStreamData)new RobInfoStreamData(c.Key, _clock, value)).ToList();
            if (data.Count == 0)
                return;
            foreach (var callback in _subscribers.ToArray())
                callback(data);
        }
    }

    public enum RobInfoStreamProtocol
    {
        Log,
        ProtoBuf
    }
}
