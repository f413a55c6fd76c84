// Stand-in for the RobotStudio host: the description of a RAPID move instruction.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsMoveInstructionDescription : RsInstructionDescription
    {
        public RsMoveInstructionDescription(string name) : base(name) { }

        public MotionType MotionType { get; set; }
    }
}
