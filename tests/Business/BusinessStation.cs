using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using RobotStudioArc.Tests.Common;

namespace RobotStudioArc.Tests.Business
{
    /// <summary>The station of tests/Common with an IO task T_IO beside the motion task T_ROB1, and a new arc station on it.</summary>
    internal sealed class BusinessStation
    {
        public readonly Station Station;
        public readonly RsIrc5Controller Controller;
        public readonly RsTask Task;
        public readonly RsWorkObject WorkObject;

        public BusinessStation()
        {
            Task = CommonStation.Open();
            Station = Station.ActiveStation;
            Controller = Station.Irc5Controllers[0];
            WorkObject = Task.ActiveWorkObject;
            Controller.Tasks.Add(new RsTask("T_IO") { IsMotionTask = false });
            ArcStation.InitializeArcStation();
        }

        public RsPathProcedure AddPath(string name, string module)
        {
            var path = new RsPathProcedure(name) { ModuleName = module };
            Task.PathProcedures.Add(path);
            return path;
        }

        /// <summary>A move to a new target at the point; the process-pac instruction type is kept on the target.</summary>
        public RsMoveInstruction AddMove(RsPathProcedure path, string instructionName, Vector3 point, PpInstructionType type)
        {
            string targetName = path.Name + "_p" + path.Instructions.Count;
            var robTarget = new RsRobTarget { Name = targetName, ModuleName = path.ModuleName };
            robTarget.Frame.Matrix = new Matrix4(point);
            Task.DataDeclarations.Add(robTarget);
            Task.Targets.Add(new RsTarget(WorkObject, robTarget));
            var move = new RsMoveInstruction(Task, "", "", MotionType.Linear, "wobj0", targetName, "tWeldGun") { Name = instructionName };
            path.Instructions.Add(move);
            move.SetInstructionType(type);
            return move;
        }
    }
}
