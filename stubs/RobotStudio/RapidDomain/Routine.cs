// Stand-in for the RobotStudio host: a RAPID routine of a module.
namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public partial class Routine
    {
    }
}
