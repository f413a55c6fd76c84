// Stand-in for the RobotStudio host: the motion (MOC) values an info stream channel can carry.
namespace RobotStudio.Services.RobApi
{
    public enum RobInfoStreamMocSignalType
    {
        WorldAcceleration,
        CurrentSegment,
        MotorAccSpeedObject,
        TCPVelocityInCurrentWobj,
        FinePointSignal,
        RobotJointSpeedObject
    }
}
