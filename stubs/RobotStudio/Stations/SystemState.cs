// Stand-in for the RobotStudio host: the state of a station controller's system.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum SystemState
    {
        Stopped,
        Starting,
        Started,
        Motoron,
        Stopping
    }
}
