// Stand-in for the RobotStudio host: a tool frame that a tool mechanism defines (its TCP frame as a station frame).
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class ToolDataInfo
    {
        private readonly Frame _frame;

        public ToolDataInfo(Frame frame) { _frame = frame; }

        public Frame GetFrame() { return _frame; }
    }
}
