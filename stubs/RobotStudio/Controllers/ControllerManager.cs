// Stand-in for the RobotStudio host: the controllers the host is connected to and their transfer relations.
using System;
using System.Collections.Generic;
using System.Linq;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudio.Controllers
{
    /// <summary>
    /// Holds the controller references (station controllers and real ones) and the transfer relations between
    /// them in real lists; adding or removing a reference raises ControllerAdded / ControllerRemoved.
    /// </summary>
    public static partial class ControllerManager
    {
        private static readonly List<ControllerObjectReference> _references = new List<ControllerObjectReference>();

        public static List<TransferRelation> Relations { get; } = new List<TransferRelation>();

        public static IReadOnlyList<ControllerObjectReference> ControllerReferences => _references;

        public static event ControllerReferenceChangedEventHandler ControllerAdded;

        public static event ControllerReferenceChangedEventHandler ControllerRemoved;

        /// <summary>True when a controller of the open station has that system id.</summary>
        public static bool IsStationController(Guid systemId) => FindStationController(systemId) != null;

        /// <summary>The controller of the open station with that system id, null when there is none.</summary>
        internal static Stations.RsIrc5Controller FindStationController(Guid systemId) =>
            (Project.ActiveProject as Stations.Station)?.Irc5Controllers.FirstOrDefault(c => Guid.TryParse(c.SystemId, out Guid id) && id == systemId);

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
