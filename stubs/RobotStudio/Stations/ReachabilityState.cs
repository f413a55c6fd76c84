// Stand-in for the RobotStudio host: how well a robot reaches a target.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum ReachabilityState
    {
        Reachable,
        Near,
        SignularityNear,
        Out,
        Unreachable,
        Unknown,
        NearlyReachable,
        NotTested = Unknown,
        Attained = Reachable,
        NotAttained = Unreachable,
        NotReachable = Unreachable,
        ReachableNotOnPath,
        NotReachableByMechanicalGroup,
        NotReachableByRobot = Unreachable,
        Untested = Unknown,
        Warning = Near,
        AVAILABLE = Reachable,
        FAILED = Unreachable,
        SAFE = Near,
        UNSAFE = SignularityNear
    }
}
