using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;

namespace RobotStudioArc.Tests.Business
{
    /// <summary>A station with one controller (motion task T_ROB1 and IO task T_IO), wobj0 and a weld tool, opened as the active project.</summary>
    internal sealed class BusinessStation
    {
        public readonly Station Station = new Station { Name = "WeldCell" };
        public readonly RsIrc5Controller Controller = new RsIrc5Controller("IRC5_1");
        public readonly RsTask Task = new RsTask("T_ROB1");
        public readonly RsWorkObject WorkObject = new RsWorkObject { Name = "wobj0" };

        public BusinessStation()
        {
            Station.Irc5Controllers.Add(Controller);
            Controller.Tasks.Add(Task);
            Controller.Tasks.Add(new RsTask("T_IO") { IsMotionTask = false });
            Task.DataDeclarations.Add(WorkObject);
            Task.DataDeclarations.Add(new RsToolData { Name = "tWeldGun" });
            Station.ActiveTask = Task;
            Project.ActiveProject = Station;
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
