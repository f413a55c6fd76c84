// Stand-in for the RobotStudio host: the RAPID access mode of an instruction parameter.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum ParameterAccessMode
    {
        In,
        Var,
        Pers,
        InOut
    }
}
