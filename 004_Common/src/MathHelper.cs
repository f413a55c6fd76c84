/*
 * Converts robot pose data into station frames and converts between angle units. GetFrameFromPose
 * builds a Matrix4 from a Pose, passing only the translation through ConvertLengthToSI. The degree
 * and radian helpers are independent of the other methods.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Math;
using static DRAVEVIO.Robotics.RobotStudio.Quantity;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    public class MathHelper
    {
        public static Matrix4 GetFrameFromPose(Pose pos)
        {
            // Only the translation goes through the active length unit; the quaternion components
            // are angles, so they are used unchanged.
            Vector3 v = ConvertLengthToSI(new Vector3(pos.Trans.X, pos.Trans.Y, pos.Trans.Z));            
            Quaternion q = new Quaternion(pos.Rot.Q1, pos.Rot.Q2, pos.Rot.Q3, pos.Rot.Q4);           
            return new Matrix4(v, q);
        }

        public static Vector3 ConvertLengthToSI(Vector3 v)
        {
            // Each component is converted on its own with the active length unit's ConvertToSI.
            double x = Length.ActiveMeasuringUnit.ConvertToSI(v.x);
            double y = Length.ActiveMeasuringUnit.ConvertToSI(v.y);
            double z = Length.ActiveMeasuringUnit.ConvertToSI(v.z);
            return new Vector3(x, y, z);
        }

        public static double ToRadians(double AngleInDegree)
        {
            // Example: 90 degrees gives 90 * π / 180 ≈ 1.5708 radians.
            return (AngleInDegree * System.Math.PI) / 180.0;
        }

        public static double ToDegrees(double AngleInRadians)
        {
            return (AngleInRadians * 180.0) / System.Math.PI;
        }
    }
}
