// Stand-in for the RobotStudio host: the outcome of jumping a robot to a target.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum JumpResult { SetJointValues, TargetUnreachable, CantMoveRobot, Error }
}
