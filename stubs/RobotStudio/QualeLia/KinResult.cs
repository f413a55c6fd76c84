// Stand-in for the RobotStudio host: the result of an inverse kinematics solution.
namespace QualeLia.AdditionalTools
{
    public partial class KinResult
    {
        /// <summary>The joint values found (null when there is no solution).</summary>
        public double[] Joints { get; set; }
        public bool OutsideLimits { get; set; }
    }
}
