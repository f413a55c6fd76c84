// Stand-in for the RobotStudio host: Mechanism's methods also called with out arguments.
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public static partial class MechanismExtensions
    {
        public static void GetJointLimits(this Mechanism mechanism, double[] jointValues, out double[] lower, out double[] upper)
        {
            lower = null;
            upper = null;
            mechanism.GetJointLimits(jointValues, ref lower, ref upper);
        }

        public static Mechanism GetTrackAndOffset(this Mechanism mechanism, out Matrix4 offset)
        {
            offset = Matrix4.Identity;
            return mechanism.GetTrackAndOffset(ref offset);
        }

        public static Matrix4 CalculateForwardKinematics(this Mechanism mechanism, double[] jointValues, out ForwardKinematicsResult result)
        {
            result = ForwardKinematicsResult.Ok;
            return mechanism.CalculateForwardKinematics(jointValues, ref result);
        }
    }
}
