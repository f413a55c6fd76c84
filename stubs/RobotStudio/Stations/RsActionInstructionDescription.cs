// Stand-in for the RobotStudio host: the description of a RAPID action instruction.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsActionInstructionDescription : RsInstructionDescription
    {
        public RsActionInstructionDescription(string name) : base(name) { }
    }
}
