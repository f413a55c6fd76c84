// Stand-in for the RobotStudio host: a RAPID procedure holding a path of instructions.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsPathProcedure : ProjectObject
    {
        public RsPathProcedure() { Instructions = new ProjectObjectCollection<RsInstruction>(this); }
        public RsPathProcedure(string name) : this() { Name = name; }
        public override string TypeDisplayName => "Path";

        public ProjectObjectCollection<RsInstruction> Instructions { get; }
        public string ModuleName { get; set; } = string.Empty;
        public bool Local { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>True when the procedure is to be written to the controller at the next synchronisation.</summary>
        public bool Synchronize { get; set; } = true;
        public void SetSynchronizeFlag(bool synchronize) { Synchronize = synchronize; }
        /// <summary>True when the 3D view shows the procedure's name.</summary>
        public bool ShowName { get; set; }

        /// <summary>The graphics of the path: the global positions of its move instructions' targets.</summary>
        public Gfx GetGfx()
        {
            Gfx gfx = new Gfx();
            foreach (RsInstruction instruction in Instructions)
                if (instruction is RsMoveInstruction move && move.GetToTarget() != null)
                    gfx.Points.Add(move.GetToTarget().Transform.GlobalMatrix.Translation);
            return gfx;
        }
    }
}
