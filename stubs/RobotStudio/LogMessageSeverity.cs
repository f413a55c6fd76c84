// Stand-in for the RobotStudio host: the severity of a log message.
namespace DRAVEVIO.Robotics.RobotStudio
{
    public enum LogMessageSeverity
    {
        Information, Warning, Error, Verbose, Debug
    }
}
