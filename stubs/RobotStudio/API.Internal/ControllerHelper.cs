// Stand-in for the RobotStudio host: controller helpers for robots with an arm angle (seven-axis robots).
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace RobotStudio.API.Internal
{
    public static partial class ControllerHelper
    {
        /// <summary>The arm plane of a multi-axis robot; this stand-in's robots have none, so none is found.</summary>
        public static bool GetArmPlaneInfo(Mechanism mechanism, ref Matrix4 baseToShoulder, ref Matrix4 shoulderToWrist, ref double baseToWristDistance, ref double wristLength, ref int armAngleMode) => false;
    }
}
