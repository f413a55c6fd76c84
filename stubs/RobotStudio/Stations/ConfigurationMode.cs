// Stand-in for the RobotStudio host: how a jump to a target treats the robot configuration.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum ConfigurationMode { KeepToolDataCfgAndSwitchConfiguration }
}
