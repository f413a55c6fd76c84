using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;

namespace RobotStudioArc.Tests.Common
{
    /// <summary>A stand-in station opened in the host: controller IRC5_1, task T_ROB1 with its robot, tool, work object and instructions.</summary>
    internal static class CommonStation
    {
        public static RsTask Open()
        {
            Station stn = new Station { Name = "Station" };
            RsTask task = AddController(stn, "IRC5_1", "T_ROB1");

            AddDefinition(task, "Move", "Default", Move("MoveL", MotionType.Linear), Move("MoveJ", MotionType.Joint));
            AddDefinition(task, "ArcL", "Default", Move("ArcL", MotionType.Linear, "SeamName", "Weld"));
            AddDefinition(task, "Search", "Default", Move("SearchL", MotionType.Linear, "SearchPoint", "Wire"));
            foreach (string action in new[] { "ActUnit", "PDispOff", "PDispSet" })
            {
                RsActionInstructionDescription d = new RsActionInstructionDescription(action);
                RsInstructionTemplate t = new RsInstructionTemplate(action, MotionType.Joint);
                t.InstructionArguments.Add(new RsInstructionArgument(action == "ActUnit" ? "MechUnit" : "Frame", ""));
                d.InstructionTemplates.Add(t);
                task.InstructionDescriptions.Add(d);
            }

            task.GetTaskContext().RobControllerConnection = new RobControllerConnection(new RobControllerInfo { Name = "IRC5_1", Type = RobCtrlType.Virtual }, new System.Version(6, 13, 0));
            stn.ActiveTask = task;
            Project.ActiveProject = stn;
            return task;
        }

        /// <summary>A controller with a motion task whose robot is on the station, with the active tool tWeldGun and work object wobj0.</summary>
        public static RsTask AddController(Station stn, string controllerName, string taskName)
        {
            RsIrc5Controller ctrl = new RsIrc5Controller(controllerName);
            stn.Irc5Controllers.Add(ctrl);
            RsTask task = new RsTask(taskName) { Mechanism = new Mechanism(MechanismType.Robot, 6) { Name = "IRB" } };
            stn.GraphicComponents.Add(task.Mechanism);
            ctrl.Tasks.Add(task);
            RsToolData tool = new RsToolData { Name = "tWeldGun" };
            RsWorkObject wobj = new RsWorkObject { Name = "wobj0" };
            task.DataDeclarations.Add(tool);
            task.DataDeclarations.Add(wobj);
            task.ActiveTool = tool;
            task.ActiveWorkObject = wobj;
            return task;
        }

        /// <summary>A move instruction template with ToPoint, Speed, Zone, Tool and WObj, and the extra optional arguments.</summary>
        private static RsInstructionTemplate Move(string name, MotionType motionType, params string[] extra)
        {
            RsInstructionTemplate t = new RsInstructionTemplate(name, motionType);
            t.InstructionArguments.Add(new RsInstructionArgument("ToPoint", ""));
            foreach (string e in extra)
                t.InstructionArguments.Add(new RsInstructionArgument(e, "") { Optional = true, Enabled = false });
            t.InstructionArguments.Add(new RsInstructionArgument("Speed", "v1000"));
            t.InstructionArguments.Add(new RsInstructionArgument("Zone", "z10"));
            t.InstructionArguments.Add(new RsInstructionArgument("Tool", "tool0"));
            t.InstructionArguments.Add(new RsInstructionArgument("WObj", "wobj0") { Optional = true });
            return t;
        }

        private static void AddDefinition(RsTask task, string definition, string template, params RsInstructionTemplate[] templates)
        {
            RsProcessDefinition d = new RsProcessDefinition(definition);
            RsProcessTemplate t = new RsProcessTemplate(template);
            foreach (RsInstructionTemplate it in templates) t.InstructionTemplates.Add(it);
            d.ProcessTemplates.Add(t);
            task.ProcessDefinitions.Add(d);
        }
    }
}
