// Stand-in for the RobotStudio host: an instruction template (instruction name, motion type and default arguments).
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsInstructionTemplate : ProjectObject
    {
        public RsInstructionTemplate() { }
        public RsInstructionTemplate(string name, MotionType motionType) { Name = name; MotionType = motionType; }

        public MotionType MotionType { get; set; }
        /// <summary>Whether the template is offered in the user interface.</summary>
        public bool UIVisible { get; set; } = true;
        public RsInstructionArgumentCollection InstructionArguments { get; } = new RsInstructionArgumentCollection();
    }
}
