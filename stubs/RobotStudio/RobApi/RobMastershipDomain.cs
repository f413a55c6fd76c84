// Stand-in for the RobotStudio host: mastership of a controller's resources, held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    /// <summary>
    /// Request takes a resource for this connection, TryRelease gives it back; each change is raised to
    /// the subscribers of that resource with its status, a request id and whether it is held by this connection.
    /// </summary>
    public partial class RobMastershipDomain
    {
        private readonly RobControllerConnection _conn;
        private readonly Dictionary<RobMastershipResource, bool> _heldByMe = new Dictionary<RobMastershipResource, bool>();
        private readonly Dictionary<RobMastershipResource, List<Action<RobMastershipResource, RobMastershipStatus, uint, bool>>> _subscribers =
            new Dictionary<RobMastershipResource, List<Action<RobMastershipResource, RobMastershipStatus, uint, bool>>>();
        private uint _uid;

        internal RobMastershipDomain(RobControllerConnection conn)
        {
            _conn = conn;
        }

        public Task<RobMastershipInfo> GetInfo(RobMastershipResource resource)
        {
            _heldByMe.TryGetValue(resource, out var held);
            return Task.FromResult(new RobMastershipInfo(held));
        }

        public Task Request(RobMastershipResource resource)
        {
            Change(resource, true);
            return Task.CompletedTask;
        }

        public Task<bool> TryRelease(RobMastershipResource resource)
        {
            _heldByMe.TryGetValue(resource, out var held);
            if (held)
                Change(resource, false);
            return Task.FromResult(held);
        }

        public Task<uint[]> Subscribe(RobMastershipResource[] resources, Action<RobMastershipResource, RobMastershipStatus, uint, bool> callback)
        {
            return Task.FromResult(resources.Select(r => _conn.AddSubscription(_subscribers, r, callback)).ToArray());
        }

        private void Change(RobMastershipResource resource, bool heldByMe)
        {
            _heldByMe[resource] = heldByMe;
            var status = heldByMe ? RobMastershipStatus.Held : RobMastershipStatus.Released;
            var uid = ++_uid;
            if (_subscribers.TryGetValue(resource, out var list))
                foreach (var callback in list.ToArray())
                    callback(resource, status, uid, heldByMe);
        }
    }

    public enum RobMastershipResource
    {
        Rapid,
        Motion,
        Edit,
        Database
    }

    public enum RobMastershipStatus
    {
        Released,
        Held
    }
}
