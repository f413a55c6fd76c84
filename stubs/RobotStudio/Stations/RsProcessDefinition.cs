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
        }

        /// <summary>The template new instructions of this definition use.</summary>
        public RsProcessTemplate ActiveProcessTemplate { get; set; }
    }
}
