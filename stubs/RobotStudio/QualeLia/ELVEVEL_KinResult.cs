// Stand-in for the RobotStudio host: the result of an inverse kinematics solution.
namespace QualeLia.AdditionalTools
{
    public partial class ELVEVEL_KinResult : KinResult { }
}
