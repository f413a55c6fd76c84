// Stand-in for the RobotStudio host: the RAPID tooldata value (tool frame).
namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public partial struct ToolData
    {
        public Pose Tframe;

        public static ToolData Empty => new ToolData();
    }
}
