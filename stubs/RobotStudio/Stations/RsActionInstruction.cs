// Stand-in for the RobotStudio host: a RAPID action (non-motion) instruction.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsActionInstruction : RsInstruction
    {
        /// <summary>An action instruction from the task's instruction description and template of those names.</summary>
        public RsActionInstruction(RsTask task, string instructionName, string templateName)
        {
            Name = instructionName;
            ProcessDefinitionName = instructionName;
            ProcessTemplateName = templateName;
            RsActionInstructionDescription d = task?.InstructionDescriptions[instructionName] as RsActionInstructionDescription;
            if (d != null)
                foreach (RsInstructionTemplate t in d.InstructionTemplates)
                    if (t.Name == templateName) { ApplyTemplate(t); break; }
        }

        public override object Copy() => CopyInto(new RsActionInstruction(null, Name, ProcessTemplateName));
    }
}
