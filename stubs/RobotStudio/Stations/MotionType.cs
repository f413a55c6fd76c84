// Stand-in for the RobotStudio host: the motion type of a move instruction.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum MotionType
    {
        Joint, Linear, Circular, Robot
    }
}
