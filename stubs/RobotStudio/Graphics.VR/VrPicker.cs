// Stand-in for the RobotStudio host: the VR picker, picking at the tip of the right controller's pointer.
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;

namespace RobotStudio.Services.Graphics.VR
{
    /// <summary>
    /// PickNearest takes the station objects of the selection modes (Edge: the parts' wires; Face: the parts' faces;
    /// Path(s): the active task's paths; Target: its targets; the instruction modes: its move instructions), each at its
    /// point nearest to the pointer tip (a path at its nearest instruction's target), and returns the nearest one within
    /// PickRadius that the Filter accepts.
    /// </summary>
    public partial class VrPicker
    {
        public SelectionModes SelectionModes { get; set; }
        public SnapMode SnapMode { get; set; }
        public System.Func<PickData, bool> Filter { get; set; }
        public double PickRadius { get; set; } = 0.05;

        public PickData PickNearest(VrSession session)
        {
            Vector3 tip = session.RightController.PointerTransform.Translation;
            PickData best = new PickData();
            double bestDistance = PickRadius;
            foreach (PickData candidate in Candidates(session.Station, tip))
            {
                double distance = candidate.snapPos.Distance(tip);
                if (distance <= bestDistance && (Filter == null || Filter(candidate)))
                {
                    best = candidate;
                    bestDistance = distance;
                }
            }
            return best;
        }

        IEnumerable<PickData> Candidates(Station station, Vector3 tip)
        {
            if (station == null) yield break;
            if ((SelectionModes & (SelectionModes.Edge | SelectionModes.Face)) != 0)
            {
                foreach (Part part in station.GraphicComponents.OfType<Part>())
                {
                    Matrix4 toGlobal = part.Transform.GlobalMatrix;
                    Vector3 local = toGlobal.Inverse().MultiplyPoint(tip);
                    foreach (Body body in part.Bodies)
                    {
                        if ((SelectionModes & SelectionModes.Edge) != 0)
                            foreach (Wire wire in body.Wires)
                                yield return Hit(wire, wire, toGlobal.MultiplyPoint(wire.GetClosestPoint(local)));
                        if ((SelectionModes & SelectionModes.Face) != 0)
                            foreach (Face face in body.Faces)
                                yield return Hit(face, face, toGlobal.MultiplyPoint(face.GetClosestPoint(local)));
                    }
                }
            }
            RsTask task = station.ActiveTask;
            if (task == null) yield break;
            if ((SelectionModes & SelectionModes.Target) != 0)
                foreach (RsTarget target in task.Targets)
                    yield return Hit(target, null, target.Transform.GlobalMatrix.Translation);
            bool paths = (SelectionModes & (SelectionModes.Path | SelectionModes.Paths)) != 0;
            bool instructions = (SelectionModes & (SelectionModes.Instruction | SelectionModes.MoveInstruction | SelectionModes.RobotInstruction | SelectionModes.Toolpath)) != 0;
            if (!paths && !instructions) yield break;
            foreach (RsPathProcedure path in task.PathProcedures)
            {
                PickData nearestInPath = null;
                foreach (RsMoveInstruction move in path.Instructions.OfType<RsMoveInstruction>())
                {
                    RsTarget target = move.GetToTarget();
                    if (target == null) continue;
                    PickData hit = Hit(move, null, target.Transform.GlobalMatrix.Translation);
                    if (instructions) yield return hit;
                    if (nearestInPath == null || hit.snapPos.Distance(tip) < nearestInPath.snapPos.Distance(tip)) nearestInPath = hit;
                }
                if (paths && nearestInPath != null) yield return Hit(path, null, nearestInPath.snapPos);
            }
        }

        static PickData Hit(object selected, object geometry, Vector3 position) =>
            new PickData { selectedObject = selected, pickedFaceOrWire = geometry, snapPos = position };
    }
}
