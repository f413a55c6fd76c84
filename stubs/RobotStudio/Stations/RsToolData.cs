// Stand-in for the RobotStudio host: a tool data (the TCP frame relative to the robot flange).
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsToolData : RsDataDeclaration
    {
        public RsToolData() { DataType = "tooldata"; }

        public Transform Frame { get; } = new Transform();
        public bool Visible { get; set; } = true;
        public bool RobotHold { get; set; } = true;
    }
}
