// Stand-in for the RobotStudio host: Mechanism.GetJointLimits also called with out arguments.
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
    }
}
