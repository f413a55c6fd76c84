// Stand-in for the RobotStudio host: the description of a RAPID instruction known to a task.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsInstructionDescription : ProjectObject
    {
        public RsInstructionDescription() { InstructionTemplates = new ProjectObjectCollection<RsInstructionTemplate>(this); }
        public RsInstructionDescription(string name) : this() { Name = name; }

        public ProjectObjectCollection<RsInstructionTemplate> InstructionTemplates { get; }

        /// <summary>The groups of parameters in RAPID order; each instruction argument belongs to one parameter.</summary>
        public System.Collections.Generic.List<RsInstructionParameterGroup> InstructionParameterGroups { get; } = new System.Collections.Generic.List<RsInstructionParameterGroup>();

        public RsInstructionParameter FindInstructionParameter(string name)
        {
            foreach (RsInstructionParameterGroup g in InstructionParameterGroups)
                foreach (RsInstructionParameter p in g.InstructionParameters)
                    if (p.Name == name) return p;
            return null;
        }
    }

    /// <summary>The lookup of a task's instruction descriptions by name.</summary>
    public static class RsInstructionDescriptionCollectionExtensions
    {
        public static bool TryGetInstructionDescription(this ProjectObjectCollection<RsInstructionDescription> descriptions, string name, out RsInstructionDescription description)
        {
            description = descriptions[name];
            return description != null;
        }
    }
}
