// Stand-in for the RobotStudio host: a line break in a VR menu.
namespace RobotStudio.API.Internal
{
    public partial class VrMenuNewLine : VrMenuItem
    {
    }
}
