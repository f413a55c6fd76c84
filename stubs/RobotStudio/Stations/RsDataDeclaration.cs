// Stand-in for the RobotStudio host: a RAPID data declaration of a task.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsDataDeclaration : ProjectObject
    {
        public RsDataDeclaration() { }

        /// <summary>The RAPID data type, e.g. "robtarget", "tooldata", "num".</summary>
        public virtual string DataType { get; set; } = string.Empty;
        public string ModuleName { get; set; } = string.Empty;
        public bool Local { get; set; }
        public RapidStorageType StorageType { get; set; } = RapidStorageType.PersistentValue;
        /// <summary>True when the declaration is written to the controller on synchronisation.</summary>
        public bool Synchronize { get; set; } = true;

        /// <summary>The instructions of the task's paths with an (enabled) argument naming this declaration.</summary>
        public RsInstruction[] GetReferencingInstructions()
        {
            System.Collections.Generic.List<RsInstruction> list = new System.Collections.Generic.List<RsInstruction>();
            RsTask task = GetInternalParentOfType<RsTask>();
            if (task == null) return list.ToArray();
            foreach (RsPathProcedure p in task.PathProcedures)
                foreach (RsInstruction i in p.Instructions)
                    foreach (RsInstructionArgument a in i.InstructionArguments)
                        if (a.Enabled && string.Equals(a.Value, Name, System.StringComparison.OrdinalIgnoreCase)) { list.Add(i); break; }
            return list.ToArray();
        }
    }
}
