// Stand-in for the RobotStudio host: the type of a mechanism joint.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum JointType
    {
        Revolute, Prismatic, Invalid,
        Linear = Prismatic, Translational = Prismatic
    }
}
