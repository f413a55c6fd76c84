// Stand-in for the RobotStudio host: the built-in quantities an input control shows its values in.
namespace DRAVEVIO.Robotics.RobotStudio
{
    public enum BuiltinQuantity
    {
        None,
        Distance,
        Angle,
        Length = Distance,
        Pos = Distance
    }
}
