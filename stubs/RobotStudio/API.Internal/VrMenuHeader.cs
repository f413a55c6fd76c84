// Stand-in for the RobotStudio host: a header line of a VR menu.
namespace RobotStudio.API.Internal
{
    public partial class VrMenuHeader : VrMenuItem
    {
        public VrMenuHeader(string text) { Text = text; }
    }
}
