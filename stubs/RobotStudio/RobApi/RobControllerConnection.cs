// Stand-in for the RobotStudio host: a connection to a robot controller (a device kept in memory).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    /// <summary>
    /// An in-memory controller: execution state, operating mode, motors state, IO signals, mastership,
    /// tasks and mechanical units live here; every change raises the subscriptions made on it.
    /// </summary>
    public partial class RobControllerConnection
    {
        private uint _nextCookie = 1;
        private readonly Dictionary<uint, Action> _unsubscribers = new Dictionary<uint, Action>();

        public RobControllerConnection(RobControllerInfo info, Version robotWareVersion)
        {
            ControllerInfo = info;
            RobotWareVersion = robotWareVersion;
            IsConnected = true;
            Rapid = new RobRapidDomain(this);
            Controller = new RobControllerDomain(this);
            IO = new RobIODomain(this);
            Mastership = new RobMastershipDomain(this);
            Motion = new RobMotionDomain(this);
            InfoStream = new RobInfoStreamDomain(this);
        }

        public RobControllerInfo ControllerInfo { get; }

        public Version RobotWareVersion { get; }

        public bool IsConnected { get; set; }

        public RobRapidDomain Rapid { get; }

        public RobDataDomain RobData { get; } = new RobDataDomain();

        public RobControllerDomain Controller { get; }

        public RobIODomain IO { get; }

        public RobMastershipDomain Mastership { get; }

        public RobMotionDomain Motion { get; }

        public RobInfoStreamDomain InfoStream { get; }

        public RobMastershipHelper MastershipHelper => new RobMastershipHelper(this);

        private readonly Retained.RobRetained _retained = new Retained.RobRetained();
        public Retained.RobRetained GetRetained() => _retained;

        /// <summary>True when the controller's RobotWare is this version or newer.</summary>
        public bool CheckVersion(int major, int minor, int build)
        {
            return RobotWareVersion >= new Version(major, minor, build);
        }

        /// <summary>Ends the subscriptions of the given cookies; unknown cookies are skipped.</summary>
        public Task<bool> TryUnsubscribe(IEnumerable<uint> cookies)
        {
            var all = true;
            foreach (var cookie in new List<uint>(cookies))
            {
                if (_unsubscribers.TryGetValue(cookie, out var remove))
                {
                    remove();
                    _unsubscribers.Remove(cookie);
                }
                else
                    all = false;
            }
            return Task.FromResult(all);
        }

        internal uint AddSubscription<T>(List<T> subscribers, T callback)
        {
            subscribers.Add(callback);
            var cookie = _nextCookie++;
            _unsubscribers[cookie] = () => subscribers.Remove(callback);
            return cookie;
        }

        /// <summary>The same for the subscribers of one key (a signal, a resource).</summary>
        internal uint AddSubscription<TKey, T>(Dictionary<TKey, List<T>> subscribers, TKey key, T callback)
        {
            if (!subscribers.TryGetValue(key, out var list))
                subscribers[key] = list = new List<T>();
            return AddSubscription(list, callback);
        }
    }
}
