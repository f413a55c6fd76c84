// Stand-in for the RobotStudio host: a separator line between command bar controls.
namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class CommandBarSeparator : CommandBarControl
    {
    }
}
