// Stand-in for the RobotStudio host: the generic event kinds of the info stream.
namespace RobotStudio.Services.RobApi
{
    public enum RobInfoStreamEventType
    {
        DebugLog
    }
}
