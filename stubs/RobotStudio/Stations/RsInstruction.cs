// Stand-in for the RobotStudio host: a RAPID instruction of a path (its name and its arguments).
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsInstruction : ProjectObject
    {
        public RsInstruction() { InstructionArguments = new RsInstructionArgumentCollection(this); }

        /// <summary>The description of this instruction in its task.</summary>
        public RsInstructionDescription GetInstructionDescription() => GetInternalParentOfType<RsTask>()?.InstructionDescriptions[Name];

        public RsInstructionArgumentCollection InstructionArguments { get; }

        public string ProcessDefinitionName { get; set; } = string.Empty;
        public string ProcessTemplateName { get; set; } = string.Empty;

        /// <summary>The RAPID text of the instruction, e.g. "MoveL p10,v1000,z50,tool0\WObj:=wobj0;".</summary>
        public override string DisplayName
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder(Name);
                string sep = " ";
                foreach (RsInstructionArgument a in InstructionArguments)
                {
                    if (!a.Enabled) continue;
                    if (a.Optional) sb.Append(@"\").Append(a.Name).Append(string.IsNullOrEmpty(a.Value) ? "" : ":=" + a.Value);
                    else { sb.Append(sep).Append(a.Value); sep = ","; }
                }
                return sb.Append(";").ToString();
            }
        }

        /// <summary>A new instruction, in no path, of the same kind with the same name, process, arguments and attributes.</summary>
        public virtual object Copy() => CopyInto((RsInstruction)System.Activator.CreateInstance(GetType(), true));

        protected RsInstruction CopyInto(RsInstruction copy)
        {
            copy.Name = Name;
            copy.ProcessDefinitionName = ProcessDefinitionName;
            copy.ProcessTemplateName = ProcessTemplateName;
            foreach (RsInstructionArgument a in InstructionArguments) copy.InstructionArguments.Add(CopyOf(a));
            foreach (System.Collections.Generic.KeyValuePair<string, object> kv in Attributes) copy.Attributes[kv.Key] = kv.Value;
            return copy;
        }

        /// <summary>Copies the arguments of the template (names, optional flags and default values).</summary>
        protected void ApplyTemplate(RsInstructionTemplate template)
        {
            if (template == null) return;
            InstructionArguments.Clear();
            foreach (RsInstructionArgument a in template.InstructionArguments) InstructionArguments.Add(CopyOf(a));
        }

        private static RsInstructionArgument CopyOf(RsInstructionArgument a) => new RsInstructionArgument(a.Name, a.Value) { Enabled = a.Enabled, Optional = a.Optional, DataType = a.DataType };
    }
}
