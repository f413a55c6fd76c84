// Stand-in for the RobotStudio host: the controllers the host is connected to and their transfer relations.
using System;
using System.Collections.Generic;
using System.Linq;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;

namespace DRAVEVIO.Robotics.RobotStudio.Controllers
{
    /// <summary>
    /// Holds the controller references (station controllers and real ones) and the transfer relations between
    /// them in real lists; adding or removing a reference raises ControllerAdded / ControllerRemoved.
    /// The host connects to each controller of the station it opens, through the connection its tasks share, and lets
    /// go of those of the station it closes; a running one reports Motoron while its motors are on.
    /// </summary>
    public static partial class ControllerManager
    {
        private static readonly List<ControllerObjectReference> _references = new List<ControllerObjectReference>();
        private static readonly Dictionary<ControllerObjectReference, uint> _stationReferences = new Dictionary<ControllerObjectReference, uint>();

        public static List<TransferRelation> Relations { get; } = new List<TransferRelation>();

        public static IReadOnlyList<ControllerObjectReference> ControllerReferences => _references;

        public static event ControllerReferenceChangedEventHandler ControllerAdded;

        public static event ControllerReferenceChangedEventHandler ControllerRemoved;

        /// <summary>True when a controller of the open station has that system id.</summary>
        public static bool IsStationController(Guid systemId) => FindStationController(systemId) != null;

        /// <summary>The controller of the open station with that system id, null when there is none.</summary>
        internal static Stations.RsIrc5Controller FindStationController(Guid systemId) =>
            (Project.ActiveProject as Stations.Station)?.Irc5Controllers.FirstOrDefault(c => Guid.TryParse(c.SystemId, out Guid id) && id == systemId);

        /// <summary>Called by the host when a station opens (null when it closes); each reference keeps its motors subscription.</summary>
        internal static void OpenStation(Stations.Station station)
        {
            foreach (KeyValuePair<ControllerObjectReference, uint> opened in _stationReferences)
            {
                RemoveControllerReference(opened.Key);
                opened.Key.RobControllerConnection?.TryUnsubscribe(new[] { opened.Value });
            }
            _stationReferences.Clear();
            foreach (Stations.RsIrc5Controller controller in station?.Irc5Controllers ?? Enumerable.Empty<Stations.RsIrc5Controller>())
            {
                RobControllerConnection connection = controller.Tasks.Select(t => t.GetTaskContext().RobControllerConnection).FirstOrDefault(c => c != null);
                var reference = new ControllerObjectReference(new Guid(controller.SystemId), ControllerType.RobotController, connection);
                uint cookie = 0;
                if (connection != null)
                {
                    FollowMotors(controller, connection.Controller.GetControllerState().Result);
                    cookie = connection.Controller.SubscribeOnStateChange(state => FollowMotors(controller, state)).Result;
                }
                _stationReferences.Add(reference, cookie);
                AddControllerReference(reference);
            }
        }

        private static void FollowMotors(Stations.RsIrc5Controller controller, RobControllerState state)
        {
            if (controller.SystemState == Stations.SystemState.Started || controller.SystemState == Stations.SystemState.Motoron)
                controller.SystemState = state == RobControllerState.MotorsOn ? Stations.SystemState.Motoron : Stations.SystemState.Started;
        }

        public static void AddControllerReference(ControllerObjectReference reference)
        {
            _references.Add(reference);
            ControllerAdded?.Invoke(null, new ControllerReferenceChangedEventArgs(reference));
        }

        public static void RemoveControllerReference(ControllerObjectReference reference)
        {
            if (_references.Remove(reference))
                ControllerRemoved?.Invoke(null, new ControllerReferenceChangedEventArgs(reference));
        }
    }

    public delegate void ControllerReferenceChangedEventHandler(object sender, ControllerReferenceChangedEventArgs e);

    public partial class ControllerReferenceChangedEventArgs : EventArgs
    {
        public ControllerReferenceChangedEventArgs(ControllerObjectReference reference)
        {
            ControllerReference = reference;
        }

        public ControllerObjectReference ControllerReference { get; }
    }
}
