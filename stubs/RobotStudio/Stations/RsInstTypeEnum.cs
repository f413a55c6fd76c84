// Stand-in for the RobotStudio host: the instruction type codes of RAPID move instructions.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum RsInstTypeEnum
    {
        T_MOVE_L = 1,
        T_MOVE_J = 2
    }
}
