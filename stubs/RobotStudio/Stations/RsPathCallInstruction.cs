// Stand-in for the RobotStudio host: a RAPID call of another path procedure, e.g. "Path_10;".
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsPathCallInstruction : RsInstruction
    {
        public RsPathCallInstruction(string procedureName)
        {
            Name = procedureName;
        }

        public override object Copy() => CopyInto(new RsPathCallInstruction(Name));

        /// <summary>The called procedure of the task, or null.</summary>
        public RsPathProcedure FindPathProcedure() => GetInternalParentOfType<RsTask>()?.FindPathProcedureFromModuleScope(Name);
    }
}
