// Stand-in for the RobotStudio host: a tool data (the TCP frame relative to the robot flange).
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsToolData : RsDataDeclaration
    {
        /// <summary>A robot-held tool's frame rides on the flange of its task's robot.</summary>
        public RsToolData()
        {
            DataType = "tooldata";
            Frame = new Transform(() => RobotHold && GetInternalParentOfType<RsTask>()?.Mechanism is Mechanism robot ? robot.GetFlange().GlobalMatrix : Matrix4.Identity);
        }

        public Transform Frame { get; }
        public bool Visible { get; set; } = true;
        public bool RobotHold { get; set; } = true;
    }
}
