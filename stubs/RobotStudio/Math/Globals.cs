// Stand-in for the RobotStudio host: global math helpers (angle units, tolerant comparison).
namespace DRAVEVIO.Robotics.Math
{
    public static partial class Globals
    {
        /// <summary>True when the two values differ by less than 1e-9.</summary>
        public static bool AlmostEquals(double a, double b) => System.Math.Abs(a - b) < 1e-9;

        public static double DegToRad(double degrees) => degrees * System.Math.PI / 180.0;
        public static double RadToDeg(double radians) => radians * 180.0 / System.Math.PI;
    }
}
