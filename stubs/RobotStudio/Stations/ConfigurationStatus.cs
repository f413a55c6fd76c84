// Stand-in for the RobotStudio host: the state of a configuration check.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum ConfigurationStatus
    {
        NotInitialized, Valid, Executed, MovedTo, NotState, ServoEnabled, RobotConfiguration, FromController,
        Unknown = NotInitialized, NoChange = Valid, Solution = Executed, Both = RobotConfiguration,
        NotApplicable = -1, Good = 100, Ok = Good, Error = 101
    }
}
