// Stand-in for the RobotStudio host: a process definition with its process templates.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsProcessDefinition : ProjectObject
    {
        public RsProcessDefinition() { ProcessTemplates = new ProjectObjectCollection<RsProcessTemplate>(this); }
        public RsProcessDefinition(string name) : this() { Name = name; }

        public ProjectObjectCollection<RsProcessTemplate> ProcessTemplates { get; }

        /// <summary>A definition named after its linear instruction, of the joint, linear and circular instructions named.</summary>
        public RsProcessDefinition(string jointInstructionName, string linearInstructionName, string circularInstructionName) : this()
        {
            Name = linearInstructionName;
            _joint = jointInstructionName; _linear = linearInstructionName; _circular = circularInstructionName;
        }

        private readonly string _joint, _linear, _circular;

        /// <summary>The move instruction of the motion type: as named at construction, else that of the first template having one.</summary>
        public string GetMoveInstructionDescriptionName(MotionType motionType)
        {
            string named = motionType == MotionType.Joint ? _joint : motionType == MotionType.Circular ? _circular : _linear;
            if (!string.IsNullOrEmpty(named)) return named;
            foreach (RsProcessTemplate t in ProcessTemplates)
                if (t.GetTemplate(motionType) != null) return t.GetTemplate(motionType).Name;
            return null;
        }

        /// <summary>The template new instructions of this definition use: the first until another is set.</summary>
        public RsProcessTemplate ActiveProcessTemplate { get => _activeProcessTemplate ?? System.Linq.Enumerable.FirstOrDefault(ProcessTemplates); set => _activeProcessTemplate = value; }
        private RsProcessTemplate _activeProcessTemplate;
    }
}
