// Stand-in for the RobotStudio host: a RAPID move instruction; its targets, tool and work object are named by its arguments.
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{

    public partial class RsMoveInstruction : RsInstruction
    {
        private readonly RsTask _task;
        private MotionType _motionType;

        private RsMoveInstruction(RsTask task, MotionType motionType) { _task = task; _motionType = motionType; }

        public override object Copy() => CopyInto(new RsMoveInstruction(Task, _motionType));

        /// <summary>A linear or joint move: ToPoint, Tool and WObj name the task's data.</summary>
        public RsMoveInstruction(RsTask task, string processDefinitionName, string processTemplateName, MotionType motionType, string workObjectName, string toPointName, string toolName)
        {
            _task = task;
            Init(processDefinitionName, processTemplateName, motionType);
            SetArg("ToPoint", toPointName); SetArg("Tool", toolName); SetArg("WObj", workObjectName);
        }

        /// <summary>A circular move through CirPoint to ToPoint.</summary>
        public RsMoveInstruction(RsTask task, string processDefinitionName, string processTemplateName, string workObjectName, string cirPointName, string toPointName, string toolName)
        {
            _task = task;
            Init(processDefinitionName, processTemplateName, MotionType.Circular);
            SetArg("CirPoint", cirPointName); SetArg("ToPoint", toPointName); SetArg("Tool", toolName); SetArg("WObj", workObjectName);
        }

        /// <summary>An absolute joint move to the joint target.</summary>
        public RsMoveInstruction(RsTask task, string processDefinitionName, string processTemplateName, string jointTargetName)
        {
            _task = task;
            Init(processDefinitionName, processTemplateName, MotionType.Joint);
            SetArg("ToJointPos", jointTargetName);
        }

        private void Init(string definition, string template, MotionType motionType)
        {
            ProcessDefinitionName = definition;
            ProcessTemplateName = template;
            _motionType = motionType;
            RsInstructionTemplate t = _task?.ProcessDefinitions[definition]?.ProcessTemplates[template]?.GetTemplate(motionType);
            ApplyTemplate(t);
            Name = t?.Name ?? DefaultName(motionType);
        }

        private static string DefaultName(MotionType m) => m == MotionType.Joint ? "MoveJ" : m == MotionType.Circular ? "MoveC" : "MoveL";

        private void SetArg(string name, string value)
        {
            if (InstructionArguments[name] is RsInstructionArgument a) a.Value = value;
            else InstructionArguments.Add(new RsInstructionArgument(name, value));
        }

        private RsTask Task => GetInternalParentOfType<RsTask>() ?? _task;

        private string ArgValue(string name) => InstructionArguments[name] is RsInstructionArgument a && a.Enabled ? a.Value : null;

        private T Data<T>(string argument) where T : RsDataDeclaration
        {
            string v = ArgValue(argument);
            return v == null ? null : Task?.FindDataDeclarationFromModuleScope(v, GetInternalParentOfType<RsPathProcedure>()?.ModuleName ?? "") as T;
        }

        public MotionType GetMotionType() => _motionType;

        public ReachabilityState Reachable { get; set; } = ReachabilityState.Unknown;
        public bool Visible { get; set; } = true;

        public RsInstructionArgument GetToPointArgument() => InstructionArguments["ToPoint"];
        public RsInstructionArgument GetToolArgument() => InstructionArguments["Tool"];
        public RsInstructionArgument GetCirPointArgument() => InstructionArguments["CirPoint"];
        /// <summary>The via point of a circular move is its CirPoint.</summary>
        public RsInstructionArgument GetViaPointArgument() => GetCirPointArgument();
        public RsInstructionArgument GetToJointPosArgument() => InstructionArguments["ToJointPos"];
        public RsInstructionArgument GetWObjArgument() => InstructionArguments["WObj"];

        public RsRobTarget GetToRobTarget() => Data<RsRobTarget>("ToPoint");
        public RsRobTarget GetCirRobTarget() => Data<RsRobTarget>("CirPoint");
        public RsRobTarget GetViaRobTarget() => GetCirRobTarget();
        public RsJointTarget GetToJointTarget() => Data<RsJointTarget>("ToJointPos");
        public RsToolData GetToolData() => Data<RsToolData>("Tool");

        /// <summary>The named work object, else wobj0 of the task.</summary>
        public RsWorkObject GetWorkObject() => Data<RsWorkObject>("WObj") ?? Task?.FindDataDeclarationFromModuleScope("wobj0") as RsWorkObject;

        public RsTarget GetToTarget() => FindTarget(GetToRobTarget());
        public RsTarget GetCirTarget() => FindTarget(GetCirRobTarget());

        private RsTarget FindTarget(RsRobTarget rt) => rt == null ? null : Task?.FindTargets(GetWorkObject(), rt).FirstOrDefault();

        public RsRobTarget[] GetAllRobTargets() => new[] { GetCirRobTarget(), GetToRobTarget() }.Where(r => r != null).ToArray();

        public RsInstructionArgument[] GetArgumentsByDataType(string dataType) =>
            InstructionArguments.Where(a => string.Equals(a.DataType, dataType, System.StringComparison.OrdinalIgnoreCase)).ToArray();

        public RsProcessTemplate GetProcessTemplate() => Task?.ProcessDefinitions[ProcessDefinitionName]?.ProcessTemplates[ProcessTemplateName];

        /// <summary>Takes the template's instruction name and motion type; argument values of the same name are kept.</summary>
        public void SetInstructionTemplate(RsInstructionTemplate template)
        {
            Dictionary<string, string> old = InstructionArguments.ToDictionary(a => a.Name, a => a.Value);
            ApplyTemplate(template);
            foreach (RsInstructionArgument a in InstructionArguments)
                if (old.TryGetValue(a.Name, out string v)) a.Value = v;
            foreach (KeyValuePair<string, string> kv in old)
                if (!InstructionArguments.Contains(kv.Key) && (kv.Key == "ToPoint" || kv.Key == "CirPoint" || kv.Key == "Tool" || kv.Key == "WObj"))
                    InstructionArguments.Add(new RsInstructionArgument(kv.Key, kv.Value));
            Name = template.Name;
            _motionType = template.MotionType;
        }
    }
}
